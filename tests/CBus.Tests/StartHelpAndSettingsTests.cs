using System.Reactive.Linq;
using System.Reflection;
using IxneNor.CBus.CGate;
using IxneNor.CBus.Commission;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using ReactiveUI;
using Splat;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The start, help, about and support-information, and settings jobs through CBus.Commission's own view models and services (see
/// <see cref="JobTestBase"/>).
/// </summary>
public sealed class StartHelpAndSettingsTests : JobTestBase
{
    /// <summary>
    /// Start: MainWindow loads the settings (JobTestBase saves the stand-in's C-Gate section and loads it as MainWindow
    /// does), registers the services and builds MainViewModel, whose ConnectToCGate first shows a wait dialog (a WPF
    /// window). The test makes the calls ConnectToCGate makes after it, with the server it builds from the settings.
    /// </summary>
    [Fact]
    public async Task StartOpensCommandEventAndStatusChangeConnectionsFromTheLoadedSettings()
    {
        var main = new MainViewModel();
        var settings = Get<ISettingsService>().Settings.CGate;
        var cgateserver = new CGateServer(settings.Host, settings.CommandPort, settings.CommandSslPort, settings.UseSsl)
        {
            TimeOut = 30,
            EventPort = settings.EventPort,
            EventSslPort = settings.EventSslPort,
            StatusChangePort = settings.StatusChangePort,
            StatusChangeSslPort = settings.StatusChangeSslPort,
        };

        // A local server that runs is not started again.
        Assert.True(cgate.IsLocalCGate(cgateserver));
        Assert.True(cgate.IsCGateRunning(cgateserver));
        await cgate.ConnectCommandInterfaceAsync(cgateserver);
        Assert.True(await cgate.GetCGateVersionAsync() >= cgate.MinimumRequiredCGateVersion);
        await cgate.SendSessionTagAsync("C-Bus Commission " + main.FileVersion);
        await main.ConnectToCGateStatusChange();
        cgate.ConnectEventInterface();
        try
        {
            Assert.True(cgate.IsConnected);
            Assert.True(cgate.IsStatusChangeCoonected);
            Assert.True(cgate.IsEventInterfaceConnected);
        }
        finally
        {
            cgate.DisconnectEventInterface();
            cgate.DisconnectStatusChangePort();
        }
    }

    /// <summary>
    /// Start: AppStartup.Main runs its two checks in the program's own folder (not the current one) before any window,
    /// and a refusal shows a message box (WPF), so the test runs the checks themselves, from a current folder holding a
    /// build of the program: the program's folder (here the tests') has no hash list, so the hash check refuses it
    /// (code 5), and its unsigned files the signature check (code 1).
    /// </summary>
    [Fact]
    public void StartChecksRefuseAFolderWithoutHashListOrSignatures()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CBus.StartChecks." + Guid.NewGuid().ToString("N"))).FullName;
        var assembly = typeof(AppStartup).Assembly.Location;
        File.Copy(assembly, Path.Combine(folder, Path.GetFileName(assembly)));
        var previous = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try
        {
            Assert.Equal(5, Check("VerifyFileChecksums"));
            Assert.Equal(1, Check("VerifyFileSignatures"));
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }

        static int Check(string name) =>
            (int)typeof(AppStartup).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
    }

    /// <summary>
    /// Start (a server older than the program needs) and exit: ShutdownCGate asks a local C-Gate with no other command
    /// session to shut down, and confirms it.
    /// </summary>
    [Fact]
    public async Task ShutdownStopsTheLocalServerWithNoOtherSession()
    {
        var main = new MainViewModel();
        var down = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        server.ShutDown += (_, _) => down.TrySetResult();
        await cgate.ConnectCommandInterfaceAsync();
        await cgate.SendSessionTagAsync("C-Bus Commission " + main.FileVersion);

        await main.ShutdownCGate();

        await down.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Help: MainViewModel.ExecuteHelp opens the topic Index through HelpManager.DisplayTopic. Under the test host
    /// CommonData.HelpDirectory is the dotnet host's folder, and the page opens through the desktop's shell, so the test
    /// runs the topic lookup and finds the page it names in the help the build copies beside the program (and beside
    /// the tests), with no script the help check (Help.dat) would have to list.
    /// </summary>
    [Fact]
    public void HelpIndexTopicNamesTheShippedIndexPage()
    {
        var help = Path.Combine(AppContext.BaseDirectory, "Help");

        Assert.True(File.Exists(Path.Combine(help, HelpManager.TopicMap["Index"] + ".htm")));
        Assert.Empty(Directory.GetFiles(help, "*.js", SearchOption.AllDirectories));
    }

    /// <summary>
    /// About and support information: the About page shows the program's version; its Support Information button raises
    /// the interaction AboutControl answers with a SupportInformationWindow over a new SupportInformationViewModel. The
    /// test answers it as that window does: the model is activated and its rows read before the window is closed.
    /// </summary>
    [Fact]
    public async Task AboutShowsTheVersionAndSupportInformationListsItsRows()
    {
        await cgate.ConnectCommandInterfaceAsync();
        var about = new AboutViewModel();
        Assert.Matches(@"^\d+\.\d+\.\d+$", about.ProductVersion);

        SupportInformationViewModel support = null;
        using (Interactions.DisplaySecondaryWindow.RegisterHandler(async interaction =>
        {
            support = new SupportInformationViewModel(null, null);
            support.Activator.Activate();
            // The rows load after activation returns; the assemblies come last, one by one.
            for (var (i, count) = (0, -1); i < 100 && (count != support.Information.Count || !support.Information.Any(x => x.Category == SupportCategory.Assemblies)); i++)
            {
                count = support.Information.Count;
                await Task.Delay(100);
            }
            interaction.SetOutput(true);
        }))
        {
            await about.DisplaySupportInformation.Execute();
        }

        var rows = support.Information.ToLookup(x => x.Category, x => x.Name);
        Assert.Contains("CBus.Commission.dll", rows[SupportCategory.Application]);
        Assert.Equal(new[] { "Version", "Maximum Memory (MB)", "Memory Used (MB)", "Java Version" }, rows[SupportCategory.CGate]);
        Assert.Contains("CommandApi", rows[SupportCategory.CGateApiVersions]);
        Assert.Contains("NLog", rows[SupportCategory.Assemblies]);
        Assert.DoesNotContain(support.Information, x => x.Category != SupportCategory.Assemblies && string.IsNullOrEmpty(x.Value));
        Assert.True(await support.Copy.CanExecute.FirstAsync());
    }

    /// <summary>
    /// Settings, cancel: a changed value enables Apply and Cancel; Cancel asks for confirmation (a message box) and on
    /// Yes reloads every page from the stored settings, which is what Discard does, so the test calls that.
    /// </summary>
    [Fact]
    public async Task SettingsCancelGivesBackTheStoredValues()
    {
        var settings = new SettingsViewModel();
        Assert.False(await settings.Cancel.CanExecute.FirstAsync());
        settings.CBusSettingsViewModel.TagDisplayFormat.Current = TagDisplayFormat.StandardTagNamesWithValues;
        settings.DaliSettingsViewModel.ReconcileMovesShortAddress.Current = true;
        Assert.True(await settings.Cancel.CanExecute.FirstAsync());
        Assert.True(settings.HasUnsavedChanges());

        settings.Discard();

        Assert.Equal(TagDisplayFormat.StandardTagNames, settings.CBusSettingsViewModel.TagDisplayFormat.Current);
        Assert.False(settings.DaliSettingsViewModel.ReconcileMovesShortAddress.Current);
        Assert.False(await settings.Apply.CanExecute.FirstAsync());
        Assert.False(settings.HasUnsavedChanges());
    }

    /// <summary>
    /// Settings, saved and reloaded: what Apply saves is what the next start loads, as MainWindow registers and loads a
    /// settings service on the program's settings folder, and the settings page shows it.
    /// </summary>
    [Fact]
    public async Task SettingsAppliedAreLoadedAtTheNextStart()
    {
        var folder = Path.Combine(Path.GetTempPath(), "CBus.SettingsRoundTrip." + Guid.NewGuid().ToString("N"));
        try
        {
            await StartWithSettingsIn(folder, Get<ISettingsService>().Settings);
            var settings = new SettingsViewModel();
            settings.GeneralSettingsViewModel.LogLevel.Current = LoggingLevel.Fatal;
            settings.GeneralSettingsViewModel.DefaultTemperature.Current = Temperature.Fahrenheit;
            settings.CBusSettingsViewModel.AllowUserDefinedApplication.Current = true;
            settings.CBusSettingsViewModel.TagDisplayFormat.Current = TagDisplayFormat.StandardTagNamesWithValuesAndHexadecimal;
            settings.DaliSettingsViewModel.ReconcileMovesShortAddress.Current = true;
            await settings.Apply.Execute();

            await StartWithSettingsIn(folder, null);
            var reloaded = new SettingsViewModel();

            Assert.Equal(LoggingLevel.Fatal, reloaded.GeneralSettingsViewModel.LogLevel.Current);
            Assert.Equal(Temperature.Fahrenheit, reloaded.GeneralSettingsViewModel.DefaultTemperature.Current);
            Assert.True(reloaded.CBusSettingsViewModel.AllowUserDefinedApplication.Current);
            Assert.Equal(TagDisplayFormat.StandardTagNamesWithValuesAndHexadecimal, reloaded.CBusSettingsViewModel.TagDisplayFormat.Current);
            Assert.True(reloaded.DaliSettingsViewModel.ReconcileMovesShortAddress.Current);
            Assert.Equal(server.CommandPort, Get<ISettingsService>().Settings.CGate.CommandPort);
            Assert.False(reloaded.HasUnsavedChanges());
        }
        finally
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        static async Task StartWithSettingsIn(string folder, ApplicationSettings? first)
        {
            var service = new SettingsService(folder);
            if (first != null)
            {
                await service.Save(first);
            }
            Locator.CurrentMutable.RegisterConstant<ISettingsService>(service);
            await service.Load();
        }
    }
}
