using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Implements <see cref="BaseViewModel"/> to represent Cbus DALI Line (sous-réseau).
    /// </summary>
    public partial class DaliLineViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute device reset address command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NetworkDeviceResetAddress { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute replace device command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NetworkDeviceReplace { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute swap command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SwapTwo { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute cancel scan network command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelScanNetwork { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute open close command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> OpenCloseNetwork { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute deploy all command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Deploy { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute deploy selected command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> DeploySelected { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute identify command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Identify { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute stop identify command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> StopIdentify { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute auto identify command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> AutoIdentify { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute reconcile command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Reconcile { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute unreconcile command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> UnReconcile { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute unreconcile from network device command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> UnReconcileNetwork { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute fifty-fifty-transaction command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> FiftyFiftyTransaction { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute remove from project device command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveDevices { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute remove from network device command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveNetworkDevices { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute extract all devices command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ExtractAll { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute extract selected devices command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ExtractSelected { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute refresh fault info network command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RefreshFaultInfoNetwork { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> to execute network properties command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NetworkProperties { get; private set; }

        // Other versions of ExecuteRefreshAsync and ExecuteRefreshDaliLiveNetworkOnlyAsync; the ones built are in DaliLineViewModel.RefreshDeleteAndReset.cs.
#if OTHER_VERSION
        /// <summary>
        /// Execute refresh data from <see cref="LiveDaliNetwork"/>.
        /// </summary>
        private async Task ExecuteRefreshAsync()
        {
            Log.Trace("Entered (DaliLineViewModel.ExecuteRefreshAsync)");
            try
            {
                Log.Trace($"Refreshing (DaliLineViewModel) network device objects for address=[{networkaddress}]");
                // Errors inside the network-only refresh are already caught there. This catch
                // covers anything thrown by its final dialog step.
                await ExecuteRefreshDaliLiveNetworkOnlyAsync();
            }
            catch (Exception ex) when (IsHandleableException(ex))
            {
                Log.Error("Exception in (DaliLineViewModel.ExecuteRefreshAsync)", ex);
            }
            finally
            {
                Log.Trace("Exited (DaliLineViewModel.ExecuteRefreshAsync)");
            }
        }

        /// <summary>
        /// Refresh only the Dali network part of the view.
        /// </summary>
        private async Task ExecuteRefreshDaliLiveNetworkOnlyAsync()
        {
            Log.Trace($"Entered (DaliNetworkViewModel) network device objects for address=[{networkaddress}]");

            try
            {
                // ConfigureAwait(false) means the profile refresh and the error dialog below may
                // run on a thread-pool thread, not the UI thread.
                await Task.Run(() => livenetworkservice.GetDaliNetworkContent(networkaddress)).ConfigureAwait(false);

                // Gets the network end point ViewModel targeting the current network
                NetworkViewModel network_viewmodel = App.ViewModels.Where((m) => m.GetType() == typeof(NetworkViewModel) && ((NetworkViewModel)m).NetworkAddress == networkaddress)?.FirstOrDefault() as NetworkViewModel;
                // Only the first NetworkViewModel with the same network address is re-initialised.
                // If there is none, this step is skipped.
                network_viewmodel?.InitializeProfile(liveNetwork: LiveDaliNetwork);
            }
            catch (Exception ex) when (IsHandleableException(ex))
            {
                Log.Error("Exception in (DaliNetworkViewModel.ExecuteRefreshNetworkAsync)", ex);
            }
            finally
            {
                Log.Trace("Exited (DaliNetworkViewModel.ExecuteRefreshNetworkAsync)");
            }

            // Still throwing 'Refresh Dali Network Failed' message if the LDN has Errors at HEAD_END level
            if (LiveDaliNetwork.Errors != null && LiveDaliNetwork.Errors.Any(e => e.ErrorLayer == ErrorLayer.HEAD_END))
            {
                Log.Error("network error refreshing dali");
                // If no "DialogMessageBoxStyle" entry exists, FirstOrDefault yields a default
                // pair, and Style is left as its Value.
                await dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_RefreshDaliNetwork, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
            }
        }
#endif

        private async Task ExecuteDeployAllAsync()
        {
            Log.Trace("Entered (ExecuteDeployAllAsync)");

            // Deploying needs a scanned line, because the network rows used to filter channels
            // come from the scan.
            if (NetworkStatus != NetworkStatusEnum.Scanned)
            {
                Log.Error("ExecuteDeployAllAsync network not scanned");
                return;
            }

            var projectname = projectservice.CurrentProject?.Name;

            // NetworkDevices must hold each short address once. A duplicate makes ToDictionary
            // throw ArgumentException here, before the try block, so it is not turned into an
            // error dialog.
            var networkDict = NetworkDevices.ToDictionary(d => d.ShortAddress);

            (int DeviceIndex, int ChannelIndex, int ShortAddress)[] copyEcgParams = ProjectChannelsList
                .Select(c => (c.DeviceIndex, c.ChannelIndex, c.ShortAddress))
                .Where(t => t.DeviceIndex != null && t.ChannelIndex != null && t.ShortAddress != null)
                .Where(t => networkDict.ContainsKey(t.ShortAddress.Value))
                .Select(t => (t.DeviceIndex.Value, t.ChannelIndex.Value, t.ShortAddress.Value))
                .ToArray();

            // Nothing to deploy means no job and no NVM save is queued at all.
            if (copyEcgParams.Length < 1)
            {
                Log.Error("No devices able to deploy");
                await dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_Dali_UnableToDeploy_NoDeployableDevices, null);
                return;
            }

            try
            {
                // Deploy all the defined ecgs
                string linename = ((this.LiveDaliNetwork?.Name) ?? ("Line " + DaliConstants.ToLineChar(linenumber)));

                //Deploy all the defined ecgs
                var job = deploymentqueueservice.CreateDeployDaliDevicesJob(
                    projectname, networkaddress, deviceaddress, linenumber,
                    shortAddresses: copyEcgParams.Select(d => d.ShortAddress),
                    linename: linename,
                    copyProjectToNetwork: true,
                    copyEcgParams: copyEcgParams
                );
                await deploymentqueueservice.AddJobAsync(job);
                // Awaiting Completion, not just AddJobAsync, means the save-to-NVM job is created
                // only after the deploy job has ended.
                await job.Completion;

                //Save the inintial project in the DALI devices
                Log.Trace("ExecuteDeployAllAsync Create CreateSaveToNvmDaliJob");

                // The NVM save covers the whole line, not just the deployed short addresses.
                var daliSaveToNvmJob = deploymentqueueservice.CreateSaveToNvmDaliJob(
                    projectname, networkaddress, deviceaddress, linenumber,
                    linename: linename
                );
                await deploymentqueueservice.AddJobAsync(daliSaveToNvmJob);
                await daliSaveToNvmJob.Completion;
            }
            catch (CommandException ce)
            {
                await dialogservice.ShowErrorDialogAsync(Common.Error, ce.ServerMessage ?? ce.Message, null);
                Log.Error(ce);
            }
            catch (Exception ex)
            {
                await dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_UnableToDeploy, null);
                Log.Error(ex);
            }

            // Finally refresh the state of the view
            await ExecuteRefreshDaliLiveNetworkOnlyAsync();

            Log.Trace("Exited (ExecuteDeployAllAsync)");
        }

        private async Task ExecuteDeploySelectedDevicesAsync()
        {
            Log.Trace("Entered (ExecuteDeploySelectedDevicesAsync)");

            if (NetworkStatus != NetworkStatusEnum.Scanned)
            {
                Log.Error("ExecuteDeployAllAsync network not scanned");
                return;
            }

            // Nothing checked returns silently, with no dialog.
            if (CheckedProjectChannelsCount < 1)
            {
                Log.Error("ExecuteDeploySelectedDevicesAsync no devices selected");
                return;
            }

            // A checked channel without a short address is not reconciled. It aborts the whole
            // deploy, and only the first such channel is named.
            var anyUnreconciled = ProjectChannelsList.Where(d => d.IsChecked).Where(d => d.ShortAddress == null).FirstOrDefault();
            if (anyUnreconciled != null)
            {
                Log.Error($"Failed to deploy Unreconciled device: {anyUnreconciled.ObjectId}");
                await dialogservice.ShowErrorDialogAsync(Common.Error, String.Format(Networks.Error_Dali_UnableToDeploy_UnreconciledProjectDevice, anyUnreconciled.ObjectId), null);
                return;
            }

            // Rows with a null device or channel index are dropped here without any message.
            var selectedShortAddresses = ProjectChannelsList.Where(d => d.IsChecked)
                .Select(c => (c.DeviceIndex, c.ChannelIndex, c.ShortAddress))
                .Where(t => t.DeviceIndex != null && t.ChannelIndex != null && t.ShortAddress != null)
                .Select(t => (t.DeviceIndex.Value, t.ChannelIndex.Value, t.ShortAddress.Value))
                .ToArray();

            // As in deploy-all, a duplicate short address among NetworkDevices throws
            // ArgumentException here, outside the try block.
            Dictionary<int, DaliNetworkDeviceRowModel> networkDict = NetworkDevices.ToDictionary(d => d.ShortAddress);

            // Every selected device is checked before any job is queued, so a single missing,
            // conflicting or unknown short address cancels the whole deploy. Only the first
            // failure is reported.
            foreach (var (deviceIndex, channelIndex, shortAddress) in selectedShortAddresses)
            {
                DaliNetworkDeviceRowModel netDevice;
                if (networkDict.TryGetValue(shortAddress, out netDevice))
                {
                    if (netDevice.IsMissing)
                    {
                        Log.Error($"Failed to deploy Missing device: {shortAddress}");
                        await dialogservice.ShowErrorDialogAsync(Common.Error, String.Format(Networks.Error_Dali_UnableToDeploy_MissingProjectDevice, shortAddress), null);
                        return;
                    }
                    if (netDevice.IsConflicting)
                    {
                        Log.Error($"Failed to deploy Duplicate device: {shortAddress}");
                        await dialogservice.ShowErrorDialogAsync(Common.Error, String.Format(Networks.Error_Dali_UnableToDeploy_DuplicateProjectDevice, shortAddress), null);
                        return;
                    }
                }
                else
                {
                    Log.Error($"Failed to deploy NotFound device: {shortAddress}");
                    await dialogservice.ShowErrorDialogAsync(Common.Error, String.Format(Networks.Error_Dali_UnableToDeploy_NotFoundOnLine, shortAddress), null);
                    return;
                }
            }

            var projectname = projectservice.CurrentProject?.Name;

            try
            {
                // Deploy all the defined ecgs
                string linename = ((this.LiveDaliNetwork?.Name) ?? ("Line " + DaliConstants.ToLineChar(linenumber)));

                // Each job here is only added to the queue, one per device. Unlike deploy-all, the
                // method waits only on the save job's Completion below.
                foreach (var (deviceIndex, channelIndex, shortAddress) in selectedShortAddresses)
                {
                    var job = deploymentqueueservice.CreateDeployDaliDevicesJob(
                        projectname, networkaddress, deviceaddress, linenumber,
                        shortAddresses: new int[] { shortAddress },
                        linename: linename,
                        copyProjectToNetwork: true,
                        copyEcgParams: new (int DeviceIndex, int ChannelIndex, int ShortAddress)[] { (deviceIndex, channelIndex, shortAddress) }
                    );
                    await deploymentqueueservice.AddJobAsync(job);
                }

                // After all devices deployed Save the initial project in the DALI devices.
                Log.Trace("ExecuteDeploySelectedDevicesAsync Create CreateSaveToNvmDaliJob");

                var daliSaveToNvmJob = deploymentqueueservice.CreateSaveToNvmDaliJob(
                    projectname, networkaddress, deviceaddress, linenumber,
                    linename: linename
                );
                await deploymentqueueservice.AddJobAsync(daliSaveToNvmJob);
                await daliSaveToNvmJob.Completion;
            }
            catch (CommandException ce)
            {
                await dialogservice.ShowErrorDialogAsync(Common.Error, ce.ServerMessage ?? ce.Message, null);
                Log.Error(ce);
            }
            catch (Exception ex)
            {
                await dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_UnableToDeploy, null);
                Log.Error(ex);
            }

            // Finally refresh the state of the view
            await ExecuteRefreshDaliLiveNetworkOnlyAsync();

            Log.Trace("Exited (ExecuteDeploySelectedDevicesAsync)");
        }

        // Other versions of ExecuteIdentifyAsync and ExecuteStopIdentifyAsync; the ones built are in DaliLineViewModel.ExtractFiftyFiftyAndIdentify.cs and
        // DaliLineViewModel.AddressingRemoveAndExtract.cs.
#if OTHER_VERSION
        /// <summary>
        /// Requests blinking device symbols in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteIdentifyAsync()
        {
            Log.Trace("Entered (DaliLineViewModel.ExecuteIdentifyAsync)");
            try
            {
                // Every project channel needs a non-null DeviceIndex. A null key throws inside the
                // try, and the user then sees the generic identify error. Channels sharing a device
                // index are grouped, and a checked channel is preferred.
                Dictionary<int, DaliDeviceRowModel> deviceIndexDict = ProjectChannelsList.GroupBy(k => k.DeviceIndex).ToDictionary(g => g.Key.Value, g => g.FirstOrDefault(r => r.IsChecked) ?? g.First());

                //Do not call RunTaskRequestIdentifyIdentifyAsync if this deviceindex is not on the network otherwise you will get a refresh from the backend.
                foreach (DaliNetworkDeviceRowModel item in CheckableNetworkDevices.Items)
                {
                    // The channel index sent comes from the network row, not the project row.
                    // Project channels with no network row are never identified.
                    if (deviceIndexDict.TryGetValue(item.DaliDeviceIndex, out DaliDeviceRowModel row))
                    {
                        if (row.IsChecked)
                            await deviceservice.RunTaskRequestIdentifyIdentifyAsync(networkaddress, deviceaddress, linenumber, item.DaliDeviceIndex, item.DaliChannelIndex, true);
                    }
                }

                // With nothing checked, the loop above sends nothing, and this dialog tells the
                // user why.
                if (CheckedProjectChannelsCount == 0)
                {
                    await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_Identify, Language.CGate.Error_Dali_Identify_NoDevicesSelected, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to identify");
                await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_Identify, Language.CGate.Error_Dali_Identify, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
            }
            finally
            {
                Log.Trace("Exited (DaliLineViewModel.ExecuteIdentifyAsync)");
            }
        }

        /// <summary>
        /// Request to stop all DALI device identification in GQ0610
        /// </summary>
        private async Task ExecuteStopIdentifyAsync()
        {
            Log.Trace("Entered (DaliLineViewModel.ExecuteStopIdentifyAsync)");
            try
            {
                //Do not call StopRunTaskRequestIdentifyIdentifyAsync if this deviceindex is not on the network otherwise you will get a refresh from the backend.
                foreach (DaliDeviceRowModel device in ProjectChannelsList.Where(d => d.IsChecked))
                {
                    // Only checked channels whose device index appears on the network are stopped.
                    // A null DeviceIndex or ChannelIndex throws on the cast and shows the identify
                    // error.
                    if (NetworkDevices.Any(n => n.DaliDeviceIndex == device.DeviceIndex))
                        await deviceservice.StopRunTaskRequestIdentifyIdentifyAsync(networkaddress, deviceaddress, linenumber, (int)device.DeviceIndex, (int)device.ChannelIndex, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to stop identifying");
                await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_Identify, Language.CGate.Error_Dali_Identify, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
            }
            finally
            {
                Log.Trace("Exited (DaliLineViewModel.ExecuteStopIdentifyAsync)");
            }
        }
#endif

        /// <summary>
        /// Is called when the Auto Identify button is clicked.
        /// Toggles the Auto-Identify mode on<>off.
        /// When enabled, clicking on a device in the Network Devices will automatically
        /// identify that device and deselect all other devices in the Network.
        /// </summary>
        private void ExecuteToggleAutoIdentifyAsync()
        {
            Log.Trace("Entered (ExecuteToggleAutoIdentifyAsync)");

            IsAutoIdentifyEnabled = !IsAutoIdentifyEnabled;
            // Clearing every network check on each toggle keeps earlier selections out of either
            // mode.
            CheckableNetworkDevices.SetCheckState(false);

            Log.Trace("Exited (ExecuteToggleAutoIdentifyAsync)");
        }

        // Other versions of ExecuteReconcileAsync and ExecuteUnReconcileAsync; the ones built are in
        // DaliLineViewModel.CommandBindings.cs and DaliLineViewModel.RefreshDeleteAndReset.cs.
#if OTHER_VERSION
        /// <summary>
        /// Requests reconcile project device with network device in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteReconcileAsync()
        {
            Log.Trace("Entered (DaliLineViewModel.ExecuteReconcileAsync)");
            try
            {
                int checkedObjectId;

                string projectName = this.projectservice.CurrentProject.Name;
                int checkedShortAddress = CheckableNetworkDevices.SingleItem.ShortAddress;

                // A non-numeric ObjectId becomes -1 so the lookup below can still run.
                if (!int.TryParse(CheckableNetworkDevices.SingleItem.ObjectId, out checkedObjectId))
                {
                    checkedObjectId = -1;
                }

                // SingleOrDefault throws if more than one checked channel matches. That lands in
                // the catch and shows the generic reconcile error, not the no-mapping message. A
                // non-numeric network ObjectId was turned into -1 above, so it only matches
                // project rows whose ObjectId is -1.
                DaliDeviceRowModel checkedChannel = ProjectChannelsList.SingleOrDefault(x => x.IsChecked && x.ShortAddress == checkedShortAddress && x.ObjectId == checkedObjectId);

                if (checkedChannel == null)
                {
                    Log.Error("network reconcile failed since checked device or matching project mapped device not found.");
                    await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_Reconcile, Language.CGate.Error_Dali_Reconcile_NoMappingAvailable, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
                    return;
                }

                int deviceIndex = (int)checkedChannel.DeviceIndex;
                int channelIndex = (int)checkedChannel.ChannelIndex;

                await deviceservice.ReconcileDaliDevice(networkaddress, deviceaddress, linenumber, deviceIndex, channelIndex, checkedShortAddress, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to reconcile");
                await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_Reconcile, Language.CGate.Error_Dali_Reconcile, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
            }
            finally
            {
                Log.Trace("Exited (DaliLineViewModel.ExecuteReconcileAsync)");
            }
        }

        /// <summary>
        /// Requests unreconcile project device with network device in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteUnReconcileAsync()
        {
            Log.Trace("Entered ExecuteUnReconcileAsync");
            try
            {
                // Only the first checked project channel is unreconciled, even when several are
                // checked. With none checked, First throws and the unreconcile error dialog is
                // shown.
                await deviceservice.UnReconcileDaliDevice(networkaddress, deviceaddress, linenumber, this.ProjectChannelsList.Where(x => x.IsChecked).Select(x => x.DeviceIndex).First(), this.ProjectChannelsList.Where(x => x.IsChecked).Select(x => x.ChannelIndex).First(), true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to unreconcile");
                await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_UnReconcile, Language.CGate.Error_Dali_UnReconcile, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
            }
            finally
            {
                Log.Trace("Exited ExecuteUnReconcileAsync");
            }
        }
#endif

        /// <summary>
        /// Requests unreconcile project device with network device in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteUnReconcileNetworkAsync()
        {
            Log.Trace("Entered (ExecuteUnReconcileAsync)");
            try
            {
                int checkedObjectId;

                string projectName = this.projectservice.CurrentProject.Name;
                var checkedNetworkDevice = CheckableNetworkDevices.SingleItem;
                int checkedShortAddress = checkedNetworkDevice.ShortAddress;

                if (!int.TryParse(checkedNetworkDevice.ObjectId, out checkedObjectId))
                {
                    checkedObjectId = -1;
                }

                // An exact match on short address and ObjectId is preferred. Failing that, the
                // only project row with that short address is used; if several share it,
                // SingleOrDefault throws and the generic unreconcile error is shown. Unlike
                // reconcile, the project rows need not be checked.
                DaliDeviceRowModel checkedChannel =
                    ProjectChannelsList.FirstOrDefault(x =>
                        x.ShortAddress == checkedShortAddress &&
                        x.ObjectId == checkedObjectId) ??
                    ProjectChannelsList.SingleOrDefault(x =>
                        x.ShortAddress == checkedShortAddress);

                if (checkedChannel == null)
                {
                    Log.Error(
                        "network unreconcile failed since matching project mapped device not found.");
                    await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_UnReconcile,
                        Language.CGate.Error_Dali_Reconcile_NoMappingAvailable, null);
                    return;
                }

                int deviceIndex = (int)checkedChannel.DeviceIndex;
                int channelIndex = (int)checkedChannel.ChannelIndex;

                await deviceservice.UnReconcileDaliDevice(networkaddress, deviceaddress, linenumber,
                    deviceIndex, channelIndex, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to unreconcile");
                await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_UnReconcile,
                    Language.CGate.Error_Dali_UnReconcile, null);
            }
            finally
            {
                Log.Trace("Exited ExecuteUnReconcileAsync");
            }
        }

        // Another version of ExecuteFiftyFiftyTransactionAsync; the one built is in DaliLineViewModel.ExtractFiftyFiftyAndIdentify.cs.
#if OTHER_VERSION
        /// <summary>
        /// Requests trigger fifty fifty transaction in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteFiftyFiftyTransactionAsync()
        {
            Log.Trace("Entered (DaliLineViewModel.ExecuteFiftyFiftyTransactionAsync)");
            try
            {
                // exclude initial selections of devices with channel/display combinations but no gear attached, and vice-versa.
                var projectDevice = ProjectChannelsList.Where(x => x.IsChecked).ToList().Where(d => AllowedFiftyFiftyProjectDeviceTypes(d.DeviceTypes));

                // Note, you don't want to select more devices than the light streaming or Status Collection mechanism can have for a reliable transaction

                if (projectDevice != null && NetworkDevices.Count > 0)
                {
                    Log.Trace("ExecuteFiftyFiftyOnAddress");

                    foreach (var item in projectDevice)
                    {
                        // Fifty-fifty used to check against each short address, but via a ccl token.
                        await deviceservice.RunTaskRequestFiftyFiftyOnShortAddressAsync(networkaddress, deviceaddress, linenumber, (int)item.ShortAddress, true);

                        // Each device gets a 100 ms gap between on and off, then 200 ms before the
                        // next one. Ten devices therefore take at least 3 s on top of the call
                        // times.
                        await Task.Delay(100);

                        await deviceservice.RunTaskRequestFiftyFiftyOffShortAddressAsync(networkaddress, deviceaddress, linenumber, (int)item.ShortAddress, true);

                        await Task.Delay(200);
                    }
                }
                else
                {
                    await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_FiftyFifty, Language.CGate.Error_Dali_FiftyFifty, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to trigger Fifty Fifty transaction");
                await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_FiftyFifty, Language.CGate.Error_Dali_FiftyFifty, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
            }
            finally
            {
                Log.Trace("Exited (DaliLineViewModel.ExecuteFiftyFiftyTransactionAsync)");
            }
        }
#endif

        private static bool AllowedFiftyFiftyProjectDeviceTypes(string projectDeviceTypes)
        {
            // Emergency Converter and Display devices to have Fifty-Fifty, agreed on 29th Jan 2023:
            //    "If EM device is checked do not send the broadcast level commands (so no scene commands). Instead target the individual shortaddress's with the faded up and down level."
            // Previousy removed devices containing EMERGENCY (which create a problem that EM-C-DISP devices are removed also)

            string[] adrTypes = projectDeviceTypes.Split(',');

            // Types are compared as comma-separated substrings, ignoring case. Any entry
            // containing "EMERGENCY-C" or "EMERGENCY-D" excludes the whole device. For example,
            // "DIMMER,EMERGENCY-CONV" returns false, while a plain "EMERGENCY" matches neither
            // pattern and returns true. An empty string splits into one empty entry and returns
            // true.
            foreach (string adrType in adrTypes)
            {
                if (adrType.Contains("EMERGENCY-C", StringComparison.OrdinalIgnoreCase) || adrType.Contains("EMERGENCY-D", StringComparison.OrdinalIgnoreCase))
                {
                    // drop emergency converter (X+1) and emergency display devices (Address) only from last two byte codes like eg. Em-Disp + Em-Conv with ObjectId = X AND Em-Disp + Em-Conv with ObjectId = X+1
                    // if emergency is first type and single adrType then removed
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requests open close network in C-Bus Toolkit.
        /// </summary>
        private void ExecuteOpenCloseNetwork()
        {
            Log.Trace("Entered ExecuteOpenCloseNetwork");

            LiveDaliNetwork? daliNetwork = livenetworkservice.LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);
            if (daliNetwork != null)
            {
                // Stale error details are cleared first so they are not shown against the new open
                // or close.
                daliNetwork.ErrorMessage = string.Empty;
                daliNetwork.ErrorCode = 0;
            }

            // Observable.Start schedules the lambda on the thread pool at once, even though
            // nothing subscribes, so this command returns before the network is opened or closed.
            // A failure inside shows only in the log and never as a dialog.
            _ = System.Reactive.Linq.Observable.Start(async () =>
            {
                Log.Trace("Entered ExecuteOpenCloseNetwork.Run");
                try
                {
                    // This relies on the enum order: every status ranked above Closed counts
                    // as open, and the network is closed and its live content cleared. Otherwise
                    // it is opened.
                    if (NetworkStatus > NetworkStatusEnum.Closed)
                    {
                        await networkservice.CloseNetworkAsync(networkaddress);

                        livenetworkservice.ClearNetwork(networkaddress);
                    }
                    else
                    {
                        await networkservice.OpenNetworkAsync(networkaddress);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Exception in ExecuteOpenCloseNetwork.Run", e);
                }
                Log.Trace("Exited ExecuteOpenCloseNetwork.Run");
            }, schedulerservice.ThreadPool);

            Log.Trace("Exited ExecuteOpenCloseNetwork");
        }

        // Another version of ExecuteOpenNetworkAndScanType; the one built is in DaliLineViewModel.CommandBindings.cs.
#if OTHER_VERSION
        private async Task ExecuteOpenNetworkAndScanType(Func<Task> scanTypeFunc, CancellationToken ct)
        {
            Log.Trace("Entered ExecuteOpenNetworkAndScanType");
            // Clearing the old error first keeps it from being shown against the new scan.
            LiveDaliNetwork? daliNetwork = livenetworkservice.LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);
            if (daliNetwork != null)
            {
                daliNetwork.ErrorMessage = string.Empty;
                daliNetwork.ErrorCode = 0;
            }

            NetworkViewModel? network_viewmodel = null;
            try
            {
                network_viewmodel = App.ViewModels.Where((m) => m.GetType() == typeof(NetworkViewModel) && ((NetworkViewModel)m).NetworkAddress == networkaddress)?.FirstOrDefault() as NetworkViewModel;
                // A scan already flagged as running on the matching NetworkViewModel blocks a
                // second one. The network is not touched in that case.
                if (network_viewmodel?.LiveNetwork != null && network_viewmodel.LiveNetwork.IsScanRunning)
                {
                    await dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_Dali_NetworkScan, new DialogOptions() { Style = dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });

                    Log.Trace("ExecuteOpenNetworkAndScanType - scan is already running");

                    return;
                }

                if (NetworkStatus > NetworkStatusEnum.Disconnected)
                {
                    Log.Trace("ExecuteOpenNetworkAndScanType network not disconnected");
                    // A connection that is only Scanning is closed, cleared and reopened, so the
                    // new scan starts without the old one. Any other connected state is reused as
                    // it is.
                    if (NetworkStatus == NetworkStatusEnum.Scanning)
                    {
                        await networkservice.CloseNetworkAsync(networkaddress);
                        livenetworkservice.ClearNetwork(networkaddress);
                        await networkservice.OpenNetworkAsync(networkaddress);
                    }
                }
                else
                {
                    await networkservice.OpenNetworkAsync(networkaddress);
                }

                if (network_viewmodel?.LiveNetwork != null)
                {
                    network_viewmodel.LiveNetwork.IsScanRunning = true;
                }

                Log.Trace("ExecuteOpenNetworkAndScanType scanSchedulerQ.Start");

                StartDaliNetworkScanProgressArgs progressArgs = new();
                progressArgs.network = networkaddress;
                progressArgs.timeout = 800;
                progressArgs.maxshortaddressbroadcastcount = 2;

                bool ignoreIdentifyResult = false;
                if (this.dialogservice != null)
                {
                    // ask if we should eliminate identify commands
                    MessageBoxModel settings = new()
                    {
                        Text = DaliAddressScan.IdentifyIgnore,
                        Button = MessageBoxButton.YesNoCancel,
                        Icon = MessageBoxImage.Warning,
                        DefaultResult = System.Windows.MessageBoxResult.Yes
                    };

                    System.Windows.MessageBoxResult defaultResult = await this.dialogservice.ShowMessageBoxAsync("", settings, new DialogOptions() { Style = this.dialogstyles.Where(x => x.Key == "DialogMessageBoxStyle").FirstOrDefault().Value });
                    switch (defaultResult)
                    {
                        case System.Windows.MessageBoxResult.Yes:
                            ignoreIdentifyResult = true;
                            break;
                        case System.Windows.MessageBoxResult.No:
                            ignoreIdentifyResult = false;
                            break;
                        // Cancel, or closing the box, is treated the same as Yes; the scan still
                        // goes ahead.
                        default:
                            ignoreIdentifyResult = true;
                            break;
                    }
                }

                progressArgs.ignoreidentifyresult = ignoreIdentifyResult;

                progressArgs.progressLabel = "1";
                progressArgs.LiveDaliNetwork = ((LiveDaliNetwork)LiveDaliNetwork);

                // Cancellation is checked only once, after the prompt. The scan function itself
                // does not receive the token.
                if (ct.IsCancellationRequested)
                {
                    Log.Trace("Packetdump - Cancellation of network devices scan");
                    if (network_viewmodel?.LiveNetwork != null)
                    {
                        network_viewmodel.LiveNetwork.IsScanRunning = false;
                    }
                    return;
                }

                // ConfigureAwait(false) lets the rest of this method continue on a thread-pool
                // thread.
                await scanTypeFunc().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in ExecuteOpenNetworkAndScanType", ex);
                if (network_viewmodel?.LiveNetwork != null)
                {
                    network_viewmodel.LiveNetwork.IsScanRunning = false;
                }
            }
            Log.Trace("Exited ExecuteOpenNetworkAndScanType");
        }
#endif

        /// <summary>
        /// Requests quick scan network in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteQuickScanAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteQuickScanAsync)");
            await ExecuteOpenNetworkAndScanType(() => livenetworkservice.StartDaliNetworkCondQuickScan(networkaddress, deviceaddress, linenumber), ct);
            Log.Trace("Exited (ExecuteQuickScanAsync)");
        }

        /// <summary>
        /// Requests extended scan network in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteExtendedScanAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteExtendedScanAsync)");
            await ExecuteOpenNetworkAndScanType(() => livenetworkservice.StartDaliNetworkCondExtendedScan(networkaddress, deviceaddress, linenumber), ct);
            Log.Trace("Exited (ExecuteExtendedScanAsync)");
        }

        /// <summary>
        /// Requests fault scan network in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteRescanFaultScanAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteRescanFaultScanAsync)");
            await ExecuteOpenNetworkAndScanType(() => livenetworkservice.StartDaliNetworkRescanFaultScan(networkaddress, deviceaddress, linenumber), ct);
            Log.Trace("Exited (ExecuteRescanFaultScanAsync)");
        }

        /// <summary>
        /// Requests query device status and short address in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteRefreshStatusInfoScanAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteRefreshStatusInfoScanAsync)");

            DaliNetworkDeviceRowModel selectedNetworkDevice = this.CheckableNetworkDevices.SingleItem;

            // With no single network device selected, only a log entry is written and no scan
            // starts.
            if (selectedNetworkDevice != null)
            {
                await ExecuteOpenNetworkAndScanType(() => livenetworkservice.StartDaliNetworkRefreshStatusInfoScan(networkaddress, deviceaddress, linenumber, selectedNetworkDevice.ShortAddress), ct);
            }
            else
            {
                Log.Error("No selected network device found");
            }

            Log.Trace("Exited (ExecuteRefreshStatusInfoScanAsync)");
        }

        // Another version of ExecuteFullScanAsync; the one built is in DaliLineViewModel.AddressingRemoveAndExtract.cs.
#if OTHER_VERSION
        /// <summary>
        /// Requests full scan network in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteFullScanAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteFullScanAsync)");
            await ExecuteOpenNetworkAndScanType(async () =>
            {
                // query for specific short addresses that are missing or conflicting FIRST.
                await livenetworkservice.StartDaliNetworkSpecificAddressScan(networkaddress, deviceaddress, linenumber, LiveDaliNetwork.Name,
                LiveDaliNetwork.NetworkDevices.Where(n => n.IsConflicting == true || n.IsMissing == true).Select(p => p.ShortAddress).ToArray());

                // Force complete rescan after Starting with selected addresses
                LiveDaliNetwork.DeviceCount = 0;

                // regular full scan
                await livenetworkservice.StartDaliNetworkFullScan(networkaddress, deviceaddress, linenumber);
            }, ct);
            Log.Trace("Exited (ExecuteFullScanAsync)");
        }

#endif
        /// <summary>
        /// Requests quick refresh network in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteQuickRefreshAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteQuickRefreshAsync)");
            // FullScanSuccess is forced afterwards even when the scan was refused, cancelled or
            // failed, because the helper only logs these outcomes.
            await ExecuteOpenNetworkAndScanType(() => livenetworkservice.StartDaliNetworkAlreadyExtractedScan(networkaddress, deviceaddress, linenumber), ct);
            // Need to override FullScanSuccess to true so that 'Remove From Project' button is enabled
            LiveDaliNetwork.FullScanSuccess = true;
            Log.Trace("Exited (ExecuteQuickRefreshAsync)");
        }

        // Another version of ExecuteResetAllAsync; the one built is in DaliLineViewModel.RefreshDeleteAndReset.cs.
#if OTHER_VERSION
        /// <summary>
        /// Reset all devices available on the DALI Line
        /// </summary>
        private async Task ExecuteResetAllAsync(CancellationToken ct)
        {
            Log.Trace("Entered (DaliLineViewModel.ExecuteResetAllAsync)");
            try
            {
                // If the reset throws, the quick refresh is skipped. Otherwise the refresh follows
                // with the same token and repeats the ignore-identify prompt.
                await deviceservice.ResetAllDaliDevicesOnNetwork(networkaddress, deviceaddress, linenumber);
                await ExecuteQuickRefreshAsync(ct);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in ExecuteResetAllAsync", ex);
            }
            finally
            {
                Log.Trace("Exit (DaliLineViewModel.ExecuteResetAllAsync)");
            }
        }
#endif
    }
}
