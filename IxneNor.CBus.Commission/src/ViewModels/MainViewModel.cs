using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

using NLog;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using static IxneNor.CBus.Core.CommonData;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.ViewModels.Projects;
using IxneNor.CBus.Services;


namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Its commands are built once, in the constructor. Its explorer and project subscriptions are
    /// made again each time the view activates and are released through the activation disposable.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        #region Data Members

        /// <summary>
        /// Holds an empty string for a public release; otherwise it holds the build type in upper
        /// case, as set once by the constructor.
        /// </summary>
        private string? buildtype;

        /// <summary>
        /// Each service field is set once in the constructor, from the matching argument or, when
        /// that argument is null, from the Splat locator.
        /// </summary>
        private readonly IDialogService dialogservice;
        private readonly IProjectService? projectsservice;
        private readonly ISchedulerService? schedulerservice;
        private readonly ISettingsService? settingservice;
        private readonly INetworkService? networkservice;
        private readonly IDeviceService? deviceservice;
        private readonly ICGateService? cgateservice;
        /// <summary>
        /// Has no constructor parameter, so it always comes from the locator; both
        /// IsAnyBlockingOperationActive and the close-project command depend on it.
        /// </summary>
        private readonly IBlockingTasks blockingTasks;

        /// <summary>
        /// Backs IsExiting; ExecuteExit writes it, and CGateConnectionDisruptedAsync reads it to
        /// ignore disruptions while the application is exiting.
        /// </summary>
        private bool isexiting;
        /// <summary>
        /// Backs CloseSoftware; it becomes true when the first connection fails, when the version
        /// is too old, or when the user chooses Exit after a reconnect fails.
        /// </summary>
        private bool closesoftware;
        private bool showprojectworkspace;
        private bool showprojectexplorer;
        private bool showprojectlibrary = false;
        private bool showprojectproperties;
        private bool showdeploymentqueue;
        
        private string? fileversion;
        private bool ismainmenuopen;

        private string? productversion;
        /// <summary>
        /// Holds the menu page chosen by ExecuteDisplayMenuItem; it is null for Help, Exit and any
        /// unlisted item.
        /// </summary>
        private BaseViewModel? secondarymenu;
        /// <summary>
        /// Replaced on every explorer selection and set to null when the current project closes.
        /// </summary>
        private BaseViewModel? projectworkspaceviewmodel;
        private ExplorerViewModel? explorerviewmodel;

        /// <summary>
        /// Set only for CBus devices and Dali line nodes; every other selection leaves it null.
        /// </summary>
        private BaseViewModel? libraryviewmodel;
        private PropertyEditorViewModel? propertyeditorviewModel;

        /// <summary>
        /// Keys are network addresses already warned about excess current supply; the value is
        /// always true and only the key matters. OnProjectClosed clears it, so each network warns
        /// at most once per open project.
        /// </summary>
        private Dictionary<int, bool> dictCurrentConsumptionUpdate;

        #endregion

        #region Constructor

        /// <summary>
        /// Every parameter is optional; a null one falls back to the locator, so a caller may
        /// supply any subset of the services.
        /// </summary>
        public MainViewModel(ISchedulerService? schedulersvc = default,
                             IDialogService? dialogsvc = default,
                             IProjectService? projectsvc = default,
                             ISettingsService? settingsvc = default,
                             INetworkService? networksvc = default,
                             IDeviceService? devicesvc = default,
                             ICGateService? cgateSvc = default)
        {
            Log.Trace("Entered constructor");

            schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>();
            projectsservice = projectsvc ?? Locator.Current.GetService<IProjectService>();
            settingservice = settingsvc ?? Locator.Current.GetService<ISettingsService>();
            networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            deviceservice = devicesvc ?? Locator.Current.GetService<IDeviceService>();
            cgateservice = cgateSvc ?? Locator.Current.GetService<ICGateService>();
            blockingTasks = Locator.Current.GetService<IBlockingTasks>();

            // Starts empty; UpdateCurrentSupplyInfoIfRequired fills it as networks are selected.
            dictCurrentConsumptionUpdate = new Dictionary<int, bool>();
            

            var bt = CommonData.GetApplicationBuildType();
            // Only a non-empty value other than "Public Release" (compared ignoring case) is
            // shown. For example, "beta" becomes "BETA", while "public release" or an empty value
            // gives "", which makes HaveBuildType false.
            BuildType = (!string.IsNullOrEmpty(bt) && !string.Equals(bt, "Public Release", StringComparison.OrdinalIgnoreCase)) ? bt.ToUpper(System.Globalization.CultureInfo.CurrentCulture) : "";
            // The argument true asks for the file version and false for the product version;
            // FileVersion is later put into the C-Gate session tag.
            FileVersion = CommonData.GetApplicationVersion(true);
            ProductVersion = CommonData.GetApplicationVersion(false);

            // Logs each change to the default temperature setting through
            // DefaultTemperatureChanged. The subscription is made in the constructor, so it does
            // not depend on view activation.
            this.WhenAnyValue(x => x.settingservice.Settings.General.DefaultTemperature).Subscribe(temp => DefaultTemperatureChanged(temp));
            

            // Must run before WhenActivated, because ViewModelActivated executes DisplayMenuItem
            // and subscribes to it.
            CreateCommands();

            // ViewModelActivated runs on every activation, and the disposables it registers are
            // released on deactivation.
            this.WhenActivated(d => ViewModelActivated(d));

            Log.Trace("Exited constructor");
        }

        #endregion

        #region Properties

        /// <summary>
        /// An enumerated value of a main menu item
        /// </summary>
        public MainMenuItem AboutMenuItemValue => MainMenuItem.About;
        public string? BuildType { get => buildtype; set => this.RaiseAndSetIfChanged(ref buildtype, value); }

        /// <summary>
        /// An enumerated value of a main menu item
        /// </summary>
        public MainMenuItem ExitMenuItemValue => MainMenuItem.Exit;
        /// <summary>
        /// Assembly or  file version of this progam
        /// </summary>
        public string? FileVersion { get => fileversion; set => this.RaiseAndSetIfChanged(ref fileversion, value); }
        /// <summary>
        /// An enumerated value of a main menu item
        /// </summary>
        public MainMenuItem FirmwareUpdateMenuItemValue => MainMenuItem.FirmwareUpdate;
        /// <summary>
        /// Computed from BuildType each time it is read; BuildType is assigned only in the
        /// constructor.
        /// </summary>
        public bool HaveBuildType => !string.IsNullOrEmpty(BuildType);
        /// <summary>
        /// An enumerated value of a main menu item
        /// </summary>
        public MainMenuItem HelpMenuItemValue => MainMenuItem.Help;
        /// <summary>
        /// This is set when the user sets a request to exit the application. This will intiate checking any blocking tasks, showing a please wait screen until thos eblocking tasks are complete.
        /// </summary>
        public bool IsExiting { get => isexiting; set => this.RaiseAndSetIfChanged(ref isexiting, value); }
        /// <summary>
        /// This is only ever set when we are ready to forcibly shut the software down and no further actions will or can occur.
        /// </summary>
        public bool CloseSoftware { get => closesoftware; set => this.RaiseAndSetIfChanged(ref closesoftware, value); }
        /// <summary>
        /// Set to true by ExecuteOpenMainMenu; nothing in this class sets it back to false.
        /// </summary>
        public bool IsMainMenuOpen { get => ismainmenuopen; set => this.RaiseAndSetIfChanged(ref ismainmenuopen, value); }
        public BaseViewModel? SecondaryMenu { get => secondarymenu; set => this.RaiseAndSetIfChanged(ref secondarymenu, value); }

        /// <summary>
        /// Watched in ViewModelActivated, where changes to its SelectedNode drive
        /// OnExplorerNodeSelected; ChangeExplorerSelection expects it to be non-null.
        /// </summary>
        public ExplorerViewModel? ExplorerViewModel { get => explorerviewmodel; set => this.RaiseAndSetIfChanged(ref explorerviewmodel, value); }
        /// <summary>
        /// Assembly or product version of this progam
        /// </summary>
        public string? ProductVersion { get => productversion; set => this.RaiseAndSetIfChanged(ref productversion, value); }


        /// <summary>
        /// An enumerated value of a main menu item
        /// </summary>
        public MainMenuItem ProjectsMenuItemValue => MainMenuItem.Projects;

        /// <summary>
        /// An enumerated value of a main menu item
        /// </summary>
        public MainMenuItem SettingsMenuItemValue => MainMenuItem.Settings;

        /// <summary>
        /// This controls if user can view project workspace windows on demand.
        /// </summary>
        public bool ShowProjectWorkspace { get => showprojectworkspace; set => this.RaiseAndSetIfChanged(ref showprojectworkspace, value); }

        /// <summary>
        /// This Control the visibility of explorer window.
        /// </summary>
        public bool ShowProjectExplorer { get => showprojectexplorer; set => this.RaiseAndSetIfChanged(ref showprojectexplorer, value); }

        /// <summary>
        /// This controls the visibility of library window
        /// </summary>

        public bool ShowProjectLibrary { get => showprojectlibrary; set => this.RaiseAndSetIfChanged(ref showprojectlibrary, value); }
        /// <summary>
        /// This controls the visibilty of property editor window
        /// </summary>
        public bool ShowProjectProperties { get => showprojectproperties; set => this.RaiseAndSetIfChanged(ref showprojectproperties, value); }

        /// <summary>
        /// This controls the visibility of deployment queue window
        /// </summary>

        public bool ShowDeploymentQueue { get => showdeploymentqueue; set => this.RaiseAndSetIfChanged(ref showdeploymentqueue, value); }
        /// <summary>
        /// The view model for the current project work space view
        /// </summary>
        public BaseViewModel? ProjectWorkSpaceViewModel { get => projectworkspaceviewmodel; set => this.RaiseAndSetIfChanged(ref projectworkspaceviewmodel, value); }

        /// <summary>
        /// Reset to null on each explorer selection and filled only for node types that have a
        /// library panel.
        /// </summary>
        public BaseViewModel? LibraryViewModel { get => libraryviewmodel; set => this.RaiseAndSetIfChanged(ref libraryviewmodel, value); }
        public PropertyEditorViewModel? PropertyEditorViewModel { get => propertyeditorviewModel; set => this.RaiseAndSetIfChanged(ref propertyeditorviewModel, value); }


        #endregion

        #region Methods

        /// <summary>
        /// Runs the same three checks, in the same order and with BlockedOperations.CloseProject,
        /// as ExecuteCloseProjectToolbarMenu. It stops at the first check that reports activity;
        /// for example, a network that is still opening returns true without asking about scans or
        /// jobs.
        /// </summary>
        public bool IsAnyBlockingOperationActive()
        {
            var haveNetworkOpening = blockingTasks.AreAnyNetworkInOpeningState(BlockedOperations.CloseProject);
            if (haveNetworkOpening)  return true;

            var isNetworkScanRunning = blockingTasks.IsNetworkScanRunning(BlockedOperations.CloseProject);
            if (isNetworkScanRunning) return true;

            var hasActiveJobs = blockingTasks.AreAnyActiveNetworkJobToComplete(BlockedOperations.CloseProject);
            return hasActiveJobs;

        }
        #region CGate

        /// <summary>
        /// The full startup sequence is: start a local C-Gate if needed, connect the command
        /// interface, reject old versions, send the session tag, then open the status-change and
        /// event interfaces and start monitoring. Any exception shows an error dialog and sets
        /// CloseSoftware; nothing is rethrown to the caller.
        /// </summary>
        public async Task ConnectToCGate()
        {
            try
            {
                // With no service there is nothing to connect to; the method returns quietly and
                // CloseSoftware stays unchanged.
                if (cgateservice == null)
                {
                    Log.Error("C-Gate service reference is null");
                    return;
                }

                // Missing settings fall back to a new CGateSettings, so the connection uses that
                // object's defaults.
                var cgatesettings = settingservice?.Settings?.CGate ?? new CGateSettings();
                // ReconnectToCGate builds the server in the same way, so a change to how the
                // server is described should be made in both places.
                var server = new CGateServer(cgatesettings.Host, cgatesettings.CommandPort, cgatesettings.CommandSslPort, cgatesettings.UseSsl)
                {
                    TimeOut = 30,
                    EventPort = cgatesettings.EventPort,
                    EventSslPort = cgatesettings.EventSslPort,
                    StatusChangePort = cgatesettings.StatusChangePort,
                    StatusChangeSslPort = cgatesettings.StatusChangeSslPort
                };
                Log.Debug($"{nameof(server)} = {server}");

                // Only a local server can be launched from here; for a remote one the code goes
                // straight to the connection attempts.
                if (cgateservice.IsLocalCGate(server))
                {
                    // First, determine if CGate is already running. If not
                    // server running locally, attempt to launch it.
                    if (!cgateservice.IsCGateRunning(server))
                    {
                        dialogservice.ShowWaitDialog(Language.CGate.Caption_Starting, Language.CGate.Message_Starting);
                        Log.Info("The local server on " + server.Host + " is not running. Attempting to start it.");
                        // A failed launch throws. The outer catch turns that into an error dialog
                        // and shuts the application.
                        if (!cgateservice.StartLocalCGateServer())
                        {
                            throw new ConnectionException(Language.CGate.Error_Launching);
                        }

                        int retrycount = 0;
                        while (!cgateservice.IsCGateRunning(server))
                        {
                            // The counter reaches 30 on the thirtieth failed check. Because the
                            // delay follows the check, that means 29 one-second waits, about 29
                            // seconds, before giving up.
                            if (++retrycount >= 30)
                            {
                                throw new ConnectionException(Language.CGate.Error_ConnectionFailedShutdown);
                            }
                            // Give C-Gate time. Started taking longer with .net core v2 and now taking even longer with .net core 3.1.
                            await Task.Delay(1000);
                        }
                    }
                }

                // Show wait dialog and attempt connection
                dialogservice.ShowWaitDialog(Language.CGate.Caption_Connecting, Language.CGate.Message_Connecting);
                var retry = 0;
                var connected = false;
                // Retry runs from 0 to 5 inclusive, so there are up to six attempts, each failure
                // followed by a one-second delay, the last one included.
                while (retry <= 5)
                {
                    try
                    {
                        await cgateservice.ConnectCommandInterfaceAsync(server);
                        connected = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Each failed attempt is only logged; the exception that counts is the one
                        // thrown after the loop when no attempt succeeded.
                        Log.Error(ex.GetType().Name + " - " + ex.Message);
                    }

                    // Will try to connect to C-Gate for about 5 times and exiting application.
                    // For first time after PC/server switch on C GATE will take some time to get its TCP interface in ready state. 
                    // Here with below command we will try 5 times with 1 second delay and if still not servwr is not ready then 
                    // we will proceed with exiting application.
                    await Task.Delay(1000);

                    retry++;
                }

                if (!connected)
                {
                    throw new ConnectionException(Language.CGate.Error_ConnectionFailedShutdown);
                }

                // Check if version of C-Gate is not blacklisted
                var version = await cgateservice.GetCGateVersionAsync();
                Log.Info($"The connected C-Gate server is version {version.Major}.{version.Minor}.{version.Revision}.{version.Build}");
                var minversion = cgateservice.MinimumRequiredCGateVersion;
                Log.Info($"The minimum required C-Gate version is {minversion.Major}.{minversion.Minor}.{minversion.Revision}.{minversion.Build}");

                // An older server is shut down through ShutdownCGate, which does so only when it
                // is local and has no other sessions. The version exception then reaches the outer
                // catch, which shows its message and closes the software.
                if (version < minversion)
                {
                    await ShutdownCGate();
                    throw new CGateVersionException(version, minversion);
                }

                // The tag is the fixed text followed by FileVersion. The same tag is sent again
                // after a reconnect, and ShutdownCGate treats sessions by tag and id.
                await cgateservice.SendSessionTagAsync("C-Bus Commission " + FileVersion);
                // ConnectToCGateStatusChange catches its own failures and shows a dialog, so a
                // failed status-change connection does not stop the event interface from being
                // opened.
                await ConnectToCGateStatusChange();


                cgateservice.ConnectEventInterface();
                dialogservice.HideWaitDialog();

                // Monitoring starts only after a full successful connection, so early failures
                // never trigger the reconnect path.
                MonitorCGateConnections(cgateservice);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.GetType().Name ?? "");
                // The wait dialog is hidden before the error dialog so that the two are not shown
                // together.
                dialogservice.HideWaitDialog();
                
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.CGate.Caption_CannotStart, ex.Message);
                // This is the only place the startup path requests shutdown; the view reacting to
                // CloseSoftware is expected to close the application.
                CloseSoftware = true;

            }
        }

        /// <summary>
        /// Resolves the C-Gate service from the locator rather than from the field. Errors are
        /// logged and shown in a dialog but not rethrown, so both the startup and reconnect paths
        /// carry on after a failure.
        /// </summary>
        public async Task ConnectToCGateStatusChange()
        {
            Log.Trace("Entered ConnectToCGateStatusChange()");
            try
            {
                var cgate = Locator.Current.GetService<ICGateService>();
                if (cgate == null)
                {
                    Log.Error("Unable to locate C-Gate service");
                    return;
                }

             await   cgate.ConnectStatusChangePortAsync();
            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
                await dialogservice.ShowErrorDialogAsync("Unable To Connect to StatusChangePort", ex.Message);
            }
            Log.Trace("Exited ConnectToCGateStatusChange()");
        }
        /// <summary>
        /// Every disruption event from the service is moved onto the dispatcher and passed to the
        /// CGateConnectionDisrupted command. A ReactiveCommand cannot execute while it is already
        /// running, so events that arrive during a reconnect are dropped. The subscription is tied
        /// to _viewDisposable.
        /// </summary>
        private void MonitorCGateConnections(ICGateService cgate)
        {            
            // Get an observable for the cgate connection disruption event
            var observable = cgate.Events().CGateConnectionDisrupted;

            observable
                .ObserveOn(schedulerservice!.Dispatcher)
                .InvokeCommand(CGateConnectionDisrupted)
                .DisposeWith(_viewDisposable);
        }

        /// <summary>
        /// Created in CreateCommands; it is invoked only by the disruption events wired in
        /// MonitorCGateConnections.
        /// </summary>
        public ReactiveCommand<EventArgs, Unit> CGateConnectionDisrupted { get; private set; }
        /// <summary>
        /// Ignores the event when a wait dialog is already showing or the application is exiting.
        /// Otherwise it tears down all three C-Gate channels and reconnects; after a successful
        /// reconnect it restores the session tag, status-change and event interfaces, and reopens
        /// the current project by name.
        /// </summary>
        private async Task CGateConnectionDisruptedAsync(EventArgs args)
        {
            try
            {
                if (dialogservice.IsWaitDialogActive)
                    return;
                if (IsExiting)
                    return;
                dialogservice.ShowWaitDialog(Language.CGate.Caption_ConnectionLost, Language.CGate.Message_Reconnecting);
                // IsBusy is cleared in the finally block, so it drops back to false even when
                // reconnecting throws.
                IsBusy = true;
                // Clean up communications to C-Gate.
                DisconnectClientFromCGate();
                // Try to reconnect
                await ReconnectToCGate();

                // Only proceed if wait dialog is still active and not cancelled
                if (dialogservice.IsWaitDialogActive)
                {

                    // Once connected, send session tag
                    await cgateservice!.SendSessionTagAsync("C-Bus Commission " + FileVersion);

                    // Monitor events from C-Gate
                    await ConnectToCGateStatusChange();
                    cgateservice.ConnectEventInterface();

                    // If there is a current project,reopen it
                    if (projectsservice!.CurrentProject != null)
                    {
                        // The project is reopened by its Name, so the reopen depends on
                        // projectsservice still holding the project that was open when the
                        // connection dropped.
                        dialogservice!.ShowWaitDialog(Language.CGate.Caption_LoadingProject, string.Format(Language.CGate.Message_LoadingProject, projectsservice.CurrentProject.Name));
                        await projectsservice.OpenProjectAsync(projectsservice.CurrentProject.Name);
                    }


                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here; no error dialog is shown, and CloseSoftware is
                // not set by this method itself.
                Log.Error(ex, ex.GetType().Name ?? "");
            }
            finally
            {
                // Always hides the wait dialog and clears IsBusy, whether the reconnect worked,
                // failed or threw.
                dialogservice.HideWaitDialog();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Tries the command interface every half second while a one-second timer counts down from
        /// 30 in the wait dialog, so the attempt lasts about 30 seconds. On failure it asks the
        /// user to retry, which calls this method again, or to exit. Exceptions are not caught here
        /// and pass to the caller.
        /// </summary>
        private async Task ReconnectToCGate()
        {
            Log.Info("Entered ReconnectToCGate");
            try
            {
                dialogservice.ShowWaitDialog(Language.CGate.Caption_ConnectionLost, Language.CGate.Message_Reconnecting);
                var cgatesettings = settingservice?.Settings?.CGate ?? new CGateSettings();
                var server = new CGateServer(cgatesettings.Host, cgatesettings.CommandPort, cgatesettings.CommandSslPort, cgatesettings.UseSsl)
                {
                    TimeOut = 30,
                    EventPort = cgatesettings.EventPort,
                    EventSslPort = cgatesettings.EventSslPort,
                    StatusChangePort = cgatesettings.StatusChangePort,
                    StatusChangeSslPort = cgatesettings.StatusChangeSslPort
                };
                Log.Debug($"{nameof(server)} = {server}");

                // A one-second pause before the first attempt, added on top of the countdown.
                await Task.Delay(TimeSpan.FromSeconds(1));
                // Shared by the timer callback, which decrements it, and the connect loop, which
                // stops when it reaches zero; the timer alone sets how long the loop runs.
                var retryseconds = 30;
                var timer1 = new System.Timers.Timer();
                // Elapsed runs on a thread-pool thread, so the dialog update is sent to the
                // dispatcher through Observable.Start. For example, the first tick shows "(30)"
                // and leaves 29, and the thirtieth tick shows "(1)" and leaves 0, which stops the
                // timer.
                timer1.Elapsed += async (sender, e) =>
                {
                    await Observable.Start(() => dialogservice.ShowWaitDialog(Language.CGate.Caption_ConnectionLost, $"{Language.CGate.Message_Reconnecting} ({retryseconds})"), schedulerservice!.Dispatcher);
                    retryseconds--;
                    if (retryseconds <= 0)
                    {
                        timer1.Stop();
                    }
                };
                timer1.AutoReset = true;
                timer1.Enabled = true;
                timer1.Interval = 1000;
                timer1.Start();
                var connected = false;
                // Each pass is one connection attempt plus half a second, so how many attempts fit
                // depends on how long each failed connection takes to return.
                while (retryseconds > 0)
                {
                    try
                    {
                        await cgateservice!.ConnectCommandInterfaceAsync(server);
                        connected = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.GetType().Name + " - " + ex.Message);
                    }
                    await Task.Delay(TimeSpan.FromSeconds(.5));
                }
                // Stops the countdown text once the loop ends, which also covers a success before
                // zero.
                timer1.Stop();

                if (!connected)
                {
                    // The wait dialog is hidden before the retry/exit question. On Exit it stays
                    // hidden, which tells CGateConnectionDisruptedAsync not to continue.
                    dialogservice.HideWaitDialog();

                    // Ask the user to retry or exit
                    var retry = await dialogservice.ShowErrorWithRetryExitDialogAsync(Language.CGate.Caption_CgateMaybeOffline, Language.CGate.Message_ConnectionLost);
                    if (retry)
                    {
                        // A retry starts a full new 30-second cycle through recursion; each
                        // further refusal nests another call.
                        await ReconnectToCGate();
                    }
                    else
                    {
                        CloseSoftware = true;
                    }
                }
            }
            finally
            {
                Log.Info("Exited ReconnectToCGate");
            }
        }
        #endregion

        private void CreateCommands()
        {
            // Emits true while the project service has a CurrentProject; it is the can-execute
            // gate for the five toggle commands.
            var isProjectOpen = this.WhenAnyValue(x => x.projectsservice!.CurrentProject).Select(project => project != null);
            DisplayMenuItem = ReactiveCommand.CreateFromTask<MainMenuItem>(this.ExecuteDisplayMenuItem);
            Exit = ReactiveCommand.Create(this.ExecuteExit);
            Help = ReactiveCommand.CreateFromTask(this.ExecuteHelp);
            OpenMainMenu = ReactiveCommand.Create(this.ExecuteOpenMainMenu);
            // Create<Task> runs ExecuteCloseProjectToolbarMenu synchronously and returns its Task
            // as the command's output, so the command's execution ends at the method's first
            // await, not when the close finishes.
            CloseProject = ReactiveCommand.Create<Task>(this.ExecuteCloseProjectToolbarMenu);
            CGateConnectionDisrupted = ReactiveCommand.CreateFromTask<EventArgs>(CGateConnectionDisruptedAsync);
            // These toggle commands are disabled while no project is open; the visibility flags
            // keep their last values.
            ToggleProjectWorkspaceCommand = ReactiveCommand.Create(this.ExecuteToggleProjectWorkspace, isProjectOpen);
            ToggleExplorerWindowCommand = ReactiveCommand.Create(this.ExecuteToggleExplorerProjectWindow, isProjectOpen);
            ToggleLibraryWindowCommand = ReactiveCommand.Create(this.ExecuteToggleLibraryProjectWindow, isProjectOpen);
            TogglePropertiesWindowCommand = ReactiveCommand.Create(this.ExecuteTogglePropertiesProjectWindow, isProjectOpen);
            ToggleDeploymentQueueWindowCommand = ReactiveCommand.Create(this.ExecuteToggleDeploymentQueueWindow, isProjectOpen);

        }

        /// <summary>
        /// Drops only the event interface and leaves the command and status-change connections as
        /// they are; failures are logged and swallowed.
        /// </summary>
        public void DisconnectEventInterfaceFromCGate()
        {
            try
            {
                var cgate = Locator.Current.GetService<ICGateService>();
                if (cgate == null)
                {
                    Log.Error("Unable to locate C-Gate service");
                    return;
                }

              
                cgate.DisconnectEventInterface();
            }
            catch (Exception exception)
            {
                Log.Error(exception.GetType().Name + ": " + exception.Message);
            }
        }

        /// <summary>
        /// Disconnects the event and command interfaces from C-Gate
        /// Two stage function of disposing and disconnecting as required
        /// </summary>
        private void DisconnectClientFromCGate()
        {
            try
            {
                var cgate = Locator.Current.GetService<ICGateService>();
                if (cgate == null)
                {
                    Log.Error("Unable to locate C-Gate service");
                    return;
                }

                // The command interface goes first, then events, then status change. All three
                // share one try, so an exception stops the remaining disconnects and is only
                // logged.
                cgate.DisconnectCommandInterface();
                cgate.DisconnectEventInterface();
                cgate.DisconnectStatusChangePort();
            }
            catch (Exception exception)
            {
                Log.Error(exception.GetType().Name + ": " + exception.Message);
            }
        }

        /// <summary>
        /// Shuts down C-Gate only when it is local and no other session would be affected. Errors
        /// are logged and not rethrown; ConnectToCGate relies on that before it throws its version
        /// error.
        /// </summary>
        public async Task ShutdownCGate()
        {
            try
            {
                if (cgateservice == null)
                {
                    Log.Warn("C-Gate service reference is null");
                    return;
                }

                // This check only logs; the method goes on to the locality check either way.
                if (!cgateservice.IsConnected)
                {
                    Log.Info("Not connected to C-Gate. Shutdown will not be attempted.");
                }

                if (!cgateservice.IsLocalCGate())
                {
                    Log.Info("C-Gate connection is not local. Shutdown will not be attempted.");
                    return;
                }

                // First determine if there are other sessions open. If so,
                // do not attempt to shutdown C-Gate and simply return.
                string sessionid = await cgateservice.SendSessionIdAsync();
                Log.Debug("sessionid = " + sessionid);
                var sessions = await cgateservice.SendSessionIdAllAsync();
                // A session counts as "other" if its id differs from ours, ignoring case, and its
                // tag is not "Console". For example, with only our own session and one tagged
                // "Console" the result is false, so shutdown goes ahead; one more tagged session
                // makes it true, and C-Gate is left running.
                var othersession = sessions.Any(x => !x.SessionId.Equals(sessionid, StringComparison.OrdinalIgnoreCase) && !x.Tag.Equals("Console", StringComparison.OrdinalIgnoreCase));
                if (!othersession)
                {
                    Log.Info("C-Gate has no other active command sessions. An attempt to shutdown C-Gate will be made.");
                    Log.Info("Initiating C-Gate shutdown.");
                    // The confirm command is sent only when the shutdown reply asks for
                    // confirmation, shown by a true result.
                    bool confirm = await cgateservice.SendShutdownCommandAsync();
                    if (confirm)
                    {
                        Log.Info("Confirming C-Gate shutdown.");
                        await cgateservice.SendConfirmCommandAsync();
                        Log.Info("Shutdown confirmed.");
                    }
                }
                else
                {
                    Log.Info("C-Gate has active command sessions. Shutdown will not be attempted.");
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception.GetType().Name + ": " + exception.Message);
            }
        }

        #endregion
        #region overridedmethods
        /// <summary>
        /// Registers three activation-scoped actions: follow the explorer selection, react to the
        /// project closing, and show the Projects page. A null callback only logs a warning and
        /// registers none of them.
        /// </summary>
        private void ViewModelActivated(Action<IDisposable> disposable)
        {
            
            Log.Trace("Entered ViewModelActivated()");
            
            if (disposable == null)
            {
                Log.Warn("Parameter disposable is null");
                return;
            }

            // Watch for selected node in explorer
            disposable(this.WhenAnyValue(x => x.ExplorerViewModel)
                .Throttle(TimeSpan.FromMilliseconds(100)).WhereNotNull()
                .SelectMany(parent => parent.WhenAnyValue(z => z.SelectedNode)).WhereNotNull()
                .ObserveOn(schedulerservice!.Dispatcher)
                .Subscribe(x => OnExplorerNodeSelected(x)));

            // WhenAnyValue emits the current value at once, so if no project is open on activation
            // OnProjectClosed runs straight away, and then again each time CurrentProject becomes
            // null.
            disposable(projectsservice!
                .WhenAnyValue(x => x.CurrentProject)
                .Where(p => p == null)
                .Subscribe(x => OnProjectClosed())
            );

            // Start by selecting the Projects window
            disposable(DisplayMenuItem.Execute(ProjectsMenuItemValue).Subscribe());

            Log.Trace("Exited ViewModelActivated()");
        }

        /// <summary>
        /// Returns true unless the settings page is showing with unsaved changes and the user
        /// cancels or dismisses the prompt. Apply and Discard both return true and let navigation
        /// go on; Apply is started with Subscribe and is not awaited.
        /// </summary>
        public async Task<bool> CheckCanExitSettings()
        {
            if (SecondaryMenu is SettingsViewModel vm && vm.HasUnsavedChanges())
            {
                //show a dialog message
                var buttons = new DialogButton[] { DialogButton.Apply, DialogButton.Discard, DialogButton.Cancel };
                // Cancel is the default button, and continueOnCapturedContext true keeps the code
                // after the dialog on the UI context that touches the settings view model.
                var result = await dialogservice.ShowCustomDialogAsync(IxneNor.CBus.Language.Common.Confirmation, IxneNor.CBus.Language.AppSettings.Confirmation_UnsavedCaption, IxneNor.CBus.Language.AppSettings.Confirmation_UnsavedMessage, buttons, DialogButton.Cancel, DialogType.Confirmation).ConfigureAwait(continueOnCapturedContext: true);
                if (result != null)
                {
                    if (result.Reason == DialogReason.Apply)
                    {
                        vm.Apply.Execute().Subscribe();
                        return true;
                    }
                    if (result.Reason == DialogReason.Discard)
                    {
                        vm.Discard();
                        return true;
                    }
                }
                return false;
            }
            return true;

        }

        /// <summary>
        /// Only logs the new value; the constructor's subscription calls it on every change to the
        /// default temperature.
        /// </summary>
        private void DefaultTemperatureChanged(Temperature temp)
        {
            Log.Trace("Entered DefaultTemperatureChanged");
            Log.Debug($"Default Temperature is set to {temp}");
            Log.Trace("Exited DefaultTemperatureChanged");
        }

        /// <summary>
        /// Clearing the dictionary means every network can raise its supply warning again in the
        /// next project.
        /// </summary>
        private void OnProjectClosed()
        {
            Log.Trace("Entered OnProjectClosed");
            ProjectWorkSpaceViewModel = null;
            dictCurrentConsumptionUpdate.Clear();
            Log.Trace("Exited OnProjectClosed");
        }

        /// <summary>
        /// Clears both panels first, so a node type without a library panel never keeps the
        /// previous one. The node is then tested against each explorer node type in turn; the first
        /// match builds the workspace, and a type with no match leaves both panels null.
        /// </summary>
        private void OnExplorerNodeSelected(BaseExplorerNodeModel node)
        {
            LibraryViewModel = null;
            ProjectWorkSpaceViewModel = null;
            var nodeproject = node as ProjectExplorerNodeModel;
            if (nodeproject != null)
            {
                ProjectWorkSpaceViewModel = new ProjectNodeViewModel(nodeproject.Name);
            }
            else
            {
                var nodenetwork = node as NetworkExplorerNodeModel;
                if (nodenetwork != null)
                {
                    // The returned task is not awaited, so the workspace view model is set without
                    // waiting for the supply check or its warning dialog.
                    UpdateCurrentSupplyInfoIfRequired(nodenetwork.NetworkAddress);

                    ProjectWorkSpaceViewModel = new NetworkNodeViewModel(nodenetwork.NetworkAddress, networkservice, deviceservice, schedulerservice);
                }
                else
                {
                    var nodeapplications = node as ApplicationsExplorerNodeModel;
                    if (nodeapplications != null)
                    {
                        ProjectWorkSpaceViewModel = new ApplicationsViewModel(nodeapplications.NetworkAddress, networkservice, projectsservice, dialogservice, schedulerservice);
                    }
                    else
                    {
                        var nodeapplication = node as ApplicationExplorerNodeModel;
                        if (nodeapplication != null)
                        {
                            // Addresses 238, 206 and 228 get dedicated view models, 205 and 192
                            // give a null workspace, and any address not listed falls through to
                            // the lighting-type view model.
                            ProjectWorkSpaceViewModel = nodeapplication.ApplicationAddress switch
                            {
                                238 => new EmergencyAndExitLightingApplicationViewModel(nodeapplication.NetworkAddress, nodeapplication.ApplicationAddress, networkservice, projectsservice, dialogservice, schedulerservice),
                                206 => new ErrorReportingApplicationViewModel(nodeapplication.NetworkAddress, nodeapplication.ApplicationAddress, networkservice, projectsservice, dialogservice, schedulerservice),
                                228 => new MeasurementApplicationViewModel(nodeapplication.NetworkAddress, nodeapplication.ApplicationAddress, networkservice, projectsservice, dialogservice, schedulerservice),
                                205 => null,
                                192 => null,
                                _ => new LightingTypeApplicationViewModel(nodeapplication.NetworkAddress, nodeapplication.ApplicationAddress, networkservice, projectsservice, dialogservice, schedulerservice),
                            };
                        }
                        else
                        {
                            var nodeapplicationlog = node as ApplicationLogExplorerNodeModel;
                            if (nodeapplicationlog != null)
                            {
                                ProjectWorkSpaceViewModel = new ApplicationLogViewModel(nodeapplicationlog.NetworkAddress, networkservice, projectsservice, schedulerservice, dialogservice);
                            }
                            else
                            {
                                var nodecbusdevices = node as CBusDevicesExplorerNodeModel;
                                if (nodecbusdevices != null)
                                {
                                    UpdateCurrentSupplyInfoIfRequired(nodecbusdevices.NetworkAddress);

                                    var vm = new CBusDevicesViewModel(nodecbusdevices.NetworkAddress, schedulerservice, dialogservice, networkservice, deviceservice);                                    
                                    // Passes ChangeExplorerSelection so the devices view can have
                                    // the explorer look up a network by its address.
                                    vm.SubscribeNetworkSelectionChange(ChangeExplorerSelection);
                                    ProjectWorkSpaceViewModel = vm;
                                    // CBus device nodes are one of the two node types that also
                                    // fill the library panel, scoped to the same network address.
                                    LibraryViewModel = new LibraryViewModel(nodecbusdevices.NetworkAddress, projectsservice, dialogservice);
                                }
                                else
                                {
                                    var nodedalidevices = node as DaliDevicesExplorerNodeModel;
                                    if (nodedalidevices != null)
                                    {
                                        ProjectWorkSpaceViewModel = new DaliDevicesViewModel(nodedalidevices.NetworkAddress);

                                    }
                                    else
                                    {
                                        var nodedaliline = node as DaliLineExplorerNodeModel;
                                        if (nodedaliline != null)
                                        {
                                            ProjectWorkSpaceViewModel = new DaliLineViewModel(nodedaliline.NetworkAddress, nodedaliline.DeviceAddress, nodedaliline.LineNumber, schedulerservice, dialogservice, networkservice, deviceservice);
                                            // The Dali library uses the same network, device and
                                            // line as the workspace view model.
                                            LibraryViewModel = new DaliLibraryViewModel(nodedaliline.NetworkAddress, nodedaliline.DeviceAddress, nodedaliline.LineNumber, projectsservice, dialogservice);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Uses the null-forgiving operator on ExplorerViewModel, so it must not be called before
        /// the explorer view model has been assigned.
        /// </summary>
        private void ChangeExplorerSelection(int networkaddress)
        {
            ExplorerViewModel!.LookUpForNetwork(networkaddress);
        }

       

        #endregion

        #region Methods for handling Commands


        #region Toolbar Commands
        /// <summary>
        /// Warns at most once per network per project when the calculated current supply is over
        /// 2000. For example, 2100 records the network and shows the warning; exactly 2000 records
        /// nothing, so the check runs again on the next selection. Only CommandException is caught;
        /// any other exception ends the returned task, which callers here do not await.
        /// </summary>
        async Task UpdateCurrentSupplyInfoIfRequired(int networkAddress)
        {
            const int maxConsumptionAllowed = 2000;
            try
            {
                if (dictCurrentConsumptionUpdate.ContainsKey(networkAddress))
                    return;

                var networkClaculations = await networkservice!.GetNetworkCalculations(networkAddress);

                if (networkClaculations.CurrentSupply > maxConsumptionAllowed)
                {
                    string? networkName = networkservice.LookupNetwork(networkAddress)?.TagName;
                    // The address is recorded before the dialog is shown, so selecting the same
                    // network again while the warning is open does not show it twice.
                    dictCurrentConsumptionUpdate.Add(networkAddress, true);
                    // user will have only OK button as result will not be collected from this window
                    dialogservice.ShowCustomDialog(Language.Networks.Warning,
                        Language.Networks.CbusNetworkCurrentExceeded,
                        string.Format(Language.Networks.MaxCurrentExceedMessage, networkName),
                        new DialogButton[] { DialogButton.Ok }, DialogButton.Ok, DialogType.Warning);
                }
            }
            catch (CommandException exception)
            {
                Log.Error(exception);
            }

        }
        #region Display Menu Item
        /// <summary>
        /// This command is for handling display of a menu item and any related action. The reason this is a command is to handle any potentail errors, blocking tasks etc before destroying
        /// the existing view model for the new one.
        /// </summary>
        public ReactiveCommand<MainMenuItem, Unit> DisplayMenuItem { get; set; }

        /// <summary>
        /// Executes on the current view model before navigating to a new view. The current view model function can determine if it is safe to 
        /// </summary>       
        private async Task ExecuteDisplayMenuItem(MainMenuItem item)
        {
            Log.Trace("Entered ExecuteDisplayMenuItem");
            // Leaving an unsaved settings page needs the user's consent; a refusal keeps the
            // current page. Otherwise a switch maps the item to a page: Projects reuses the
            // instance from ProjectsViewModel.GetInstance, FirmwareUpdate, Settings and About each
            // create a new view model, and Help, Exit and unknown items clear the page.
            if (!await this.CheckCanExitSettings())
            {
                // user is in setting page
                Log.Debug($"Switch cancelled by user to edit settings");
                return;
            }

            // Create the appropriate view model
            SecondaryMenu = item switch
            {
                MainMenuItem.Projects => ProjectsViewModel.GetInstance(null, null, null, null),
                MainMenuItem.FirmwareUpdate => new FirmwareUpdaterViewModel(null, null, null),
                MainMenuItem.Settings => new SettingsViewModel(null, null, null),
                MainMenuItem.Help => null,
                MainMenuItem.About => new AboutViewModel(null),
                MainMenuItem.Exit => null,
                _ => null,
            };

            Log.Trace("Exited ExecuteDisplayMenuItem");
        }

        #endregion

        #region Exit Menu Item

        /// <summary>
        /// This command is for exiting the application
        /// </summary>
        public ReactiveCommand<Unit, Unit> Exit { get; set; }

        /// <summary>
        /// Executes on the main window before closing. Handles all the logis to exit the application via the toolbar exit icon and not by clicking the paged DropdowMenu
        /// </summary>
        private void ExecuteExit()
        {
            Log.Trace("Entered ExecuteExit");
            // The flag is assigned, not only set, so an exit attempt while work is blocking leaves
            // IsExiting false even if it was true before.
            IsExiting = !IsAnyBlockingOperationActive();
            Log.Trace("Exited ExecuteExit");
        }

        #endregion

        #region Help Menu Item
        /// <summary>
        /// This command is for getting help. When this command executes, it will find the Help HTML file and run it as a separate process
        /// </summary>
        public ReactiveCommand<Unit, Unit> Help { get; private set; }

        /// <summary>
        /// Opens the "Index" help topic. Any exception is logged and replaced by an information
        /// dialog, which is the only reason the method is async.
        /// </summary>
        private async Task ExecuteHelp()
        {
            try
            {
                Log.Info("Displaying the online help system index in the default browser...");
                HelpManager.DisplayTopic("Index");
            }
            catch (Exception exception)
            {
                Log.Error(exception.GetType().Name + " - " + exception.Message);
                await dialogservice.ShowInformationDialogAsync(Language.Common.Help_Unavailable, Language.Common.Help_Unavailable_Explanation);
            }
        }
        #endregion

        #region Open Main Menu Item

        /// <summary>
        /// This command handles opening the main menu page by default 
        /// </summary>
        public ReactiveCommand<Unit, Unit> OpenMainMenu { get; set; }

        /// <summary>
        /// This command handles opening the main menu page by default 
        /// </summary>
        private void ExecuteOpenMainMenu()
        {
            Log.Trace("Entered ExecuteOpenMainMenu");
            // Always goes to the Projects page, through the same settings-change guard as
            // DisplayMenuItem; the subscription is tied to _viewDisposable.
            DisplayMenuItem.Execute(ProjectsMenuItemValue).Subscribe()
                .DisposeWith(_viewDisposable);
            IsMainMenuOpen = true;
            Log.Trace("Exited ExecuteOpenMainMenu");
        }

        #endregion
        #region CloseProject CLose
        /// <summary>
        /// This command handles closing of the currently selected project from toolbar menu
        /// </summary>
        public ReactiveCommand<Unit, Task> CloseProject { get; set; }

        private  async Task ExecuteCloseProjectToolbarMenu()
        {
            Log.Trace("Entered ExecuteCloseProjectToolbarMenu");
            try
            {
                // With no project open the method does nothing, and no dialog is shown.
                if (projectsservice.CurrentProject != null)
                {
                    // check there is not a CBus network which still in opening state
                    var isAnyNetworkOpening = blockingTasks.AreAnyNetworkInOpeningState(BlockedOperations.CloseProject);
                    // Any of the three blocking checks ends the method silently before the
                    // confirmation dialog; IsAnyBlockingOperationActive runs the same checks for
                    // exit.
                    if (isAnyNetworkOpening)
                        return;

                    // Check if network scan is running
                    var isnetworkScanRunning = blockingTasks.IsNetworkScanRunning(BlockedOperations.CloseProject);
                    if (isnetworkScanRunning)
                        return;

                    var areAnyActiveNetworkJob = blockingTasks.AreAnyActiveNetworkJobToComplete(BlockedOperations.CloseProject);
                    if (areAnyActiveNetworkJob)
                    {
                        return;
                    }

                    string projectname = projectsservice.CurrentProject.Name;
                    var result = await dialogservice.ShowConfirmationDialogAsync(IxneNor.CBus.Language.Common.Close + " " + projectname, IxneNor.CBus.Language.Projects.Confirmation_ProjectClose, DialogButton.YesNo);
                    // The null-conditional treats a missing dialog result like No, so only an
                    // explicit Yes closes the project.
                    if (result?.Reason == DialogReason.Yes)
                    {
                        // Closing makes CurrentProject null, which triggers OnProjectClosed
                        // through the activation subscription.
                        await projectsservice.CloseCurrentProjectAsync();
                    }

                }


            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
                // Errors are shown with the Close caption and the exception message, then the
                // method returns normally.
                await dialogservice.ShowErrorDialogAsync(Language.Common.Close, ex.Message);
            }

            Log.Trace("Exited ExecuteCloseProjectToolbarMenu");
        }

        #endregion

        #region Project toolbar show hide command

        /// <summary>
        /// A command which controls the visibilty of the  Project  Workspace
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleProjectWorkspaceCommand { get; set; }

        /// <summary>
        /// A Command which controls the visibilty of explorer window
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleExplorerWindowCommand { get; set; }

        /// <summary>
        /// A Command  which controls the visibilty of Library Window
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleLibraryWindowCommand { get; set; }

        /// <summary>
        /// A command which controls the visibilty of property editor window
        /// </summary>
        public ReactiveCommand<Unit, Unit> TogglePropertiesWindowCommand { get; set; }
        /// <summary>
        /// A command which controls the visibilty of deployment queue toolbar option
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleDeploymentQueueWindowCommand { get; set; }

        /// <summary>
        /// This command handles the visibilty of the main Project Workspace Window
        /// </summary>
        private void ExecuteToggleProjectWorkspace()
        {
            Log.Trace("Entered ExecuteToggleProjectWorkspace()");
            // Each toggle only flips its visibility flag; the isProjectOpen gate in CreateCommands
            // stops it from running while no project is open.
            ShowProjectWorkspace = !ShowProjectWorkspace;
            Log.Trace("Exited ExecuteToggleProjectWorkspace()");
        }

        /// <summary>
        /// This Command  handles the visibilty of the explorer window
        /// </summary>
        private void ExecuteToggleExplorerProjectWindow()
        {
            Log.Trace("Entered ExecuteToggleExplorerProjectWindow()");
            ShowProjectExplorer = !ShowProjectExplorer;
            Log.Trace("Exited ExecuteToggleExplorerProjectWindow()");
        }

        /// <summary>
        /// This Command handles the visibilty of the Library Window
        /// </summary>
        private void ExecuteToggleLibraryProjectWindow()
        {
            Log.Trace("Entered ExecuteToggleLibraryProjectWindow()");
            ShowProjectLibrary = !ShowProjectLibrary;
            Log.Trace("Exited ExecuteToggleLibraryProjectWindow()");
        }

        /// <summary>
        /// Flips the property editor visibility; it is gated on an open project like the other
        /// toggles.
        /// </summary>
        private void ExecuteTogglePropertiesProjectWindow()
        {
            Log.Trace("Entered ExecuteTogglePropertiesProjectWindow()");
            ShowProjectProperties = !ShowProjectProperties;

            Log.Trace("Exited ExecuteTogglePropertiesProjectWindow()");
        }

        /// <summary>
        /// Flips the deployment queue visibility; it is gated on an open project like the other
        /// toggles.
        /// </summary>
        private void ExecuteToggleDeploymentQueueWindow()
        {
            Log.Trace("Entered ExecuteToggleDeploymentQueueWindow()");
            ShowDeploymentQueue = !ShowDeploymentQueue;
            Log.Trace("Exited ExecuteToggleDeploymentQueueWindow()");
        }

        #endregion
        #endregion
        #endregion
    }
}
