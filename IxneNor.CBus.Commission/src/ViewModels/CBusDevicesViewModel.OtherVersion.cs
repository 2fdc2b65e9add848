using ActiproSoftware.Windows;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Catalogs;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Extensions;
using IxneNor.CBus.PropertyEditor.Model.Connections;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Utils;
using IxneNor.CBus.Services;
using IxneNor.Common.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        #region Project Device Properties

        public CBusDevicesMenuViewModel MenuViewModel => ServiceLocator.Resolve<CBusDevicesMenuViewModel>();
        public SourceList<CBusDeviceRowModel> ProjectsList => projectslist;

        protected SourceList<CBusDeviceRowModel> projectslist = new();
        public SourceList<CBusNetworkDeviceRowModel> NetworkList => networklist;

        protected SourceList<CBusNetworkDeviceRowModel> networklist = new();

        public CBusDeviceRowModel SelectedProjectDevice
        {
            get => selectedprojectdevice;
            set => this.RaiseAndSetIfChanged(ref selectedprojectdevice, value);
        }

        public CBusNetworkDeviceRowModel SelectedNetworkDevice
        {
            get => selectednetworkdevice;
            set => this.RaiseAndSetIfChanged(ref selectednetworkdevice, value);
        }

        public CBusNetworkDeviceRowModel SelectedNoMatchDevice
        {
            get => selectednomatchdevice;
            set => this.RaiseAndSetIfChanged(ref selectednomatchdevice, value);
        }

        private CBusDeviceRowModel selectedprojectdevice;

        private CBusNetworkDeviceRowModel selectednetworkdevice;

        private CBusNetworkDeviceRowModel selectednomatchdevice;

        public NetworkStatusEnum Status
        {
            get => status;
            set => this.RaiseAndSetIfChanged(ref status, value);
        }

        public bool ReaddressingInProgress
        {
            get => readdressinginprogress;
            set => this.RaiseAndSetIfChanged(ref readdressinginprogress, value);
        }

        private NetworkStatusEnum status;

        private bool readdressinginprogress;

        private bool confirmchanneldimmingmodeinprogress;

        #endregion Project Device Properties

        #region Commands

        public ReactiveCommand<Unit, Unit> LoadDevices { get; internal set; }

        public ReactiveCommand<Unit, Unit> CopyAndGoToDevice { get; internal set; }

        public ReactiveCommand<Unit, Unit> SyncToDevice { get; internal set; }

        public ReactiveCommand<Unit, Unit> ReloadProjectFileToDeviceCommand { get; internal set; }

        public ReactiveCommand<Unit, Unit> Readdress { get; internal set; }

        public ReactiveCommand<Unit, Unit> GoToCatalogs { get; internal set; }

        public ReactiveCommand<Unit, Unit> OpenPropertyEditorProjectDevice { get; internal set; }

        public ReactiveCommand<Unit, Unit> OpenPropertyEditorNetworkDevice { get; internal set; }

        public ReactiveCommand<Unit, Unit> ViewMatchedUnits { get; internal set; }

        public ReactiveCommand<Unit, Unit> Refresh { get; internal set; }

        public ReactiveCommand<Unit, Unit> ConfirmChannelDimmingMode { get; internal set; }

        public ReactiveCommand<Unit, Unit> ExtractDevicesAndMatchDistit { get; internal set; }

        public ReactiveCommand<Unit, Unit> ImportFromRecentProject { get; internal set; }

        /// <summary>
        /// Raises change notification so the ConfirmChannelDimmingMode command can re-evaluate and
        /// stay disabled while its dialog is open.
        /// </summary>
        public bool ConfirmChannelDimmingModeInProgress
        {
            get => confirmchanneldimmingmodeinprogress;
            set => this.RaiseAndSetIfChanged(ref confirmchanneldimmingmodeinprogress, value);
        }

        #endregion Commands

        public CBusDevicesViewModel() : base()
        {
            // Warning messages are only logged, at Debug level.
            WarningStatus.Subscribe(bar => Log.Debug("This is informational: " + bar));

            // LiveNetwork stays null until a network exists; nulls are filtered so progress is
            // read only from a real network.
            this.WhenAnyValue(x => x.networkservice.LiveNetwork).Where(x => x != null)
                .SelectMany(n => n.WhenAnyValue(x => x.ScanProgress)).BindTo(this, x => x.ScanProgress);

            this.WhenAnyValue(x => x.networkservice.LiveNetwork).Where(x => x != null)
                .SelectMany(n => n.WhenAnyValue(x => x.UnravelProgress)).BindTo(this, x => x.UnravelProgress);

            #region Set Device Model Collection Binding

            // Rows are pushed into devicescollection on the dispatcher, so the UI-bound collection
            // only changes on the UI thread; the subscription is disposed with the view model.
            networklist.Connect()
                              .ObserveOn(schedulerservice.Dispatcher)
                              .Bind(out devicescollection)
                              .Subscribe()
                              .DisposeWith(disposables);

            #endregion Set Device Model Collection Binding

            #region Device Commands

            // Project devices load before network devices.
            LoadDevices = ReactiveCommand.Create(() =>
            {
                Log.Debug("Executing Load devices");
                GetProjectDevices();
                GetNetworkDevices();
            });

            OpenPropertyEditorProjectDevice = ReactiveCommand.Create(() =>
            {
                Log.Trace("ExecuteOpenPropertyEditor");
                projectsservice.DisplayPropertyEditor((CBusDevice)SelectedProjectDevice.ProjectData);
            });

            OpenPropertyEditorNetworkDevice = ReactiveCommand.Create(() =>
            {
                Log.Trace("ExecuteOpenPropertyEditor");
                // Requires a live device named NEWUNIT, whose address and DeviceType seed the
                // editor; DeviceType must parse as a uint.
                var devicetype = networkservice.LiveNetwork.Devices.FirstOrDefault(x => x.DeviceName.Equals("NEWUNIT"));
                var cbusDevice = new CBusDevice(devicetype.Address.ToString(), SelectedNetworkDevice.Address.ToString(), uint.Parse(devicetype.DeviceType).ToString());
                // Unit type "14" gets ParameterHRFrames255Or65535 cleared before the editor opens.
                if (SelectedNetworkDevice.UnitType == "14") cbusDevice.InterfaceOptions1.ParameterHRFrames255Or65535 = false;
                IxneNor.CBus.PropertyEditor.CBusPropertyEditor.Instance.ShowWindow(cbusDevice);
            });

            // Enabled only when status is Scanned, extraction is allowed, the queue is empty, no
            // readdress is running and no bridge routing mismatch is flagged.
            ExtractDevicesAndMatchDistit = ReactiveCommand.CreateFromTask(
                async () =>
                   {
                       Log.Trace("(ExecuteExtractDevices)");
                       // Old rows are dropped before scanning so results from an earlier scan
                       // never mix with the new ones.
                       if (NetworkList.Count > 0) NetworkList.Edit(innerList => innerList.Clear());

                       // search for all devices
                       NewDeviceRadio scanResult = await networkservice.ScanAsync();

                       if (scanResult.Result == ScanResult.OK)
                       {
                           // unravel to get names (allow this to be abortable if stuck.)
                           System.Reactive.Subjects.AsyncSubject<NewDeviceRadio> result = Observable.StartAsync(networkservice.UnravelAsync, schedulerservice.Dispatcher).GetAwaiter();

                           // Polls once a second rather than awaiting directly; the loop ends only
                           // when unravel completes.
                           while (result.IsCompleted == false)
                           {
                               await Task.Delay(1000);
                           }

                           NewDeviceRadio unravelResult = await result;

                           Log.Trace($"(ExecuteExtractDevices) [ScanStatus: {unravelResult.Result}]");
                       }
                       else
                       {
                           // A failed scan leaves the network list empty.
                           NetworkList.Edit(innerList => innerList.Clear());
                       }

                       // Match status is recomputed whether the scan succeeded or not.
                       UpdateMatchStatus();
                   },
                this.WhenAnyValue(vm => vm.Status, vm => vm.CanExtractNetworkDevices, vm => vm.NoItemsInQueue, vm => vm.ReaddressingInProgress,
                    vm => vm.HasUnmatchedBridgeDevices, (status, canextractnetworkdvc, noitemsinqueue, readdressinprog, unmatchedbridgedevice) => (canextractnetworkdvc && (status == NetworkStatusEnum.Scanned)) && noitemsinqueue && !readdressinprog && !unmatchedbridgedevice));

            ImportFromRecentProject = ReactiveCommand.Create(() => { }, this.WhenAnyValue(vm => vm.Status, vm => vm.CanDeployProjectDevices, vm => vm.ReaddressingInProgress, (status, candeployprojdvc, readdressinprog) => candeployprojdvc && (status == NetworkStatusEnum.Scanned) && !readdressinprog));

            Refresh = ReactiveCommand.CreateFromTask(ExecuteRefreshAsync);

            // Needs a project row and a network row selected on a scanned network.
            SyncToDevice = ReactiveCommand.CreateFromTask(ExecuteSyncToDeviceAsync,
                this.WhenAnyValue(vm => vm.SelectedProjectDevice, vm => vm.SelectedNetworkDevice, vm => vm.Status,
                    (projectDevice, networkDevice, status) => status == NetworkStatusEnum.Scanned && projectDevice != null && networkDevice != null));

            #endregion Device Commands

            GoToCatalogs = ReactiveCommand.Create(ExecuteGoToCatalogs);

            // Available in every interface state except Disconnected.
            ReloadProjectFileToDeviceCommand = ReactiveCommand.CreateFromTask(ExecuteReloadProjectFileToDeviceCommandAsync,
                this.WhenAnyValue(vm => vm.networkservice.NetworkInterfaceState, f => f != NetworkInterfaceState.Disconnected));

            CopyAndGoToDevice = ReactiveCommand.CreateFromTask(ExecuteCopyAndGoToDeviceAsync,
                this.WhenAnyValue(vm => vm.SelectedNetworkDevice, vm => vm.Status, (networkDevice, status) => status == NetworkStatusEnum.Scanned && networkDevice != null));

            // Enabled by either a project/network pair or a single unmatched network device.
            Readdress = ReactiveCommand.CreateFromTask(ExecuteReaddressAsync,
                this.WhenAnyValue(vm => vm.SelectedProjectDevice, vm => vm.SelectedNetworkDevice, vm => vm.SelectedNoMatchDevice, vm => vm.Status,
                    (projectDevice, networkDevice, noMatchDevice, status) => status == NetworkStatusEnum.Scanned && (projectDevice != null && networkDevice != null || noMatchDevice != null)));

            ViewMatchedUnits = ReactiveCommand.CreateFromTask(ExecuteViewMatchedUnitsAsync);

            ReloadProjectFileCommand.Subscribe(x => { ReloadSelectedProject(true); });

            NewProjectCommand.Subscribe(x => { CreateNewProject(); });

            RefreshProjectCommand.Subscribe(x => { ReloadSelectedProject(); });

            NewGroupDeviceCommand = ReactiveCommand.Create(() => { CreateNewDeviceGroup(); });

            NewSceneCommand = ReactiveCommand.Create(() => { CreateNewScene(); });

            ReadAllDevicesCommand = ReactiveCommand.CreateFromTask(ExecuteReadAllDevicesAsync);

            DownloadAllDevicesCommand = ReactiveCommand.CreateFromTask(ExecuteDownloadAllDevicesAsync);

            CompareCommand = ReactiveCommand.CreateFromTask(ExecuteCompareAsync);

            SearchCommand = ReactiveCommand.Create<string>((s) => Task.FromResult(SearchHandler(s)));

            UpdateAllDevicesCommand = ReactiveCommand.CreateFromTask(ExecuteUpdatedAllDevicesAsync);

            // Disabled for unit type "14" and while a confirmation dialog is already open.
            ConfirmChannelDimmingMode = ReactiveCommand.CreateFromTask(ExecuteConfirmChannelDimmingMode,
                this.WhenAnyValue(vm => vm.SelectedNetworkDevice, vm => vm.SelectedProjectDevice, vm => vm.ConfirmChannelDimmingModeInProgress,
                (networkDevice, projectDevice, confirmchanneldimming) => networkDevice != null && networkDevice.UnitType != "14" && confirmchanneldimming == false));

            SelectedNodeObservable.Subscribe(x => { projecttreeselectedsource.OnNext(x); });

            // Both lists reload each time the interface state or AreDevicesLoaded changes while
            // the state is NetworkAddressResolved.
            this.WhenAnyValue(vm => vm.networkservice.NetworkInterfaceState, vm => vm.projectsservice.AreDevicesLoaded).Where(f => f.Item1 == NetworkInterfaceState.NetworkAddressResolved).Subscribe(f => { GetProjectDevices(); GetNetworkDevices(); });

            // Throttle collapses rapid address changes into the last one after one quiet second;
            // the routing table is re-hooked on the dispatcher before status is fetched.
            this.WhenAnyValue(x => x.networkservice.NetworkAdministratorAddress).Throttle(TimeSpan.FromSeconds(1), scheduler: schedulerservice.ThreadPool)
                .ObserveOn(scheduler: schedulerservice.Dispatcher)
                .SelectMany(ar =>
                {
                    hookroutingtable();
                    return networkservice.GetNetworkStatusAsync(ar);
                })
                .Subscribe();
        }

        #region Execute

        /// <summary>
        /// Rebuilds the routing-table mismatch watch that drives HasUnmatchedBridgeDevices.
        /// </summary>
        private void hookroutingtable()
        {
            Log.Trace("Entered (hookroutingtable)");

            try
            {
                // Drops the previous subscription first, so only one routing-table watch is ever
                // active.
                disposeRoutingTableSubscribe();

                // StartWith runs one refresh and comparison immediately instead of waiting for the
                // first routing-table change.
                routingTableSubscribe = networkservice.RoutingTableSubjects.StartWith(Unit.Default).SelectMany(async r =>
                {
                    await ExecuteRefreshAsync();

                    // With no project routing table there is nothing to compare, so no mismatch is
                    // reported.
                    if (projectsservice?.ProjectRoutingTable == null)
                    {
                        return false;
                    }

                    return projectsservice.ProjectRoutingTable.GetDifference(networkservice.RoutingTable).Any();
                })
                .DistinctUntilChanged()
                .ObserveOn(schedulerservice.Dispatcher)
                .StartWith(false)
                .Subscribe(mismatch => this.HasUnmatchedBridgeDevices = mismatch);
            }
            catch (Exception e)
            {
                // Catches only exceptions thrown while the subscription is being built.
                Log.Error(e.Message);
            }

            Log.Trace("Exited (hookroutingtable)");
        }

        private async Task ExecuteCopyAndGoToDeviceAsync()
        {
            Log.Trace("ExecuteSyncToDeviceAsync (Full)");

            Log.Debug($"Selected project device: {JsonSerialisationBase.GetTidyString(this.SelectedProjectDevice)}");
            Log.Debug($"Selected network device: {JsonSerialisationBase.GetTidyString(this.SelectedNetworkDevice)}");

            // The live device is looked up by the selected network row's address.
            var devices = await deviceservice.GetDevicesAsync(networkaddress);
            var device = devices.FirstOrDefault(x => x.Address.Equals(SelectedNetworkDevice.Address));

            // Parsing DeviceType as uint and back normalises it, e.g. "014" becomes "14"; a null
            // device or non-numeric type throws here.
            var cbusDevice = new CBusDevice(networkaddress.ToString(), SelectedNetworkDevice.Address.ToString(), uint.Parse(device.DeviceType).ToString())
            { InterfaceOptions1 = { ParameterHRFrames255Or65535 = false } };

            // Returns without navigating unless the selected network row is Scanned.
            if (this.SelectedNetworkDevice.Status != NetworkStatusEnum.Scanned)
            {
                Log.Warn("no network selected");
                return;
            }

            this.GoToDeviceAfterCopy(cbusDevice);
        }

        public async Task ExecuteSyncToDeviceAsync()
        {
            Log.Trace("ExecuteSyncToDeviceAsync (Full)");

            Log.Debug($"Selected project device: {JsonSerialisationBase.GetTidyString(this.SelectedProjectDevice)}");
            Log.Debug($"Selected network device: {JsonSerialisationBase.GetTidyString(this.SelectedNetworkDevice)}");

            var devices = await deviceservice.GetDevicesAsync(networkaddress);
            // The live device is looked up by the selected project row's address.
            var device = devices.FirstOrDefault(x => x.Address.Equals(SelectedProjectDevice.Address));

            var cbusDevice = new CBusDevice(networkaddress.ToString(), SelectedProjectDevice.Address.ToString(), uint.Parse(device.DeviceType).ToString());

            if (this.SelectedNetworkDevice.Status != NetworkStatusEnum.Scanned)
            {
                Log.Warn("no network selected");
                return;
            }

            // A parent row is a project row whose children include a device at the current network
            // address.
            CBusDeviceRowModel? ParentNAC = projectslist.Items.FirstOrDefault(pd => pd.HasChildren && pd.Children.Any(cd => cd.Address.Equals(networkaddress)));

            // Only a "14" network device paired with a non-"14" project device takes a special
            // path: net admin sync without a parent row, copy-and-go with one; every other pairing
            // syncs directly.
            if (this.SelectedNetworkDevice.UnitType == "14")
            {
                if (SelectedProjectDevice.UnitType != "14")
                {
                    if (ParentNAC == null)
                    {
                        this.SyncToDeviceWithNetAdmin(cbusDevice);
                    }
                    else
                    {
                        GoToDeviceAfterCopy(cbusDevice);
                    }
                }
                else
                {
                    this.SyncDevice(cbusDevice);
                }
            }
            else
            {
                this.SyncDevice(cbusDevice);
            }
        }

        private async Task UpdateProjectDeviceFromNetworkAsync(CBusDevice cbusDevice)
        {
            var devices = await deviceservice.GetDevicesAsync(networkaddress);
            // The fresh row is built from the live device at this unit address.
            var device = devices.FirstOrDefault(x => x.Address.Equals(cbusDevice.UnitAddress));

            bool statusUpdateRequired = false;
            var updatedDeviceViewModel = new CBusDeviceRowModel(device, networkaddress, networkservice, catalogservice, schedulerservice, propertyeditorservice);

            projectslist.Edit(innerList =>
            {
                CBusDeviceRowModel existingDevice = null;

                // Rows without a DeviceGroupId are top-level and First throws if none matches;
                // grouped rows are searched among each row's children, and a miss is skipped.
                if (!updatedDeviceViewModel.DeviceGroupId.HasValue)
                {
                    existingDevice = innerList.First(x => x.Address.Equals(updatedDeviceViewModel.Address));
                }
                else
                {
                    existingDevice = (from ParentNAC in innerList
                                      where updatedDeviceViewModel.Address.HasValue
                                      from NACchildren in ParentNAC.Children
                                      where NACchildren.Address.Equals(updatedDeviceViewModel.Address)
                                      select NACchildren).FirstOrDefault();
                }

                if (existingDevice != null)
                {
                    // Match status depends only on unit type, firmware, catalogue and serial;
                    // application and name changes are copied without re-matching.
                    statusUpdateRequired = existingDevice.UnitType != updatedDeviceViewModel.UnitType ||
                                           existingDevice.Firmware != updatedDeviceViewModel.Firmware ||
                                           existingDevice.Catalogue != updatedDeviceViewModel.Catalogue ||
                                           existingDevice.Serial != updatedDeviceViewModel.Serial;

                    existingDevice.Application1 = updatedDeviceViewModel.Application1;
                    existingDevice.Application2 = updatedDeviceViewModel.Application2;
                    existingDevice.Application3 = updatedDeviceViewModel.Application3;
                    existingDevice.Application4 = updatedDeviceViewModel.Application4;
                    existingDevice.Name = updatedDeviceViewModel.Name;
                    existingDevice.UnitType = updatedDeviceViewModel.UnitType;
                    existingDevice.Firmware = updatedDeviceViewModel.Firmware;
                    existingDevice.Catalogue = updatedDeviceViewModel.Catalogue;
                    existingDevice.Serial = updatedDeviceViewModel.Serial;
                }
            });

            if (statusUpdateRequired) UpdateMatchStatus();

            // Network status is refreshed whether or not anything changed.
            await networkservice.GetNetworkStatusAsync(networkaddress);
        }

        private async Task ExecuteConfirmChannelDimmingMode()
        {
            Log.Info("Entered ExecuteConfirmChannelDimmingMode");

            try
            {
                // Set before the dialog opens and cleared in finally, so the command re-enables
                // even if the dialog throws.
                ConfirmChannelDimmingModeInProgress = true;

                var secondarydialogargs = new SecondaryWindowArgs(SecondaryWindow.ChannelDimmingMode, new object[] { networkaddress, SelectedNetworkDevice });

                await Interactions.DisplaySecondaryWindow.Handle(secondarydialogargs);

            }
            catch (Exception e)
            {
                Log.Error(e);
                await dialogservice.ShowErrorDialogAsync(Language.Common.Error, e.Message);
            }
            finally
            {
                ConfirmChannelDimmingModeInProgress = false;
                Log.Info("Exit ExecuteConfirmChannelDimmingMode");
            }
        }

        public async Task ExecuteReadAllDevicesAsync()
        {
            Log.Debug("Reading all devices");

            try
            {
                IEnumerable<PreviewEventUploadIssuesRaw> issues = await deviceservice.ReadAllDevicesAsync(networkaddress);

                // Issues are shown first; the success dialog still follows.
                if (issues != null && issues.Any())
                {
                    await dialogservice.ShowErrorDialogAsync(Language.Common.Error, issues.ToFormattedMessage());
                }

                await dialogservice.ShowInformationDialogAsync(IxneNor.CBus.Language.Common.Success, IxneNor.CBus.Language.Devices.SuccessReadingAllDevices);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, e.Message);
            }

            Log.Debug("Reading all devices COMPLETE");
        }

        public async Task ExecuteDownloadAllDevicesAsync()
        {
            Log.Debug("Downloading all devices");

            try
            {
                IEnumerable<PreviewEventUploadIssuesRaw> issues = await deviceservice.DownloadAllDevicesAsync(networkaddress);

                if (issues != null && issues.Any())
                {
                    await dialogservice.ShowErrorDialogAsync(Language.Common.Error, issues.ToFormattedMessage());
                }

                await dialogservice.ShowInformationDialogAsync(IxneNor.CBus.Language.Common.Success, IxneNor.CBus.Language.Devices.SuccessDownloadingAllDevices);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, e.Message);
            }

            Log.Debug("Downloading all devices COMPLETE");
        }

        public async Task ExecuteCompareAsync()
        {
            Log.Debug("Comparing all devices");

            try
            {
                PreviewEventUploadComparison comparison = await deviceservice.CompareAllDevicesAsync(networkaddress);

                // The comparison window opens for the current network address.
                comparison.ShowWindow(networkaddress);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, e.Message);
            }

            Log.Debug("Comparing all devices COMPLETE");
        }

#if OTHER_VERSION
        // Repeats of the copies that build, in CBusDevicesViewModel.ReaddressAndDimmingMode.cs.
        private async Task ExecuteReaddressAsync()
        {
            try
            {
                // Set before any dialog so Readdress and extraction stay disabled while
                // readdressing.
                ReaddressingInProgress = true;
                ReaddressUnitViewModel viewModel = new(networkaddress, this.SelectedProjectDevice, ReaddressCompleted);
                MatchedUnitsWindow window = new()
                {
                    ViewModel = viewModel,
                    Owner = Window.GetWindow(Application.Current.MainWindow)
                };

                // Devices already at the selected address are excluded from the candidates.
                IEnumerable<CBusNetworkDeviceRowModel> partiallyMatchedNetworkDevices = GetPartiallyMatchedNetworkDevice(SelectedProjectDevice).Where(x => x.Address != SelectedProjectDevice.Address);

                if (partiallyMatchedNetworkDevices.Any())
                {
                    // A single candidate is readdressed straight away without showing the window;
                    // several are offered in the modal window.
                    if (partiallyMatchedNetworkDevices.Count() == 1)
                    {
                        viewModel.SelectedAddress = partiallyMatchedNetworkDevices.ElementAt(0).Address;
                        await viewModel.Readdress.Execute();
                    }
                    else
                    {
                        viewModel.UpdateMatchedNetworkDevices(partiallyMatchedNetworkDevices);
                        bool? windowresult = window.ShowDialog();

                        // Cancel reports failure only if ReaddressCompleted has not already ended
                        // the readdress.
                        if (ReaddressingInProgress && HasUserCancelled(windowresult))
                        {
                            ReaddressCompleted(false);
                        }
                    }
                }
                else
                {
                    ReaddressCompleted(false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                ReaddressCompleted(false);
                await dialogservice.ShowErrorDialogAsync(Language.Common.Error, Language.Projects.Error_UnableToReaddressToMatchNetwork);
            }
        }

        /// <summary>
        /// Mirrors ExecuteReaddressAsync, starting from the selected network device and offering
        /// project devices as candidates.
        /// </summary>
        private async Task ExecuteViewMatchedUnitsAsync()
        {
            ReaddressingInProgress = true;
            ReaddressUnitViewModel viewModel = new(networkaddress, this.SelectedNetworkDevice, ReaddressCompleted);
            MatchedUnitsWindow window = new()
            {
                ViewModel = viewModel,
                Owner = Window.GetWindow(Application.Current.MainWindow)
            };

            // Project devices already at the network device's address are excluded.
            IEnumerable<CBusDeviceRowModel> partiallyMatchedProjectDevices = GetPartiallyMatchedProjectDevices(this.SelectedNetworkDevice).Where(x => x.Address != this.SelectedNetworkDevice.Address);

            if (partiallyMatchedProjectDevices.Any())
            {
                if (partiallyMatchedProjectDevices.Count() == 1)
                {
                    viewModel.SelectedAddress = partiallyMatchedProjectDevices.ElementAt(0).Address;
                    await viewModel.Readdress.Execute();
                }
                else
                {
                    viewModel.UpdateMatchedProjectDevices(partiallyMatchedProjectDevices);
                    bool? windowresult = window.ShowDialog();

                    if (ReaddressingInProgress && HasUserCancelled(windowresult))
                    {
                        ReaddressCompleted(false);
                    }
                }
            }
            else
            {
                ReaddressCompleted(false);
            }
        }
#endif

        private bool SearchHandler(string searchterm)
        {
            SearchTerm = searchterm;
            // An empty or null term resets both filters to show every row.
            if (string.IsNullOrEmpty(SearchTerm) == true)
            {
                AddDevicesFilter(row => true);
                AddNetworkDevicesFilter(row => true);
            }
            else
            {
                Func<CBusDeviceRowModel, bool> filter = row =>
                {
                    // A row matches if the term appears, ignoring case, in its name, address, unit
                    // type, catalogue or description; null fields count as empty text.
                    return (row?.Name ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                                 (row?.Address.ToString() ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                                 (row?.UnitType ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                                 (row?.Catalogue ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                                 (row?.Description ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase);
                };

                AddDevicesFilter(filter);
                AddNetworkDevicesFilter(row =>
                    (row?.Name ?? "").Contains(this.searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                    (row?.Address.ToString() ?? "").Contains(this.searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                    (row?.UnitType ?? "").Contains(this.searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                    (row?.Catalogue ?? "").Contains(this.searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                    (row?.Description ?? "").Contains(this.searchterm, StringComparison.InvariantCultureIgnoreCase));
            }

            // Always returns true.
            return true;
        }

        private async Task ExecuteRefreshAsync()
        {
            Log.Trace("Entered (ExecuteRefreshAsync)");

            // Runs the update on the dispatcher because it rewrites networklist and match status.
            await await Observable.Start(UpdateNetworkDevicesAsync, schedulerservice.Dispatcher);

            Log.Trace("Exited (ExecuteRefreshAsync)");
        }

        private async Task UpdateNetworkDevicesAsync()
        {
            // Refresh data is checked before the status test.
            await networkservice.CheckRefreshDataPresence();

            // Network rows are rebuilt only for a scanned network; otherwise the list is left as
            // it is.
            if (Status != NetworkStatusEnum.Scanned)
            {
                return;
            }

            // Flattens bridge, network and device so each row carries its own bridge and network
            // tag and address.
            var query = from b in networkservice.LiveNetwork.Bridges
                        from n in b.Networks
                        from d in n.Devices
                        select new { Bridge = b, Device = d, Network = n };

            int cnt = query.Count();

            Log.Info("Devices matching [" + cnt + "]");

            ObservableCollectionExtended<CBusNetworkDeviceRowModel> devicesource = new();

            foreach (var d in query)
            {
                var newDevice = new CBusNetworkDeviceRowModel(
                    diplayname: d.Device.DeviceName.Trim(),
                    unitAddress: d.Device.Address,
                    unitType: d.Device.DeviceType,
                    firmwareVersion: d.Device.FirmwareVersion,
                    catalogue: d.Device.CatalogNumber,
                    serial: d.Device.SerialNumber,
                    networktag: d.Network.Tag,
                    networkaddress: d.Network.Address,
                    bridgetag: d.Bridge.Tag,
                    bridgeaddress: d.Bridge.Address);

                devicesource.Add(newDevice);
            }

            // Clear and AddRange happen in one Edit, so subscribers get a single change set
            // instead of briefly seeing an empty list.
            networklist.Edit(innerList =>
            {
                innerList.Clear();
                innerList.AddRange(devicesource);
            });

            // Matching needs the new network rows, so it runs after the list has been replaced and
            // before project statuses are reset.
            UpdateMatchStatus();
            ExecuteProjectDeviceStatusReset();
        }


        #endregion Execute
    }
}
