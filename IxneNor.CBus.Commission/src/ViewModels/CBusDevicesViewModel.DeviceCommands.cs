/*
 * Holds the device commands and helpers of the devices view model: command properties, handlers
 * that confirm through dialogs or open modal windows (make network, readdress, convert unit), and
 * deletion of checked project devices through the device service. The readdress and convert
 * handlers raise an in-progress flag before showing their window. A completion callback handed to
 * the child view model clears the flag, and if the window closes as cancelled while the flag is
 * still set, the handler clears it itself. The matching helpers pair project and network devices
 * by unit type and narrow the result to one row when serial and major firmware also agree.
 * ConfigureProjectDevicesSection builds the reactive pipelines that feed ProjectDevices and the
 * property editor, and ViewModelDeactivated detaches events and empties the collections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;

using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        /// <summary>
        /// Raises a change notification only when the value differs; OnDeviceAdditioninProgress is
        /// the setter used in this file.
        /// </summary>
        public bool IsAddDeviceinProgress
        {
            get => isAddDeviceinProgress;
            set => this.RaiseAndSetIfChanged(ref isAddDeviceinProgress, value);
        }

        /// <summary>
        /// Each command property has a private setter, so it can only be assigned from inside this
        /// class.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenCloseNetwork { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Refresh { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ScanNetwork { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> UnravelNetwork { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelScanNetwork { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeploySelectedDevices { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeployAllDevices { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExtractSelectedDevices { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExtractAllDevices { get; private set; }

        /// <summary>
        /// Refuses address 255, and any address already used by a project device or by a network in
        /// the service cache. For example, a device at address 12 while the cache holds a network
        /// at 12 gives false.
        /// </summary>
        private bool CheckIfCanMakeNetwork(CBusNetworkDeviceRowModel selectedDevice)
        {
            if ((selectedDevice.Address == 255 || ProjectDevices.Any(x => x.Address == selectedDevice.Address) || networkservice.ObservableNetworksCache.Items.Any(x => x.Address == selectedDevice.Address)))
            {
                return false;
            }

            return true;
        }

        private async void ExecuteMakeNetwork()
        {
            // Yes/No confirmation shown before any window is created.
            DialogResult result = await dialogservice.ShowConfirmationDialogAsync(Language.Networks.Network_MakeNetworkConfirmation, Language.Networks.Network_MakeNetworkWarningMessage, DialogButton.YesNo, null);

            // Only Yes continues; any other dialog result leaves things
            // unchanged.
            if (result.Reason != DialogReason.Yes)
            {
                return;
            }

            // The new window's view model gets the selected device and the current network
            // address, and selection changes made in it are routed to
            // ExecuteNetworkSelectionChange.
            NewNetworkViewModel newNetworkViewModel = new NewNetworkViewModel(SelectedNetworkDevice, networkaddress);
            newNetworkViewModel.SubscribeNetworkSelectionChange(ExecuteNetworkSelectionChange);

            Views.AddLiveBridgeNetworkWindow networkWindow = new Views.AddLiveBridgeNetworkWindow()
            {
                ViewModel = newNetworkViewModel,
                Owner = Window.GetWindow(System.Windows.Application.Current.MainWindow),
            };
            // ShowDialog blocks until the window closes, and the main window is set as its owner.
            networkWindow.ShowDialog();
        }

        private async void ExecuteDeleteProjectDevice()
        {
            try
            {
                Log.Info("Entered ExecuteDeleteProjectDevice");
                DialogResult result =
                    await dialogservice.ShowConfirmationDialogAsync(Language.Projects.Confirmation_DeleteProjectDeviceCaption, Language.Projects.Confirmation_DeleteProjectDeviceMessage, DialogButton.DeleteCancel, null);

                if (result.Reason == DialogReason.Yes)
                {
                    // Lazy query; it is evaluated when the group list below is materialised.
                    IEnumerable<CBusDeviceRowModel> selectedDevices = ProjectDevices.Where(x => x.IsChecked);
                    // Rows carrying a DeviceGroupId are deleted as whole groups, one awaited call
                    // per group in turn.
                    List<CBusDeviceRowModel> selectedIpLayers = selectedDevices.Where(x => x.DeviceGroupId.HasValue).ToList();
                    // Checked rows that have an address become (address, isSys) pairs, where isSys
                    // is true only for unit type "SYS_DAL2" (case-sensitive).
                    var selectedOtherDevices = ProjectDevices.Where(x => x.IsChecked && x.Address.HasValue).Select(u => (address: u.Address.Value, isSys: "SYS_DAL2".Equals(u.UnitType))).ToList();

                    foreach (var device in selectedIpLayers.ToList())
                    {
                        await deviceservice.DeleteNacGroupWithDevices(networkaddress, device.DeviceGroupId.ToString());
                    }

                    // The bulk delete is skipped when no addressed device is checked.
                    if (selectedOtherDevices.Any())
                        await deviceservice.DeleteDevices(networkaddress, selectedOtherDevices);
                }

                Log.Info("Exited ExecuteDeleteProjectDevice");
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                await dialogservice.ShowErrorDialogAsync(Language.Common.Error, Language.Projects.Error_UnableToDeleteDevice);
            }
        }

        private async void ExecuteReaddressProjectDevice()
        {
            Log.Info("Entered ExecuteReaddressProjectDevice");
            // Set before the window opens; the ReaddressCompleted callback clears it when the
            // child view model finishes.
            ReaddressingInProgress = true;
            if (SelectedProjectDevice != null)
            {
                ReaddressUnitViewModel readdressViewModel = new ReaddressUnitViewModel(networkaddress, SelectedProjectDevice, ReaddressCompleted);
               
                Views.ReaddressUnitWindow readdressWindow = new Views.ReaddressUnitWindow()
                {
                    ViewModel = readdressViewModel,
                    Owner = Window.GetWindow(System.Windows.Application.Current.MainWindow),
                };
                var result = readdressWindow.ShowDialog();
               
                // A cancelled close with the flag still set means the callback never ran, so it is
                // invoked with false, which clears the flag without refreshing match status.
                if (ReaddressingInProgress && HasUserCancelled(result))
                {
                    ReaddressCompleted(false);
                }
            }
            else
            {
                Log.Error("No selected project device found");
            }
            Log.Info("Exited ExecuteReaddressProjectDevice");
        }

        /// <summary>
        /// Same flow as readdressing, using ConvertUnitInProgress and ConvertUnitCompleted, with
        /// the device and dialog services also passed to the child view model.
        /// </summary>
        private async void ExecuteConvertUnit() 
        {
            Log.Info("Entered ExecuteConvertUnit");
            ConvertUnitInProgress = true;
            if (SelectedProjectDevice != null)
            {
                ConvertUnitViewModel convertUnitViewModel = new ConvertUnitViewModel(networkaddress, SelectedProjectDevice, ConvertUnitCompleted, deviceservice, dialogservice);

                Views.ConvertUnit convertunitWindow = new Views.ConvertUnit()
                {
                    ViewModel = convertUnitViewModel,
                    Owner = Window.GetWindow(System.Windows.Application.Current.MainWindow),
                };
                var result = convertunitWindow.ShowDialog();

                if (ConvertUnitInProgress && HasUserCancelled(result))
                {
                    ConvertUnitCompleted(false);
                }

            }
            else
            {
                Log.Error("No selected project device found");
            }
            Log.Info("Exited ExecuteConvertUnit");
        }

        /// <summary>
        /// Unlike the project-device variant, this returns a Task, and a failure clears the
        /// readdressing flag before the error dialog is shown.
        /// </summary>
        private async Task ExecuteReaddressNetworkDevice()
        {
            try
            {
                Log.Info("Entered ExecuteReaddressNetworkDevice");
                ReaddressingInProgress = true;
                if (SelectedNetworkDevice != null)
                {
                    ReaddressUnitViewModel readdressViewModel = new ReaddressUnitViewModel(networkaddress, SelectedNetworkDevice, ReaddressCompleted);

                    Views.ReaddressUnitWindow readdressWindow = new Views.ReaddressUnitWindow()
                    {
                        ViewModel = readdressViewModel,
                        Owner = Window.GetWindow(System.Windows.Application.Current.MainWindow),
                    };
                    var result = readdressWindow.ShowDialog();
                    if (ReaddressingInProgress && HasUserCancelled(result))
                    {
                        ReaddressCompleted(false);
                    }
                }
                else
                {
                    Log.Error("No selected network device found");
                }
                Log.Info("Exited ExecuteReaddressNetworkDevice");
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                ReaddressCompleted(false);
                await dialogservice.ShowErrorDialogAsync(Language.Common.Error, Language.Projects.Error_UnableToReaddressNetworkDevice);
            }
        }

        /// <summary>
        /// Match status is refreshed only on success; the in-progress flag is cleared in both
        /// cases.
        /// </summary>
        private void ReaddressCompleted(bool isReaddressSuccessfull)
        {
            if (isReaddressSuccessfull)
            {
                UpdateMatchStatus();
            }
            ReaddressingInProgress = false;
        }

        /// <summary>
        /// ConvertUnitInProgress is cleared whether or not the conversion completed.
        /// </summary>
        private void ConvertUnitCompleted(bool isConvertUnitCompleted)
        {
            ConvertUnitInProgress = false;
        }

        /// <summary>
        /// A null device gives an empty result. Otherwise, if any candidate has the same serial
        /// (ignoring case) and MajorVersionComparison returns 0 for its firmware, only that first
        /// candidate is returned. If none does, all unit-type candidates are returned.
        /// </summary>
        private IEnumerable<CBusDeviceRowModel> GetPartiallyMatchedProjectDevices(CBusNetworkDeviceRowModel selecteddevice)
        {
            if (selecteddevice == null)
                return Enumerable.Empty<CBusDeviceRowModel>();

            List<CBusDeviceRowModel> rows = this.GetPartiallyMatchedProjectDevices(selecteddevice, ProjectDevices);

            // A row with a null Serial never counts as exact, because of the ?? false.
            CBusDeviceRowModel exactmatch = rows.FirstOrDefault(x => (x.Serial?.Equals(selecteddevice.Serial, StringComparison.OrdinalIgnoreCase) ?? false) && Core.DataHelper.MajorVersionComparison(x?.Firmware, selecteddevice.Firmware) == 0);
            if(exactmatch != null)
            {
                return new[] { exactmatch };
            }
            return rows;
        }

        /// <summary>
        /// Recursive walk in which a group row contributes its matching descendants but never
        /// itself.
        /// </summary>
        private List<CBusDeviceRowModel> GetPartiallyMatchedProjectDevices(CBusNetworkDeviceRowModel selecteddevice, IEnumerable<CBusDeviceRowModel> dbdevices)
        {
            var rows = new List<CBusDeviceRowModel>();

            foreach (var dbdevice in dbdevices)
            {
                // Tested first because a group row is also a CBusDeviceRowModel and would
                // otherwise be judged as a plain device.
                if (dbdevice is CBusGroupDeviceRowModel d)
                {
                    rows.AddRange(GetPartiallyMatchedProjectDevices(selecteddevice, d.Children));
                }
                else if (dbdevice is CBusDeviceRowModel p && IsPartiallyMatchedProjectDevice(selecteddevice, p))
                {
                    rows.Add(p);
                }
            }
            return rows;
        }

        /// <summary>
        /// True when UnitType and ExistsOnNetwork are both non-null, the unit types are equal or
        /// CompareDynamicUnitType accepts them, and ExistsOnNetwork is not the localised
        /// DeviceExists_Yes text (compared ignoring case).
        /// </summary>
        private bool IsPartiallyMatchedProjectDevice(CBusNetworkDeviceRowModel netdevice, CBusDeviceRowModel dbdevice)
        {
            return dbdevice.UnitType != null &&
                   dbdevice.ExistsOnNetwork != null &&
                   (dbdevice.UnitType.Equals(netdevice.UnitType) || Core.CBusUtilities.CompareDynamicUnitType(netdevice.UnitType , dbdevice.UnitType)) &&
                   !dbdevice.ExistsOnNetwork.Equals(Language.Networks.DeviceExists_Yes, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Mirror of the project-side match: network rows of a compatible unit type not already
        /// marked as existing in the project.
        /// </summary>
        private IEnumerable<CBusNetworkDeviceRowModel> GetPartiallyMatchedNetworkDevice(CBusDeviceRowModel selecteddevice)
        {
            IEnumerable<CBusNetworkDeviceRowModel> modelMatch = NetworkDevices
                .Where(x => x.UnitType != null &&
                            x.ExistsInProject != null &&
                            (x.UnitType.Equals(selecteddevice.UnitType) || Core.CBusUtilities.CompareDynamicUnitType(x.UnitType, selecteddevice.UnitType)) &&
                            !x.ExistsInProject.Equals(Language.Networks.DeviceExists_Yes, StringComparison.OrdinalIgnoreCase));

            // Requires both Serial and Firmware to be non-null before comparing serial (ignoring
            // case) and major firmware version.
            CBusNetworkDeviceRowModel serialMatch = modelMatch.FirstOrDefault(x => x.Serial != null && x.Firmware != null &&
                                                                             x.Serial.Equals(selecteddevice.Serial, StringComparison.OrdinalIgnoreCase) &&
                                                                             Core.DataHelper.MajorVersionComparison(x.Firmware, selecteddevice.Firmware) == 0);

            if (serialMatch != null)
            {
                return new[] { serialMatch };
            }

            // Returned as an unevaluated query, so a caller enumerating it later sees
            // NetworkDevices as they are at that time.
            return modelMatch;
        }

        /// <summary>
        /// Checks top-level rows and their direct children only; a null Children collection counts
        /// as no match through the == true comparison.
        /// </summary>
        private bool IsDuplciateAddressInProjectDevices(int address)
        {
            if (ProjectDevices.Any(d => d.Address == address || d.Children?.Any(x => x.Address == address) == true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaching the handlers stops service events from reaching this view model after
        /// deactivation. The property editor is cleared for this network and the current project
        /// name, or null when there is no project.
        /// </summary>
        private void ViewModelDeactivated()
        {
            Log.Trace("Entered (ViewModelDeactivated)");
            deviceservice.ProjectDevicesChanged -= OnProjectDevicesChanged;
            propertyeditorservice.DeploymentQueueJobComplete -= OnDeploymentQueueJobCompleted;
            propertyeditorservice.ClearObjectsAsync(new PropertyEditor.PropertyEditorSaveArgs(networkaddress, projectservice.CurrentProject?.Name));
            projectdevicesobservablecollection.Clear();
            networkdevicesobservablecollection.Clear();
            Log.Trace("Exited (ViewModelDeactivated)");
        }

        private void OnDeviceAdditioninProgress(bool isAddDeviceinProgress)
        {
            IsAddDeviceinProgress = isAddDeviceinProgress;
        }

        /// <summary>
        /// Each subscription and disposable is passed to the dispose callback, so the caller
        /// decides when they end.
        /// </summary>
        private void ConfigureProjectDevicesSection(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ConfigureProjectDevicesSection)");
            ProjectDevicesSortParameters = new Classes.SortParameterData<CBusDeviceRowModel>();
            ConfigureProjectDevicesSortParameters();

            // The list is re-sorted whenever the selected sort parameter changes, using that
            // parameter's Comparer.
            IObservable<IComparer<CBusDeviceRowModel>> sortComparerChangeSet =
                ProjectDevicesSortParameters.WhenAnyValue(x => x.SelectedItem)
                                            .Select(o => o.Comparer);

            // Search-term changes are throttled by 250 ms on the thread pool, so a burst of typing
            // rebuilds the filter once after the pause.
            IObservable<Func<CBusDeviceRowModel, bool>> projectdevicesFilter = this.WhenValueChanged(x => x.ProjectDevicesSearchTerm)
                .Throttle(TimeSpan.FromMilliseconds(250), schedulerservice.ThreadPool)
                .Select(BuildProjectDevicesFilter);

            // Filtered items are marshalled to the dispatcher before sorting and binding, so
            // ProjectDevices, which is bound into, is updated on that scheduler.
            dispose(projectslist.AsObservableList()
                .Connect()
                .Filter(projectdevicesFilter)
                .ObserveOn(schedulerservice.Dispatcher)
                .Sort(sortComparerChangeSet)
                .Bind(ProjectDevices)
                .ObserveOn(schedulerservice.Dispatcher)
                .Subscribe());

            // This change-set observable is subscribed to three times below, each subscription
            // watching the collection on its own.
            var changes = projectdevicesobservablecollection.ToObservableChangeSet();

            // Adding or removing rows re-evaluates the checked devices right away, without
            // throttling.
            dispose(changes.Subscribe(_ => OnCheckedProjectDevicesChanged()));

            // MergeMany follows IsChecked on every row currently in the collection, and the 50 ms
            // throttle collapses a batch of toggles into one update.
            dispose(changes
                .MergeMany(row => row.WhenAnyValue(r => r.IsChecked))
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(schedulerservice.Dispatcher)
                .Subscribe(_ => OnCheckedProjectDevicesChanged()));

            // The title is rebuilt from the localised format string whenever ProjectDevicesCount
            // changes.
            projecttitlepropertyhelper = this.WhenAnyValue(x => x.ProjectDevicesCount)
                                                            .Select(g => string.Format(Language.Networks.DeviceWorkspace_DevicesInProjectTitle, ProjectDevicesCount))
                                                            .ToProperty(this, x => x.ProjectDevicesTitle);

            // Wraps the same collection that feeds the change sets, and is handed to dispose like
            // the subscriptions.
            CheckableProjectDevices = new CheckableItemGroup<CBusDeviceRowModel>(projectdevicesobservablecollection);
            dispose(CheckableProjectDevices);

            // Selection changes are throttled, then the property editor is updated asynchronously
            // on the dispatcher.
            dispose(
                CheckableProjectDevices
                    .SelectedItemsChanged
                    .Throttle(TimeSpan.FromMilliseconds(50))
                    .ObserveOn(schedulerservice.Dispatcher)
                    .Subscribe(async _ =>
                    await UpdatePropertyEditorWithProjectDevice())
            );

            // Changes in a row's ChildrenCheckedCount also refresh the property editor, so
            // checking children inside a group is picked up too.
            dispose(
                changes
                    .MergeMany(row => row.WhenAnyValue(r => r.ChildrenCheckedCount)).Throttle(TimeSpan.FromMilliseconds(50))
                    .ObserveOn(schedulerservice.Dispatcher)
                    .Subscribe(async x =>
                    await UpdatePropertyEditorWithProjectDevice())
            );
            Log.Trace("Exited (ConfigureProjectDevicesSection)");
        }
    }
}
