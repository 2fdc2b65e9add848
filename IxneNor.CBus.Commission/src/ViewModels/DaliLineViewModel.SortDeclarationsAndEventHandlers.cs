/*
 * Supplies the DALI line view's sort containers and event handlers, and sends checked project or
 * network rows to the property editor service. A project request and a network request both set
 * the shared flags updaterequired and isnetworklistactive and then call a worker. Each worker
 * waits on peupdatesemaphorelock and goes on only if the flags still name its own list, so when
 * requests queue behind the lock, only the list that was requested last gets through.
 * Device-service change events and property editor saves run the Refresh command when their
 * network, unit and line match this view. Auto-identify sends a C-Gate wink-off for the line and
 * then a wink-on for one selected network device.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    using Classes;
    using DynamicData;
    using Language;
    using PropertyEditor;
    using ReactiveUI;
    using Services;
    using IxneNor.CBus.Services;
    using IxneNor.CBus.CGate.CommandApi;
    using IxneNor.CBus.Core.Classes;
    using IxneNor.CBus.Core.Exceptions;
    using IxneNor.CBus.PropertyEditor.Model.Devices;
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Interfaces;


    public partial class DaliLineViewModel : BaseViewModel
    {
        /// <summary>
        /// The project device change handler, the DALI device change handler and the property
        /// editor save handler below all start this command without awaiting it, by calling
        /// Subscribe on Execute.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Refresh { get; private set; }

        public ReactiveCommand<Unit, Unit> ProjectDeviceReaddressOne { get; private set; }

        #region Sort declarations (Project)

        /// <summary>
        /// Sort containers for project rows come in ascending and descending pairs: one pair each
        /// for address, object id, name, device types and exists-on-network, and one pair for each
        /// DALI group from 1 to 16.
        /// </summary>
        public SortContainer<DaliDeviceRowModel> ProjectAddressAscending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectAddressDescending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectObjectIdAscending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectObjectIdDescending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectNameAscending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectNameDescending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDeviceTypesAscending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDeviceTypesDescending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectExistsOnNetworkAscending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectExistsOnNetworkDescending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup1Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup2Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup3Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup4Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup5Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup6Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup7Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup8Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup9Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup10Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup11Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup12Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup13Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup14Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup15Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup16Ascending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup1Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup2Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup3Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup4Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup5Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup6Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup7Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup8Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup9Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup10Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup11Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup12Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup13Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup14Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup15Descending { get; private set; }

        public SortContainer<DaliDeviceRowModel> ProjectDaliGroup16Descending { get; private set; }

        #endregion Sort declarations (Project)

        #region Sort declarations (Network)

        /// <summary>
        /// Sort containers for network rows follow the same pairing as the project set, with fault
        /// and exists-in-project in place of name and exists-on-network, plus one pair for each
        /// DALI group from 1 to 16.
        /// </summary>
        public SortContainer<DaliNetworkDeviceRowModel> NetworkAddressAscending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkAddressDescending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkObjectIdAscending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkObjectIdDescending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkFaultAscending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkFaultDescending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDeviceTypesAscending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDeviceTypesDescending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkExistsInProjectAscending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkExistsInProjectDescending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup1Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup2Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup3Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup4Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup5Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup6Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup7Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup8Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup9Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup10Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup11Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup12Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup13Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup14Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup15Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup16Ascending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup1Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup2Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup3Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup4Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup5Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup6Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup7Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup8Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup9Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup10Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup11Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup12Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup13Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup14Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup15Descending { get; private set; }

        public SortContainer<DaliNetworkDeviceRowModel> NetworkDaliGroup16Descending { get; private set; }

        #endregion Sort declarations (Network)

        #region Event handlers

        /// <summary>
        /// Recomputes every project count from ProjectDevices on each call. Only the device counts
        /// leave out hardware rows. The channel counts add single-channel devices to the children
        /// of every row. For example, 2 single-channel devices and one device with 4 children give
        /// 6 channels.
        /// </summary>
        private void OnCheckedProjectDevicesCountChanged()
        {
            this.ProjectDevicesCount = this.ProjectDevices.Count(x => !x.IsHardware);

            this.CheckedProjectDevicesCount = this.ProjectDevices.Count(x => x.IsChecked && !x.IsHardware);

            int singlechannel = this.ProjectDevices.Count(x => x.DeviceType == DaliProjectDeviceType.SingleChannel);

            // Counts the children of every row, whatever that row's DeviceType is.
            int multichannel = this.ProjectDevices.SelectMany(x => x.Children).Count();

            this.ProjectChannelsCount = singlechannel + multichannel;

            int checkedsinglechannel = this.ProjectDevices.Count(x => x.IsChecked && x.DeviceType == DaliProjectDeviceType.SingleChannel);

            // A checked child counts here even when its parent row is unchecked.
            int checkedmultichannel = this.ProjectDevices.SelectMany(x => x.Children).Where(a => a.IsChecked).Count();

            this.CheckedProjectChannelsCount = checkedsinglechannel + checkedmultichannel;
        }

        /// <summary>
        /// Sets the flags before waiting on the lock. A network update already queued on the
        /// semaphore then finds isnetworklistactive false and skips, so this project request wins.
        /// </summary>
        private async Task UpdatePropertyEditorWithProjectDevice()
        {
            this.updaterequired = true;

            this.isnetworklistactive = false;

            await UpdatePEWithProjectDevice();
        }

        private async Task UpdatePEWithProjectDevice()
        {
            try
            {
                await this.peupdatesemaphorelock.WaitAsync();

                // Rechecks the flags after the lock is taken, because a network request may have
                // changed them while this call waited.
                if (this.updaterequired && !this.isnetworklistactive)
                {
                    var singlechannelDeviceRows = this.ProjectDevices.Where(x => x.IsChecked && x.DeviceType == DaliProjectDeviceType.SingleChannel);

                    var multiChannelDeviceRows = this.ProjectDevices.SelectMany(x => x.Children.Where(a => a.IsChecked));

                    // The list holds checked single-channel devices first, then the checked
                    // children of all rows. A checked parent row's own entry is never included,
                    // only its checked children.
                    var channels = singlechannelDeviceRows.Concat(multiChannelDeviceRows).ToList();

                    int channelCount = channels.Count;

                    // Clears the editor only if the editor was last filled from the project list.
                    // A clear with no checked channels leaves source None and drops the
                    // single-item selection.
                    if (channelCount == 0 && this.propertyeditorsource == DaliLineViewModel.PropertyEditorSource.Project)
                    {
                        this.propertyeditorsource = DaliLineViewModel.PropertyEditorSource.None;

                        this.SelectedProjectChannelSingleItem = null;

                        await this.propertyeditorservice.ClearObjectsAsync(new PropertyEditorSaveArgs(this.networkaddress, this.projectservice.CurrentProject?.Name, this.deviceaddress));
                    }
                    else if (channelCount == 1)
                    {
                        this.propertyeditorsource = PropertyEditorSource.Project;

                        // With exactly one channel, its DeviceIndex and ChannelIndex go to the
                        // editor as the DALI address and channel, and the row is kept as the
                        // single selected item.
                        var device = channels.First();

                        this.SelectedProjectChannelSingleItem = device;

                        await this.propertyeditorservice.DisplaySingleObjectAsync(
                            new PropertyEditorDisplayArgs(
                                type: PropertyEditorObjectType.DaliDevice,
                                networkaddress: this.networkaddress,
                                deviceaddress: this.deviceaddress,
                                projectname: this.projectservice?.CurrentProject?.Name,
                                linenumber: this.linenumber,
                                daliAddress: device.DeviceIndex,
                                daliChannel: device.ChannelIndex));
                    }
                    else
                    {
                        this.propertyeditorsource = DaliLineViewModel.PropertyEditorSource.Project;

                        this.SelectedProjectChannelSingleItem = null;

                        // Each checked channel is projected to a (DeviceIndex, ChannelIndex) pair
                        // through .Value, so both indices must be set on every row in the list.
                        await this.propertyeditorservice.DisplayMultipleObjectsAsync(
                            channels.Select(x => (x.DeviceIndex.Value, x.ChannelIndex.Value)),
                            new PropertyEditorDisplayArgs(
                                type: PropertyEditorObjectType.DaliDevice,
                                networkaddress: this.networkaddress,
                                deviceaddress: this.deviceaddress,
                                projectname: this.projectservice?.CurrentProject?.Name,
                                linenumber: this.linenumber));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the awaiting event handler or command
                // always completes normally.
                Log.Error(ex);
            }
            finally
            {
                // Releasing in finally frees the lock even when a property editor call throws.
                // Without it, every later project or network update would wait forever.
                this.peupdatesemaphorelock.Release();
            }
        }

        /// <summary>
        /// Resets the source and clears the editor directly. It does not take peupdatesemaphorelock
        /// and does not touch updaterequired or isnetworklistactive.
        /// </summary>
        public async Task UpdatePropertyEditorWithClearNetworkDevice()
        {
            this.propertyeditorsource = DaliLineViewModel.PropertyEditorSource.None;

            await this.propertyeditorservice.ClearObjectsAsync(new PropertyEditorSaveArgs(this.networkaddress, this.projectservice.CurrentProject?.Name, this.deviceaddress));
        }

        /// <summary>
        /// Fills the editor from the network list. It works only after a successful full scan;
        /// otherwise it logs, shows an error dialog and changes no state.
        /// </summary>
        public async Task UpdatePropertyEditorWithNetworkDevice()
        {
            if (!FullScanSuccess)
            {
                Log.Error("ExecuteExtractSpecifiedDevicesAsync no full scan");

                await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_InvalidFullScanState, Networks.Error_Dali_InvalidFullScanStateMessage);

                return;
            }

            if (this.NetworkStatus == NetworkStatusEnum.Scanning)
            {
                // The cancel command is started but not awaited, so the editor update below can
                // run before the scan has stopped.
                this.CancelScanNetwork.Execute().Subscribe();
            }

            this.updaterequired = true;

            this.isnetworklistactive = true;

            await UpdatePEWithNetworkDevice();
        }

        private async Task UpdatePEWithNetworkDevice()
        {
            try
            {
                await this.peupdatesemaphorelock.WaitAsync();

                if (this.updaterequired && this.isnetworklistactive)
                {
                    // Clearing the flag here means that when several network requests queue on the
                    // lock, only the first one to get it updates the editor.
                    this.updaterequired = false;

                    var devices = this.CheckableNetworkDevices.SelectedItems;

                    // The editor changes only when exactly one device is selected. With zero or
                    // several devices selected, it keeps what it showed and its source stays the
                    // same.
                    if (devices.Count().Equals(1))
                    {
                        this.propertyeditorsource = DaliLineViewModel.PropertyEditorSource.Network;

                        var device = devices.First();

                        // Network devices are shown with isonnetwork set and only ShortAddress as
                        // the DALI address; no channel is passed.
                        await this.propertyeditorservice.DisplaySingleObjectAsync(
                            new PropertyEditorDisplayArgs(
                                type: PropertyEditorObjectType.DaliDevice,
                                networkaddress: this.networkaddress,
                                deviceaddress: this.deviceaddress,
                                isonnetwork: true,
                                projectname: this.projectservice?.CurrentProject?.Name,
                                linenumber: this.linenumber,
                                daliAddress: device.ShortAddress));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                this.peupdatesemaphorelock.Release();
            }
        }

        /// <summary>
        /// Uses the network selection to identify a device by winking it. The wink-off goes to the
        /// whole line first, and a failure there is only logged. The wink-on is then sent only when
        /// exactly one device is selected. CurrentProject is read without a null check, so a
        /// project must be open.
        /// </summary>
        private async Task ExecAutoIdentifyWithNetworkDevice()
        {
            Log.Trace("Entered (ExecAutoIdentifyWithNetworkDevice)");

            string projectname = this.projectservice.CurrentProject.Name;

            // Builds the C-Gate path from the project name, network and unit address. For example,
            // project "Site", network 254 and device 1 give "//Site/254/p/1".
            string address = $"//{projectname}/{this.networkaddress}/p/{this.deviceaddress}";

            try
            {
                await this.cgateservice.SendDaliWinkOffCommandAsync(address, DaliConstants.ToDaliLineEnum(this.linenumber), DaliConstants.DaliExecMode.AUTO, CommandPriority.Medium);
            }
            catch (CommandException ce)
            {
                Log.Error(ce, "Error (ExecAutoIdentifyWithNetworkDevice).(SendDaliWinkOffCommandAsync)");
            }

            var devices = this.CheckableNetworkDevices.SelectedItems;

            if (!devices.Any())
            {
                // This early return ends the method without the exit trace.
                return;
            }

            if (devices.Count == 1)
            {
                // The selected device's ShortAddress is sent as text; 30 is passed to the wink-on
                // call unchanged.
                string shortaddress = devices.First().ShortAddress.ToString();

                try
                {
                    await this.cgateservice.SendDaliWinkOnCommandAsync(address, DaliConstants.ToDaliLineEnum(this.linenumber), DaliConstants.DaliExecMode.AUTO, shortaddress, 30, CommandPriority.Medium);
                }
                catch (CommandException ce)
                {
                    Log.Error(ce, "Error (ExecAutoIdentifyWithNetworkDevice).(SendDaliWinkOnCommandAsync)");

                    // Unlike the wink-off failure, a failed wink-on also shows an error dialog.
                    await this.dialogservice.ShowErrorDialogAsync("", CGate.Error_Dali_FailedResponse);
                }
            }
            else
            {
                // When more than one device is selected, no wink-on is sent and the user is told
                // that this is not supported.
                await this.dialogservice.ShowErrorDialogAsync("", Networks.Error_DaliDevice_AutoIdentifyMultipleNotSupported);
            }

            Log.Trace("Exited (ExecAutoIdentifyWithNetworkDevice)");
        }

        /// <summary>
        /// Returns the localized status text for the Closed, Opening and Open states. Any other
        /// status, such as Scanning, shows the network device count as a number instead. The
        /// finally block writes the exit trace on every return.
        /// </summary>
        private string GetNetworkDevicesCountStatus()
        {
            Log.Trace("Entered (GetNetworkDevicesCountStatus)");

            try
            {
                switch (this.NetworkStatus)
                {
                    case NetworkStatusEnum.Closed: return Networks.DeviceWorkspace_NetworkClosed;

                    case NetworkStatusEnum.Opening: return Networks.DeviceWorkspace_NetworkOpening;

                    case NetworkStatusEnum.Open: return Networks.DeviceWorkspace_NetworkOpen;

                    default: return this.NetworkDevicesCount.ToString();
                }
            }
            finally
            {
                Log.Trace("Exited (GetNetworkDevicesCountStatus)");
            }
        }

        /// <summary>
        /// The general project device event is filtered by network address only, so any change on
        /// the same network refreshes this line.
        /// </summary>
        private void Deviceservice_ProjectDevicesChanged(object sender, DevicesChangedEventArgs e)
        {
            if (e.NetworkAddress == this.networkaddress)
            {
                this.Refresh.Execute().Subscribe();
            }
        }

        /// <summary>
        /// The DALI-specific event must match the network, unit address and line number before it
        /// triggers a refresh.
        /// </summary>
        private void Deviceservice_DaliProjectDevicesChanged(object sender, DaliDevicesChangedEventArgs e)
        {
            if (e.NetworkAddress == this.networkaddress && e.DeviceAddress == this.deviceaddress && e.LineNumber == this.linenumber)
            {
                this.Refresh.Execute().Subscribe();
            }
        }

        /// <summary>
        /// Saves of objects that are not DaliDevice are ignored. A DaliDevice save refreshes this
        /// view only when its network, unit address and line match this line.
        /// </summary>
        private void PropertyeditorservicePropertyEditorSaved(IPropertyEditorObject obj)
        {
            DaliDevice dalidevice = obj as DaliDevice;

            if (dalidevice == null)
            {
                return;
            }

            if (dalidevice.NetworkAddress == this.networkaddress && dalidevice.UnitAddress == this.deviceaddress && dalidevice.LineNumber == this.linenumber)
            {
                this.Refresh.Execute().Subscribe();
            }
        }

        #endregion Event handlers
    }
}
