/*
 * Main window of a WPF desktop tool built on ReactiveUI, the Splat locator and Actipro docking.
 * The constructor runs in a fixed order: it logs the session, loads settings, registers services,
 * views and device group agents, configures the layout serializer, then creates the MainViewModel.
 * On each activation, ViewActivated connects the view model, builds every binding, sets the start
 * layout and restores the saved dock layout. The bindings drive the sliding main menu, the tool
 * window visibility, the exit flow, project switching, and saving layout after resizes. Several
 * paths share the cached service fields, the layout serializer and the disposables collection.
 */
#pragma warning disable SA1121
#define TRACE

using System;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using ActiproSoftware.Windows.Media;

using ReactiveUI;

using JaldeMex.BrandIdentity.Controls.Extensions;

using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.ViewModels.Projects;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

using Splat;

using Action = System.Action;

namespace IxneNor.CBus.Commission
{
    /// <summary>
    /// Main view of the application
    /// </summary>
    public partial class MainWindow : BaseWindow, IViewFor<MainViewModel>
    {
        /// <summary>
        /// Services cached from the Splat locator. The dialog, scheduler and live network services
        /// are set at the end of RegisterServices, the settings service in the constructor, and the
        /// project service in CreateBindings.
        /// </summary>
        IProjectService? projectsservice;
        IDialogService? dialogservice;
        ISettingsService? settingsService;
        ISchedulerService? schedulerService;
        ILiveNetworkService? livenetworkservice;
        /// <summary>
        /// Configured once in the constructor. SaveCurrentLayout uses it to turn the dock site into
        /// a string, and ResetLayout uses it to turn a string back into the dock site.
        /// </summary>
        DockSiteLayoutSerializer layoutSerializer;
        /// <summary>
        /// Holds the subscriptions created in CreateBindings. CreateBindings clears it at its
        /// start, which disposes the previous set before new ones are added.
        /// </summary>
        CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Dependency property that backs ViewModel, so the value takes part in WPF property
        /// storage and change notification.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(MainViewModel), typeof(MainWindow));

        /// <inheritdoc />
        public MainViewModel ViewModel
        {
            get => (MainViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Explicit IViewFor member used by ReactiveUI. The 'as' cast means that assigning anything
        /// other than a MainViewModel stores null.
        /// </summary>
        object? IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = value as MainViewModel;
        }

        /// <summary>
        /// Order matters here: logging starts first, then settings are loaded, so that later steps
        /// can rely on logging and settings. Services, views and device agents are registered
        /// before InitializeComponent and before the view model is created.
        /// </summary>
        public MainWindow()
        {
            LogSessionStart();

            // Uses an existing ISettingsService registration if there is one. Otherwise it
            // registers a lazy SettingsService and resolves it again, so the field refers to a
            // registered instance before Load is called.
            this.settingsService = Locator.Current.GetService<ISettingsService>();
            if (Locator.Current.GetService<ISettingsService>() is null)
            {
                Locator.CurrentMutable.RegisterLazySingleton<ISettingsService>(() => new SettingsService());
                this.settingsService = Locator.Current.GetService<ISettingsService>();
            }

            // Load settings
            Task.Run(async () => await this.settingsService.Load()).Wait();

            // Runs after the settings load above has finished; that load blocks the constructor
            // through Wait. This lets logging be set up from the loaded settings, while the
            // session header from LogSessionStart was written under the earlier configuration.
            this.settingsService.ReconfigureLogging();

            Log.Trace("Entered constructor");

            // Called with its default argument, so nothing is deregistered at start. It must run
            // before CreateBindings, whose throttled subscriptions observe on
            // schedulerService.Dispatcher.
            this.RegisterServices();
            this.RegisterViews();
            this.InitializeDeviceRegistry();

            // Only tool windows are serialized, and windows restored from a layout are created
            // lazily. Any document windows that are already open stay open when a layout string is
            // loaded.
            this.layoutSerializer = new DockSiteLayoutSerializer
            {
                CanKeepExistingDocumentWindowsOpen = true,
                CanSerializeUnusedLazyLoadData = true,
                SerializationBehavior = DockSiteSerializationBehavior.ToolWindowsOnly,
                DocumentWindowDeserializationBehavior = DockingWindowDeserializationBehavior.LazyLoad,
                ToolWindowDeserializationBehavior = DockingWindowDeserializationBehavior.LazyLoad,
            };

            this.InitializeComponent();

            // Requires messenger service in constructor , which isn't show in design mode
            this.ViewModel = new MainViewModel();

            // Points XAML bindings at the same view model instance that the ReactiveUI bindings
            // use.
            this.DataContext = this.ViewModel;

            // ViewActivated runs on every activation. The async lambda is not awaited by
            // WhenActivated, so activation goes on while the connection and layout work is still
            // running.
            this.WhenActivated(async d => await this.ViewActivated(d));

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Builds all view-to-view-model links. It is called from ViewActivated after
        /// ConnectToCGate, and it reads the schedulerService and settingsService fields, so
        /// RegisterServices and the constructor must have filled them first.
        /// </summary>
        void CreateBindings()
        {
            Log.Trace("Entered CreateBindings");

            // CompositeDisposable.Clear disposes the stored subscriptions, so a second activation
            // does not leave duplicate handlers from the first.
            if (this.disposables.Count != 0)
            {
                this.disposables.Clear();
            }

            // Shows the build type text only while HaveBuildType is true, and collapses it
            // otherwise.
            this.WhenAnyValue(x => x.ViewModel.HaveBuildType)
               .Subscribe(havebuild => this.BuildTypeTextBlock.Visibility = havebuild ? Visibility.Visible : Visibility.Collapsed);

            this.disposables.Add(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.FileVersion, view => view.VersionTextBlock.Text));
            this.disposables.Add(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.BuildType, view => view.BuildTypeTextBlock.Text));

            // Menu bindings to handle what shows and what doesn't
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.OpenMainMenu, view => view.MainMenuButton));
            // One DisplayMenuItem command serves several menu items. Each binding passes its own
            // view model property as the command parameter, which is how the command knows which
            // item was clicked.
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.DisplayMenuItem, view => view.ProjectsMenuItem, viewmodel => viewmodel.ProjectsMenuItemValue));
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.CloseProject, view => view.CloseProjectMenuItem));
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.DisplayMenuItem, view => view.FirmwareUpdateMenuItem, viewmodel => viewmodel.FirmwareUpdateMenuItemValue));
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.DisplayMenuItem, view => view.SettingsMenuItem, viewmodel => viewmodel.SettingsMenuItemValue));
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.Help, view => view.HelpMenuItem));
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.DisplayMenuItem, view => view.AboutMenuItem, viewmodel => viewmodel.AboutMenuItemValue));
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.Exit, view => view.ExitMenuItem));
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.Exit, view => view.CloseButton));
            this.disposables.Add(this.BindCommand(this.ViewModel, viewmodel => viewmodel.CloseProject, view => view.CloseProjectButton));
            // The secondary menu view model is shown by MainMenuViewModelHost. The same property
            // also drives UpdateSelectedMenu below, which sets the check marks.
            this.disposables.Add(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.SecondaryMenu, view => view.MainMenuViewModelHost.ViewModel));

            // Each later change slides the menu in when it becomes true and out when it becomes
            // false, always animated.
            this.WhenAnyValue(x => x.ViewModel.IsMainMenuOpen)
                .Skip(1) // Ignore init
                .Subscribe(isopen => this.ShowMainMenuAsync(isopen, true))
                .DisposeWith(this.disposables);

            // The subscription receives both true and false. ExitApplication returns at once for
            // false, which includes the initial emission and its own reset of IsExiting.
            this.WhenAnyValue(x => x.ViewModel.IsExiting)
                .Subscribe(async isexiting => await this.ExitApplication(isexiting))
                .DisposeWith(this.disposables);

            // Only a true value shuts the application down; false values are filtered out.
            this.WhenAnyValue(x => x.ViewModel.CloseSoftware)
                .Where(x => x)
                .Subscribe(_ => this.CloseSoftware())
                .DisposeWith(this.disposables);

            this.WhenAnyValue(x => x.ViewModel.SecondaryMenu)
                .Subscribe((BaseViewModel? menu) => this.UpdateSelectedMenu(menu))
                .DisposeWith(this.disposables);

            // Same pattern for all five view menu items. A check-state change runs the matching
            // toggle command only when it disagrees with the view model flag, so matching states,
            // including the initial emission, do nothing. Execute returns a cold observable, so
            // the inner Subscribe is what actually runs the command.
            this.WhenAnyValue(x => x.ProjectWorkspaceMenuItem.IsChecked)
                .Where(isopen => this.ViewModel.ShowProjectWorkspace != isopen)
                .Subscribe(isopen => this.ViewModel.ToggleProjectWorkspaceCommand.Execute().Subscribe())
                .DisposeWith(this.disposables);

            this.WhenAnyValue(x => x.ExplorerWindowMenuItem.IsChecked)
                .Where(isopen => this.ViewModel.ShowProjectExplorer != isopen)
                .Subscribe(isopen => this.ViewModel.ToggleExplorerWindowCommand.Execute().Subscribe())
                .DisposeWith(this.disposables);

            this.WhenAnyValue(x => x.LibraryWindowMenuItem.IsChecked)
                .Where(isopen => this.ViewModel.ShowProjectLibrary != isopen)
                .Subscribe(isopen => this.ViewModel.ToggleLibraryWindowCommand.Execute().Subscribe())
                .DisposeWith(this.disposables);

            this.WhenAnyValue(x => x.PropertiesWindowMenuItem.IsChecked)
                .Where(isopen => this.ViewModel.ShowProjectProperties != isopen)
                .Subscribe(isopen => this.ViewModel.TogglePropertiesWindowCommand.Execute().Subscribe())
                .DisposeWith(this.disposables);

            this.WhenAnyValue(x => x.DeploymentQueueWindowMenuItem.IsChecked)
                .Where(isopen => this.ViewModel.ShowDeploymentQueue != isopen)
                .Subscribe(isopen => this.ViewModel.ToggleDeploymentQueueWindowCommand.Execute().Subscribe())
                .DisposeWith(this.disposables);

            // Handle tool window info size changes
            var leftToolWindowSizeChanges = Observable.FromEvent<SizeChangedEventHandler, SizeChangedEventArgs>(
                handler => (_, args) => handler(args),
                ev => this.ProjectExplorerToolWindow.SizeChanged += ev,
                ev => this.ProjectExplorerToolWindow.SizeChanged -= ev);

            // Each FromEvent wraps one docking window's SizeChanged event. It attaches the handler
            // on subscribe and detaches it on dispose, passing on only the event args.
            var bottomLeftSizeChanges = Observable.FromEvent<SizeChangedEventHandler, SizeChangedEventArgs>(
                handler => (_, args) => handler(args),
                ev => this.ProjectLibraryToolWindow.SizeChanged += ev,
                ev => this.ProjectLibraryToolWindow.SizeChanged -= ev);

            var workspaceSizeChanges = Observable.FromEvent<SizeChangedEventHandler, SizeChangedEventArgs>(
                handler => (_, args) => handler(args),
                ev => this.ProjectWorkspace.SizeChanged += ev,
                ev => this.ProjectWorkspace.SizeChanged -= ev);

            var propertiestWindowSizeChanges = Observable.FromEvent<SizeChangedEventHandler, SizeChangedEventArgs>(
                handler => (_, args) => handler(args),
                ev => this.DevicePropertiesToolWindow.SizeChanged += ev,
                ev => this.DevicePropertiesToolWindow.SizeChanged -= ev);

            var queueWindowSizeChanges = Observable.FromEvent<SizeChangedEventHandler, SizeChangedEventArgs>(
                handler => (_, args) => handler(args),
                ev => this.DeploymentQueueToolWindow.SizeChanged += ev,
                ev => this.DeploymentQueueToolWindow.SizeChanged -= ev);

            // All five size streams are merged so that a single throttle covers them.
            var allWindowSizeChanges = Observable.Merge(leftToolWindowSizeChanges, bottomLeftSizeChanges,
                                            workspaceSizeChanges, propertiestWindowSizeChanges, queueWindowSizeChanges);

            // Throttle waits for 2000 ms with no size change before saving. For example, dragging
            // a splitter for three seconds leads to one save, two seconds after the last move. The
            // save then runs on the dispatcher, because it reads the dock site.
            allWindowSizeChanges
                .Throttle(TimeSpan.FromMilliseconds(2000))
                .ObserveOn(this.schedulerService.Dispatcher)
                .Subscribe(async x => await this.SaveCurrentLayout())
                .DisposeWith(this.disposables);

            // Changing the option in either direction triggers a save. When it has just been
            // turned off, SaveCurrentLayout returns without writing.
            this.WhenAnyValue(x => x.settingsService.Settings.General.Layout.RememberWindowLayout)
                .Skip(1) // Skip the default value
                .ObserveOn(this.schedulerService.Dispatcher)
                .Subscribe(async x => await this.SaveCurrentLayout())
                .DisposeWith(this.disposables);

            // Only a true trigger reloads the layout. ResetLayout is passed false because this is
            // not application start.
            this.WhenAnyValue(x => x.settingsService.IsLayoutChangeTriggered)
                .Where(istriggered => istriggered)
                .Subscribe(async x => await this.ResetLayout(false))
                .DisposeWith(this.disposables);

            // The request flag is reduced to distinct values, then combined with the dock site
            // being visible. Only a true combined value gets through, and only after half a second
            // with no further change, before SetPercentageOfScreen resizes the slots on the
            // dispatcher. SetPercentageOfScreen resets the flag to false, so a later true request
            // counts as a new change.
            var displaySizeDistinct = this.WhenAnyValue(x => x.settingsService.SetPercentageOfScreenRequested)
                .DistinctUntilChanged();

            // Docksite have not Actual size in secondary display , bad bad
            // Wait until docksite is visible so the Workspace ActualSize != null
            this.WhenAnyValue(x => x.MainWindowDockSite.Visibility,
                            (Visibility vis) => vis == Visibility.Visible)
                .And(displaySizeDistinct)
                .DistinctUntilChanged()
                .ObserveOn(this.schedulerService.Dispatcher)
                .Where(x => x)
                .Throttle(TimeSpan.FromSeconds(.5), this.schedulerService.Dispatcher)
                .ObserveOn(this.schedulerService.Dispatcher)
                .Subscribe(x => this.SetPercentageOfScreen())
                .DisposeWith(this.disposables);

            // The tool window open states follow the view model one way. Menu check changes reach
            // the view model only through the toggle commands above.
            this.disposables.Add(this.OneWayBind(this.ViewModel, vm => vm.ShowProjectWorkspace, view => view.ProjectWorkspace.IsOpen));
            this.disposables.Add(this.OneWayBind(this.ViewModel, vm => vm.ShowProjectExplorer, view => view.ProjectExplorerToolWindow.IsOpen));
            this.disposables.Add(this.OneWayBind(this.ViewModel, vm => vm.ShowProjectLibrary, view => view.ProjectLibraryToolWindow.IsOpen));
            this.disposables.Add(this.OneWayBind(this.ViewModel, vm => vm.ShowProjectProperties, view => view.DevicePropertiesToolWindow.IsOpen));
            this.disposables.Add(this.OneWayBind(this.ViewModel, vm => vm.ShowDeploymentQueue, view => view.DeploymentQueueToolWindow.IsOpen));
            this.disposables.Add(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.ProjectWorkSpaceViewModel, v => v.ProjectWorkspaceViewModelHost.ViewModel));

            // The opaque overlay covers the window while the view model is busy. ShowMainMenuAsync
            // also sets this same rectangle's visibility.
            this.disposables.Add(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.IsBusy, view => view.OpaqueRectangle.Visibility, isbusy => isbusy ? Visibility.Visible : Visibility.Collapsed));
            this.disposables.Add(this.OneWayBind(this.ViewModel, vm => vm.LibraryViewModel, v => v.ProjectLibraryToolWindowViewModelHost.ViewModel));

            this.projectsservice ??= Locator.Current.GetService<IProjectService>();   // Resolve it here as might have changed

            // Each change of current project, including the first value, which may be null, is
            // handled on the dispatcher by SwitchProject.
            this.WhenAnyValue(x => x.projectsservice.CurrentProject)
                .ObserveOn(this.schedulerService.Dispatcher)
                .Subscribe(async project => await this.SwitchProject(project))
                .DisposeWith(this.disposables);

            Log.Trace("Exited CreateBindings");
        }

        /// <summary>
        /// Runs the exit confirmation flow. If the main menu is open, unsaved settings are checked
        /// first. A Yes answer closes the project, disconnects, shuts down and quits; any other
        /// outcome clears IsExiting.
        /// </summary>
        async Task ExitApplication(bool isexiting)
        {
            Log.Trace("Entered ExitApplication");

            try
            {
                if (!isexiting)
                {
                    Log.Debug("Parameter isexiting is false");
                    return;
                }

                // If the user chooses to stay and edit settings, exit stops here and IsExiting
                // keeps its current value.
                if (this.ViewModel.IsMainMenuOpen)
                {
                    if (!await this.ViewModel.CheckCanExitSettings().ConfigureAwait(true))
                    {
                        Log.Debug("Exit cancelled by user to edit settings");
                        return;
                    }

                    this.ViewModel.IsMainMenuOpen = false;
                }

                // Resolved now if RegisterServices has not already cached it.
                this.dialogservice ??= Locator.Current.GetService<IDialogService>();

                var result = await this.dialogservice!.ShowConfirmationDialogAsync(Common.Exit, Common.Exit_Confirmation, DialogButton.YesNo).ConfigureAwait(true);
                // Only a non-null result whose Reason is Yes goes on. A null result, or any other
                // reason, is treated like No.
                if (result is not null and { Reason: DialogReason.Yes })
                {
                    // Order: the current project is closed first, then the event interface is
                    // disconnected, then the shutdown is awaited, and only then does the
                    // application shut down.
                    await this.projectsservice.CloseCurrentProjectOnApplicationCloseAsync();

                    this.ViewModel?.DisconnectEventInterfaceFromCGate();
                    await this.ViewModel?.ShutdownCGate()!;
                    this.CloseSoftware();
                }
                else
                {
                    // Setting IsExiting back to false means a later exit request is again a change
                    // from false to true for the subscription in CreateBindings.
                    this.ViewModel.IsExiting = false;
                }
            }
            finally
            {
                Log.Trace("Exited ExitApplication");
            }
        }

        /// <summary>
        /// Shuts down the whole WPF application, not just this window.
        /// </summary>
        void CloseSoftware()
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Writes a session header with the executing assembly's path and the application version.
        /// It then writes one line per DLL in the entry assembly's folder, top level only, giving
        /// each file's name and version.
        /// </summary>
        void LogSessionStart()
        {
            Log.Info("-------- NEW LOG SESSION STARTED --------");
            Log.Info($"Application = {Assembly.GetExecutingAssembly().Location}");
            Log.Info($"Version = {CommonData.GetApplicationVersion(true)}");

            var folder = Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location) + Path.DirectorySeparatorChar;
            var assemblies = Directory.EnumerateFiles(folder, "*.dll");
            foreach (var filename in assemblies)
            {
                Log.Info($"{Path.GetFileNameWithoutExtension(filename)} = {CommonData.GetAssemblyVersion(filename, true)}");
            }
        }

        /// <summary>
        /// Opening the menu only sets the flag. The IsMainMenuOpen subscription in CreateBindings
        /// runs the slide-in animation.
        /// </summary>
        void MainMenuButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Trace("Entered MainMenuButton_Click");

            this.ViewModel.IsMainMenuOpen = true;

            Log.Trace("Exited MainMenuButton_Click");
        }

        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Prevent closing if background operation is running
            if (this.ViewModel.IsAnyBlockingOperationActive())
            {
                // Cancelling keeps the window open while the view model reports a blocking
                // operation. No message is shown here.
                e.Cancel = true;
            }
        }

        async void MainWindow_Closed(object sender, EventArgs e)
        {
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Preview events tunnel down from the window, so this handler sees every mouse press
        /// before the clicked control does. That makes it a click-outside detector for the main
        /// menu.
        /// </summary>
        async void MainWindow_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // True when the press came from the menu button, the menu title, any menu item, the
            // menu border, or one of the hosted menu controls. It is also true whenever the source
            // is a FirmwareUpdaterControl, because that check is joined by OR outside the rest of
            // the expression.
            var ismenubutton = !(e.Source != this.MainMenuButton &&
                               e.Source != this.CloseMenuTitleTextBlock &&
                               e.Source != this.ProjectsMenuItem &&
                               e.Source != this.CloseProjectMenuItem &&
                               e.Source != this.FirmwareUpdateMenuItem &&
                               e.Source != this.SettingsMenuItem &&
                               e.Source != this.HelpMenuItem &&
                               e.Source != this.AboutMenuItem &&
                               e.Source != this.ExitMenuItem &&
                               e.Source != this.MainMenuBorder &&
                               e.Source is not AboutControl and not SettingsControl and not HelpControl and not ProjectsControl) || e.Source is FirmwareUpdaterControl;

            // Disable main menu if focus is no longer in main menu or when menubutton is checked
            if (!ismenubutton)
            {
                // A press outside the menu closes an open menu only after the settings check
                // allows it. If the menu is already closed, the press goes through untouched.
                if (this.ViewModel.IsMainMenuOpen)
                {
                    if (!await this.ViewModel.CheckCanExitSettings())
                    {
                        Log.Debug("Click cancelled by user to edit settings");
                        return;
                    }

                    this.ViewModel.IsMainMenuOpen = false;
                    // Marking the event handled stops the closing click from also reaching the
                    // control underneath.
                    e.Handled = true;
                }
            }
        }

        void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateMenuWidth();
        }

        /// <summary>
        /// Sizes the main menu to 80% of the window width. When the menu is closed, it also moves
        /// the menu fully off the left edge. For example, ActualWidth 1000 gives a width of 800,
        /// and with a 5 px left border margin the hidden margin is (-805, 0, 0, 0).
        /// </summary>
        void UpdateMenuWidth()
        {
            var newWidth = (int)(this.ActualWidth * 0.8);
            if (!this.ViewModel.IsMainMenuOpen)
            {
                // Stop the animation first to avoid FillBehavior='HoldEnd' conflicts
                this.MainMenuBorder.BeginAnimation(FrameworkElement.MarginProperty, null);

                // This uses the new width rather than ActualWidth, so the hidden position matches
                // the width set below even before layout has run.
                this.MainMenuBorder.Margin = new(-newWidth - this.MainWindowBorder.Margin.Left, 0, 0, 0);
            }

            // The width is set in both states. An open menu simply grows or shrinks in place.
            this.MainMenuBorder.Width = newWidth;
        }

        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // The tooltip and font icon show the action the button will take next: Restore when
            // maximized, Maximise otherwise.
            this.MaximiseButton.ToolTip = this.WindowState == WindowState.Maximized ? Common.Restore : Common.Maximise;
            ControlExtensions.SetFontIcon(this.MaximiseButton, this.WindowState == WindowState.Maximized ? "window_cascade" : "window_column_single");

            // A state change alters ActualWidth, so the menu width and hidden offset must be
            // recalculated.
            this.UpdateMenuWidth();
        }

        void MaximiseButton_Click(object sender, RoutedEventArgs e)
        {
            // Switches between maximized and normal. Any other state, such as minimized, becomes
            // maximized.
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        void MinimiseButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Register Application wide services
        /// </summary>
        void RegisterServices(bool deregisterfirst = false)
        {
            // With deregisterfirst set, the current registration of each of the 14 services is
            // removed before they are registered again. ISettingsService is not in this list, so
            // it keeps its existing registration.
            Log.Trace("Entered RegisterServices");
            if (deregisterfirst)
            {
                Log.Info("Deregistering services...");
                Locator.CurrentMutable.UnregisterCurrent(typeof(ISchedulerService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(ICGateService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IDialogService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IProjectService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(ICatalogService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IAddressService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IDeviceService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IPropertyEditorService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(INetworkService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IFirmwareService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IDeploymentQueueService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(ILiveNetworkService));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IBlockingTasks));
                Locator.CurrentMutable.UnregisterCurrent(typeof(IControllerSyncDialogService));
                Log.Info("Finished service deregistration");
            }

            Log.Info("Registering services...");
            // Each RegisterLazySingleton creates its instance on the first resolve and returns
            // that same instance afterwards.
            Locator.CurrentMutable.RegisterLazySingleton(() => new SchedulerService(), typeof(ISchedulerService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new CGateService(), typeof(ICGateService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DialogService(), typeof(IDialogService));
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
            Log.Info("Finished service registration");

            // Resolve some services for quick access
            this.dialogservice = Locator.Current.GetService<IDialogService>();
            // Resolving here creates the dialog, scheduler and live network services straight away
            // and caches them in the fields used by CreateBindings, ExitApplication and
            // SwitchProject.
            this.schedulerService = Locator.Current.GetService<ISchedulerService>();
            this.livenetworkservice = Locator.Current.GetService<ILiveNetworkService>();

            Log.Trace("Exited RegisterServices");
        }

        /// <summary>
        /// Register view controls in the ViewLocator for use in dialogs etc
        /// </summary>
        void RegisterViews()
        {
            Log.Trace("Entered RegisterViews");

            Log.Info("Registering views...");
            // These can create multiple instances if needed
            Locator.CurrentMutable.Register(() => new ProjectsControl(), typeof(IViewFor<ProjectsViewModel>));

            // Singletons
            Locator.CurrentMutable.RegisterLazySingleton(() => new FirmwareUpdaterControl(), typeof(IViewFor<FirmwareUpdaterViewModel>));
            // ProjectsControl, registered just above with Register, gives a new control on every
            // resolve. This one and all the following view registrations share one control
            // instance per view model type.
            Locator.CurrentMutable.RegisterLazySingleton(() => new SettingsControl(), typeof(IViewFor<SettingsViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new HelpControl(), typeof(IViewFor<HelpViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new AboutControl(), typeof(IViewFor<AboutViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new PropertyEditorControl(), typeof(IViewFor<PropertyEditorViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new ExplorerControl(), typeof(IViewFor<ExplorerViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new ApplicationsControl(), typeof(IViewFor<ApplicationsViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new LibraryControl(), typeof(IViewFor<LibraryViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DaliLibraryControl(), typeof(IViewFor<DaliLibraryViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new EmergencyAndExitLightingApplicationControl(), typeof(IViewFor<EmergencyAndExitLightingApplicationViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new ErrorReportingApplicationControl(), typeof(IViewFor<ErrorReportingApplicationViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new MeasurementApplicationControl(), typeof(IViewFor<MeasurementApplicationViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new LightingTypeApplicationControl(), typeof(IViewFor<LightingTypeApplicationViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new CBusDevicesControl(), typeof(IViewFor<CBusDevicesViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DaliDevicesControl(), typeof(IViewFor<DaliLineViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new ApplicationLogControl(), typeof(IViewFor<ApplicationLogViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new ProjectNodeControl(), typeof(IViewFor<ProjectNodeViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new NetworkNodeControl(), typeof(IViewFor<NetworkNodeViewModel>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DaliDevicesNodeControl(), typeof(IViewFor<DaliDevicesViewModel>));
            Log.Info("Finished view registration");

            Log.Trace("Exited RegisterViews");
        }

        void InitializeDeviceRegistry()
        {
            // Clearing first means that calling this again starts from an empty registry, with no
            // earlier agents left behind.
            DeviceRegistry.ClearGroupRegistry();

            // Register the default group agent
            DeviceRegistry.RegisterGroupAgents(transtype: "DefaultGroupAgent", agent: new OldDinRailOutputGroupAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "DIMDD8", agent: new CBusDIMDD8CGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "DIMDD4", agent: new CBusDIMDD4CGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "SYS_DAL2", agent: new DaliDinRailOutputGroupAgent());

            // Every entry in KeyInputUnitDevices is registered with its own new key input unit
            // agent.
            foreach (var device in DeviceConstants.KeyInputUnitDevices)
            {
                DeviceRegistry.RegisterGroupAgents(transtype: device, agent: new CBusNccKeyInputUnitCGateAgent());
            }

            // Several type strings are mapped to the same agent class, but each call creates a
            // separate instance. The same applies to the PCI and SHAC groups below.
            DeviceRegistry.RegisterGroupAgents(transtype: "BRIDGE2N", agent: new CBusBridgeCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "BRIDGE2F", agent: new CBusBridgeCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "BRIDGE1N", agent: new CBusBridgeCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "BRIDGE1F", agent: new CBusBridgeCGateAgent());

            DeviceRegistry.RegisterGroupAgents(transtype: "PCINTU", agent: new CBusPciCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PCINT4", agent: new CBusPciCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PC_CNIC", agent: new CBusPciCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PC_CNICD", agent: new CBusPciCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PC_CNICW", agent: new CBusPciCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PC_CNIE", agent: new CBusPciCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PC_CNIEW", agent: new CBusPciCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PCLOCAL4", agent: new CBusPciCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PCLOCALU", agent: new CBusPciCGateAgent());

            DeviceRegistry.RegisterGroupAgents(transtype: "PC_NAC", agent: new CBusPcShacCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PC_NAC2", agent: new CBusPcShacCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "SYS_NAC", agent: new CBusPcShacCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "SYS_NAC2", agent: new CBusPcShacCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PC_SHAC", agent: new CBusPcShacCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "SYS_SHAC", agent: new CBusPcShacCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "PC_AC2", agent: new CBusPcShacCGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "SYS_AC2", agent: new CBusPcShacCGateAgent());

            DeviceRegistry.RegisterGroupAgents(transtype: "RELDN16A", agent: new RELDN16AGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "RELDN8A", agent: new RELDN8AGateAgent());
            DeviceRegistry.RegisterGroupAgents(transtype: "RELDN4A", agent: new RELDN4AGateAgent());
        }

        /// <summary>
        /// Show the Main Menu
        /// </summary>
        /// <param name="show">True to show, false to hide</param>
        /// <param name="animate">True to animate</param>
        void ShowMainMenuAsync(bool show, bool animate)
        {
            // Slides the main menu in or out and switches which part of the window accepts input.
            // Despite the name it runs synchronously. With animate false, it sets the margin
            // directly.
            Log.Trace("Entered ShowMainMenuAsync");

            if (animate)
            {
                var resourceName = show
                    ? "ShowMainMenuPanel"
                    : "HideMainMenuPanel";
                // The storyboard is chosen by resource name. If it is missing, or its first child
                // is not a ThicknessAnimation, the method logs and returns, leaving the overlay
                // and enabled states as they were.
                var storyboard = this.Resources[resourceName] as Storyboard;
                if (storyboard == null)
                {
                    Log.Error("Variable storyboard is null");
                    return;
                }

                var animation = storyboard.Children[0] as ThicknessAnimation;
                if (animation == null)
                {
                    Log.Error("Variable animation is null");
                    return;
                }

                // Showing animates from fully off-screen to zero margin, and hiding does the
                // reverse. For example, ActualWidth 800 and a left border margin of 5 give From
                // (-805, 0, 0, 0) and To (0, 0, 0, 0) when showing.
                animation.From = show
                    ? new(
                        this.MainMenuBorder.ActualWidth * -1 - this.MainWindowBorder.Margin.Left,
                        0,
                        0,
                        0)
                    : new(
                        0,
                        0,
                        0,
                        0);
                animation.To = show
                    ? new(
                        0,
                        0,
                        0,
                        0)
                    : new(
                        this.MainMenuBorder.ActualWidth * -1 - this.MainWindowBorder.Margin.Left,
                        0,
                        0,
                        0);

                // The From and To values are written into the shared storyboard resource just
                // before Begin, so each run uses the current width.
                storyboard.Begin(this.MainMenuBorder);
            }
            else
            {
                // Stop the animation first to avoid FillBehavior='HoldEnd' conflicts
                this.MainMenuBorder.BeginAnimation(FrameworkElement.MarginProperty, null);

                // Sets the margin directly with the same offsets as the animated path, once the
                // held animation value has been removed.
                this.MainMenuBorder.Margin = show
                    ? new(
                        0,
                        0,
                        0,
                        0)
                    : new(
                        this.MainMenuBorder.ActualWidth * -1 - this.MainWindowBorder.Margin.Left,
                        0,
                        0,
                        0);
            }

            // When hiding, the overlay is set to Hidden rather than Collapsed, so it keeps its
            // layout space.
            this.OpaqueRectangle.Visibility = show ? Visibility.Visible : Visibility.Hidden;

            this.MainMenuBorder.IsEnabled = show;
            // While the menu is open, only the menu is enabled. The dock site area and the header
            // panel are disabled, and both are enabled again when the menu closes.
            this.DockSitePixelSnapper.IsEnabled = this.HeaderDockPanel.IsEnabled = !show;

            Log.Trace("Exited ShowMainMenuAsync");
        }

        async Task SwitchProject(Project? project)
        {
            Log.Trace("Entered SwitchProject");

            try
            {
                // Returns early only when the displayed name and the new project's name are both
                // non-empty and equal. Switching to null, or from an empty name, always updates
                // the UI.
                if (!string.IsNullOrEmpty(this.ProjectNameTextBlock.Text) && !string.IsNullOrEmpty(project?.Name) && this.ProjectNameTextBlock.Text == project.Name)
                {
                    Log.Debug("Calling the same project do not need any changes to the UI");
                    return;
                }

                // An open menu with settings that the user chooses to keep editing cancels the
                // switch, and the UI stays on the previous project.
                if (this.ViewModel.IsMainMenuOpen)
                {
                    if (!await this.ViewModel.CheckCanExitSettings().ConfigureAwait(true))
                    {
                        Log.Debug("switch cancelled by user to edit settings");
                        return;
                    }

                    this.ViewModel.IsMainMenuOpen = false;
                }

                // With no project, the welcome view is shown with ProjectsViewModel.GetInstance,
                // and the dock site, project name, toolbar and close item are hidden.
                if (project is null)
                {
                    this.WelcomeViewHost.Visibility = Visibility.Visible;
                    this.WelcomeViewHost.ViewModel = ProjectsViewModel.GetInstance();
                    this.MainWindowDockSite.Visibility = Visibility.Collapsed;
                    this.ProjectNameTextBlock.Text = string.Empty;
                    this.ProjectOptionToolbar.Visibility = Visibility.Collapsed;
                    this.CloseProjectMenuItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.WelcomeViewHost.Visibility = Visibility.Collapsed;
                    this.WelcomeViewHost.ViewModel = null;
                    this.MainWindowDockSite.Visibility = Visibility.Visible;
                    this.ProjectNameTextBlock.Text = project.Name;
                    this.ProjectOptionToolbar.Visibility = Visibility.Visible;
                    this.CloseProjectMenuItem.Visibility = Visibility.Visible;
                    // Each opened project gets a new explorer view model and a new property editor
                    // view model. These replace the earlier ones both on the view model and on the
                    // hosted controls.
                    this.ViewModel.ExplorerViewModel = new ExplorerViewModel(
                        project,
                        this.dialogservice,
                        this.projectsservice,
                        null,
                        null,
                        this.livenetworkservice,
                        null,
                        null,
                        null);

                    this.ProjectExplorerControl.ViewModel = this.ViewModel.ExplorerViewModel;

                    this.ViewModel.PropertyEditorViewModel = new PropertyEditorViewModel();
                    this.PropertiesControl.ViewModel = this.ViewModel.PropertyEditorViewModel;
                }

                // Runs for both branches, so the pixel snapper becomes visible even when no
                // project is open.
                this.DockSitePixelSnapper.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                // Any failure during the switch is logged and not rethrown, so the subscription in
                // CreateBindings stays alive.
                Log.Error(e);
            }

            Log.Trace("Exited SwitchProject");
        }

        void UpdateSelectedMenu(BaseViewModel? selected)
        {
            Log.Trace("Entered UpdateSelectedMenu");

            // At most one item is checked, chosen by the runtime type of the secondary menu. For
            // null, or any other type, all items are unchecked.
            this.ProjectsMenuItem.IsChecked = selected is ProjectsViewModel;
            this.FirmwareUpdateMenuItem.IsChecked = selected is FirmwareUpdaterViewModel;
            this.SettingsMenuItem.IsChecked = selected is SettingsViewModel;
            this.HelpMenuItem.IsChecked = selected is HelpViewModel;
            this.AboutMenuItem.IsChecked = selected is AboutViewModel;

            Log.Trace("Exited UpdateSelectedMenu");
        }

        async Task SaveCurrentLayout()
        {
            Log.Trace("Entered SaveCurrentLayout");

            // When remembering layout is turned off, nothing is serialized or saved.
            if (!this.settingsService.Settings.General.Layout.RememberWindowLayout)
            {
                return;
            }

            try
            {
                // Serializes the dock site with the settings given in the constructor, then passes
                // the string to the settings service. Failures are logged only.
                var layout = this.layoutSerializer.SaveToString(this.MainWindowDockSite);
                await this.settingsService.SaveCurrentLayout(layout);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Save layout operation failed.");
            }

            Log.Trace("Exited SaveCurrentLayout");
        }

        async Task ResetLayout(bool isAppStart)
        {
            Log.Trace("Entered ResetLayout");

            try
            {
                // The settings service supplies the layout string, and the start-up flag is passed
                // through unchanged. Any failure to get or apply it is logged and leaves the
                // current layout in place.
                var layout = await this.settingsService.ResetLayout(isAppStart);
                this.layoutSerializer.LoadFromString(layout, this.MainWindowDockSite);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reset layout operation failed.");
            }

            Log.Trace("Exited ResetLayout");
        }

        void SetPercentageOfScreen()
        {
            // Picks the first SplitContainer under the dock site that has exactly three children.
            // If there is none, nothing is resized, but the request flag is still reset.
            var container = VisualTreeHelperExtended.GetAllDescendants<SplitContainer>(this.MainWindowDockSite).Where(x => x?.Children.Count == 3).FirstOrDefault();
            // The three slots get relative sizes of 18, 55 and 27, which sum to 100, so the middle
            // slot receives 55% of the space.
            container?.ResizeSlots(18, 55, 27);

            // Set the value to false to not trigger with the next resize
            this.settingsService.SetPercentageOfScreenRequested = false;
        }

        async Task ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace("Entered ViewActivated");

            // A null activation callback stops activation here, before any connection or binding
            // work.
            if (disposable is null)
            {
                Log.Warn("Parameter disposable is null");
                return;
            }

            // The connection is awaited before CreateBindings, so the bindings are made only after
            // ConnectToCGate has completed.
            await this.ViewModel.ConnectToCGate();

            // Make bindings
            this.CreateBindings();

            // Appstart layout
            this.MainWindowSplitContainer.ResizeSlots(50, 5, 45);

            // Sizes the menu to the window now that the view is activated, and places it
            // off-screen if it is closed.
            this.UpdateMenuWidth();

            // Restores the layout with the start-up flag set. This runs after the fixed 50/5/45
            // split above, so the loaded layout is applied last.
            await this.ResetLayout(true);

            Log.Trace("Exited ViewActivated");
        }
    }
}
