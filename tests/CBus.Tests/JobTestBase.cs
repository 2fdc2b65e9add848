using System.Net;
using System.Net.Sockets;
using CGateStandIn;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.Services;
using Splat;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CBus.Tests;

/// <summary>
/// The program's jobs through CBus.Commission's own services, joined as MainWindow.RegisterServices joins them, against the
/// C-Gate stand-in on a free loopback port (settings reach the connection through SettingsService).
/// </summary>
public abstract class JobTestBase : IDisposable
{
    protected readonly CGateStandInServer server;
    private readonly string settingsfolder = Path.Combine(Path.GetTempPath(), "CBus.CommissionTests." + Guid.NewGuid().ToString("N"));

    /// <summary>Where the stand-in keeps its projects as files: a temporary folder of this test's own.</summary>
    protected readonly string projectsfolder = Path.Combine(Path.GetTempPath(), "CBus.Projects." + Guid.NewGuid().ToString("N"));
    protected readonly ICGateService cgate;

    protected JobTestBase()
    {
        for (var attempt = 0; ; attempt++)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                server = new CGateStandInServer(port, projectsfolder);
                server.Start();
                break;
            }
            catch (SocketException) when (attempt < 20)
            {
                server.Dispose();
            }
        }

        // As MainWindow's constructor: a settings service first, loaded, then RegisterServices.
        var settings = new SettingsService(settingsfolder);
        settings.Save(new ApplicationSettings
        {
            CGate = new CGateSettings
            {
                Host = "127.0.0.1",
                CommandPort = server.CommandPort,
                EventPort = server.CommandPort + 1,
                StatusChangePort = server.CommandPort + 2,
                UseSsl = false,
            },
        }).GetAwaiter().GetResult();
        Locator.CurrentMutable.RegisterConstant<ISettingsService>(settings);
        settings.Load().GetAwaiter().GetResult();

        // MainWindow.RegisterServices, less DialogService: its fields are WPF windows (WaitDialogWindow), so the
        // type can't load here; ProjectService then keeps a null dialog service, which these jobs never call.
        Locator.CurrentMutable.RegisterLazySingleton(() => new SchedulerService(), typeof(ISchedulerService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new CGateService(), typeof(ICGateService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new ProjectService(), typeof(IProjectService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new CatalogService(), typeof(ICatalogService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new AddressService(), typeof(IAddressService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new PropertyEditorService(), typeof(IPropertyEditorService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new NetworkService(), typeof(INetworkService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new LiveNetworkService(), typeof(ILiveNetworkService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new DeploymentQueueService(), typeof(IDeploymentQueueService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new DeviceService(), typeof(IDeviceService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new FirmwareService(), typeof(IFirmwareService));
        Locator.CurrentMutable.RegisterLazySingleton(() => new BlockingTasks(), typeof(IBlockingTasks));
        Locator.CurrentMutable.RegisterLazySingleton(() => new ControllerSyncDialogService(), typeof(IControllerSyncDialogService));

        cgate = Locator.Current.GetService<ICGateService>()!;
    }

    public virtual void Dispose()
    {
        if (cgate.IsConnected)
        {
            // A key unit's application-change handler, started at load, may still be reading groups: closing under
            // it sends it to its error dialog, which is null here, and that would end the test host.
            Thread.Sleep(300);
            cgate.DisconnectCommandInterface();
        }
        server.Dispose();
        Directory.Delete(settingsfolder, true);
        if (Directory.Exists(projectsfolder)) Directory.Delete(projectsfolder, true);
    }

    protected static T Get<T>() => Locator.Current.GetService<T>()!;

    /// <summary>Connects with the settings, creates and opens project Home with network 254 (Main, CNI).</summary>
    protected async Task<INetworkService> OpenProjectWithNetworkAsync()
    {
        await cgate.ConnectCommandInterfaceAsync();
        var projects = Get<IProjectService>();
        await projects.CreateProjectAsync("Home");
        await projects.SetProjectDescriptionAsync("Home", "Test house");
        await projects.OpenProjectAsync("Home");
        var networks = Get<INetworkService>();
        await networks.CreateNetworkAsync(254, "Main", CreateNetworkType.CNI, "127.0.0.1:10001");
        return networks;
    }
}
