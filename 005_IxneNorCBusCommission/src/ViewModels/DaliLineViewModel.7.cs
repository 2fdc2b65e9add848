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

    }
}
