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

namespace CBus.Tests;

/// <summary>
/// The program's jobs through 005's own services, joined as MainWindow.RegisterServices joins them, against the
/// C-Gate stand-in on a free loopback port (settings reach the connection through SettingsService).
/// </summary>
public sealed class CommissionTests : IDisposable
{
    private readonly CGateStandInServer server;
    private readonly string settingsfolder = Path.Combine(Path.GetTempPath(), "CBus.CommissionTests." + Guid.NewGuid().ToString("N"));
    private readonly ICGateService cgate;

    public CommissionTests()
    {
        for (var attempt = 0; ; attempt++)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                server = new CGateStandInServer(port);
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

    public void Dispose()
    {
        if (cgate.IsConnected)
        {
            cgate.DisconnectCommandInterface();
        }
        server.Dispose();
        Directory.Delete(settingsfolder, true);
    }

    private static T Get<T>() => Locator.Current.GetService<T>()!;

    /// <summary>Connects with the settings, creates and opens project Home with network 254 (Main, CNI).</summary>
    private async Task<INetworkService> OpenProjectWithNetworkAsync()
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

    [Fact]
    public async Task ConnectThenCreateProjectListsIt()
    {
        await cgate.ConnectCommandInterfaceAsync();
        Assert.True(cgate.IsConnected);

        var projects = Get<IProjectService>();
        Assert.True(projects.IsProjectNameUnique("Alpha"));
        await projects.CreateProjectAsync("Alpha");

        Assert.Contains(await projects.GetProjectsAsync(), p => p.Name == "Alpha");
        Assert.True(projects.ObservableProjectsCache.Lookup("Alpha").HasValue);
        Assert.False(projects.IsProjectNameUnique("Alpha"));
    }

    [Fact]
    public async Task CreateNetworkThenOpenIt()
    {
        var networks = await OpenProjectWithNetworkAsync();

        var network = networks.ObservableNetworksCache.Lookup(254);
        Assert.True(network.HasValue);
        Assert.Equal("Main", network.Value.TagName);

        await networks.OpenNetworkAsync(254);
        Assert.Equal(NetworkInterfaceState.OPEN, network.Value.InterfaceState);
        Assert.Null(network.Value.InterfaceOpenError);
    }

    [Fact]
    public async Task AddApplicationAndNamedGroupThenReadBack()
    {
        var networks = await OpenProjectWithNetworkAsync();

        await networks.CreateApplicationAsync(254, 48, "Heating", "Upstairs heating");
        await networks.CreateGroupAsync(254, 48, 7, "Kitchen");

        var application = Assert.Single(await networks.GetApplicationsAsync("Home", 254, new[] { 48 }));
        Assert.Equal("Heating", application.Name);
        // Every new application also gets an "<Unused>" group at 255.
        var groups = (await networks.GetGroupsAsync("Home", 254, 48)).ToDictionary(g => g.Address, g => g.Name);
        Assert.Equal("Kitchen", groups[7]);
        Assert.Equal("<Unused>", groups[255]);
    }

    [Fact]
    public async Task RampGroupLevelArrivesAsEventAndReadsBack()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);

        var received = new TaskCompletionSource<EventInterfaceMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        cgate.EventInterfaceMessageReceived += (_, message) =>
        {
            if (message.EventCode == "730")
            {
                received.TrySetResult(message);
            }
        };
        cgate.ConnectEventInterface();
        try
        {
            // The event client may still be registering with the server; ramp again until the event arrives.
            for (var i = 0; i < 20 && !received.Task.IsCompleted; i++)
            {
                await cgate.RampNetworkGroupLevel("Home", 254, 56, 7, 128, 4, false);
                await Task.WhenAny(received.Task, Task.Delay(250));
            }

            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("//Home/254/56/7", message.Source);
            Assert.Contains("level=128", message.EventInfo);
            Assert.Equal(128, await cgate.GetNetworkGroupLevel("Home", 254, 56, 7));
        }
        finally
        {
            cgate.DisconnectEventInterface();
        }
    }

    [Fact]
    public async Task JobsFailWithoutConnectionAndSurfaceServerErrors()
    {
        var projects = Get<IProjectService>();
        await Assert.ThrowsAsync<ConnectionException>(() => projects.CreateProjectAsync("Alpha"));

        await cgate.ConnectCommandInterfaceAsync();
        await projects.CreateProjectAsync("Alpha");

        // C-Gate refuses a second project of the same name: the server's code and text reach the caller.
        var error = await Assert.ThrowsAsync<CommandException>(() => projects.CreateProjectAsync("Alpha"));
        Assert.True(error.ServerCode >= 400);
        Assert.False(string.IsNullOrEmpty(error.ServerMessage));
    }
}
