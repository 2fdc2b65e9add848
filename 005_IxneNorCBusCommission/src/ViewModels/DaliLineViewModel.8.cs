using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using DynamicData;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// View model that represents all devices on a dali line
    /// </summary>
    public partial class DaliLineViewModel : BaseViewModel
    {
        #region Asynchronous Execution Methods

        /// <summary>
        /// Factory reset the selected devices on the network
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteFactoryResetAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteFactoryResetAsync)");

            try
            {
                // An empty selection is logged only; the user sees no dialog.
                if (!CheckableNetworkDevices.SelectedItems.Any())
                {
                    Log.Error("No devices to factory reset in ExecuteFactoryResetAsync");
                    return;
                }

                // grab the short addresses from the devices we want to reset
                var shortAddresses = CheckableNetworkDevices.SelectedItems.Select(x => x.ShortAddress);

                // verify there are no reconciled devices in our list
                var sessionId = cgateservice.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);
                // The addresses are checked one by one, before anything is sent. The first
                // reconciled address stops the whole batch, so no device is reset.
                foreach (var address in shortAddresses)
                {
                    // The catalog numbers lines from 1, so linenumber 0 queries line[1]. device[*]
                    // matches the channel on any device of that line.
                    var reconciledPath = $"/catalog/line[{linenumber + 1}]/device[*]/channels[shortAddress={address}]/reconciled";
                    var response = await cgateservice.SendDaliGetCommandAsync(sessionId, reconciledPath, CommandPriority.Priority9);
                    // The service answers the text "null" when no channel on the line has this
                    // short address. Any other text goes through Convert.ToBoolean, which throws
                    // FormatException unless it reads True or False. The CommandException handler
                    // below does not catch that.
                    var reconciled = !response.Equals("null") && Convert.ToBoolean(response);
                    if (reconciled)
                    {
                        // Nothing is sent to the line once any selected device is reconciled.
                        await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FactoryReset, Networks.Error_Dali_ResetAll_CantForReconciled);
                        return;
                    }
                }

                await deviceservice.FactoryResetManyDaliNetworkDevicesAsync(networkaddress, deviceaddress, linenumber, shortAddresses);
            }
            catch (CommandException e)
            {
                await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FactoryReset, e.Message);
            }

            Log.Trace("Exited (ExecuteFactoryResetAsync)");
        }

        /// <summary>
        /// Quick scan the current dali line and reconcile any found devices
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteAddressUnaddressedAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteAddressUnaddressedAsync)");
            // Adding unaddressed devices is just a quick scan of the line.
            await ExecuteQuickScanAsync(ct);
            Log.Trace("Exited (ExecuteAddressUnaddressedAsync)");
        }

        /// <summary>
        /// Rescan the current dali line and reconcile any fault devices found
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteDiscoverFaultsAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteDiscoverFaultsAsync)");
            // Discovering faults is just a fault rescan of the line.
            await ExecuteRescanFaultScanAsync(ct);
            Log.Trace("Exited (ExecuteDiscoverFaultsAsync)");
        }



        /// <summary>
        /// Readdress one network device on the scanned line with an address. The network device must be reconciled in the project
        /// </summary>
        /// <param name="oldShortAddress">Current short address of the device</param>
        /// <param name="newShortAddress">Short address to give the device</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteNetworkDeviceReaddressOneAsync_ReconciledProjectDevice(int oldShortAddress, int newShortAddress)
        {
            Log.Trace("Entered (ExecuteNetworkDeviceReaddressOneAsync_ReconciledProjectDevice)");

            try
            {
                // this is a readdress without any getting of addresses, it wipes out the library number etc etc in the project
                var projectChannel = ProjectChannelsList.FirstOrDefault(x => x.ShortAddress == oldShortAddress && x.ExistsOnNetwork == "Reconciled");
                if (projectChannel != null)
                {
                    var deviceIndex = projectChannel.DeviceIndex.Value;
                    var channelIndex = projectChannel.ChannelIndex.Value;
                    // The match above uses ShortAddress == oldShortAddress, so ShortAddress cannot
                    // be null here. This value equals oldShortAddress.
                    var shortAddress = projectChannel.ShortAddress ?? -1;
                    var objectId = projectChannel.ObjectId.Value;

                    // Device and channel indexes count from 1, and object ids from 0. Anything
                    // outside those ranges stops the readdress before a command is sent.
                    if (deviceIndex < 1 || channelIndex < 1 || shortAddress < -1 || objectId < 0)
                    {
                        Log.Error("ExecuteNetworkDeviceReaddressOneAsync_ReconciledProjectDevice Project device not in valid state");
                        return;
                    }

                    // The service gets the current address and object id together with the new
                    // address. It rewrites the project channel to match.
                    await deviceservice.ReassignProjectDeviceShortAddressToOidAsync(networkaddress, deviceaddress,
                        projectname, deviceIndex, channelIndex, linenumber, shortAddress, objectId, newShortAddress);
                }
                else
                {
                    Log.Warn("ExecuteNetworkDeviceReaddressOneAsync_ReconciledProjectDevice could not find reconciled project device to readdress.");
                }
            }
            catch (CommandException e)
            {
                Log.Error(e);
                await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FailedToReaddress, e.Message);
            }
            finally
            {
                Log.Trace("Exited (ExecuteNetworkDeviceReaddressOneAsync_ReconciledProjectDevice)");
            }
        }

        /// <summary>
        /// Reset the short address of a DALI network device
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteNetworkDeviceResetAddressAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteNetworkDeviceResetAddressAsync)");

            // get our selected item
            var selectedNetworkDevice = CheckableNetworkDevices.SingleItem;

            if(selectedNetworkDevice == null)
            {
                Log.Error("No selected network device found");
                return;
            }

            // trigger an un-reconcile if the device is reconciled
            if (selectedNetworkDevice.ExistsInProject == "Reconciled")
            {
                Log.Trace("ExecuteNetworkDeviceResetAddressAsync network device will become unreconciled");
                await ExecuteUnReconcileNetworkAsync();
            }

            try
            {
                // The service takes many addresses, so the single address is wrapped in a
                // one-element array.
                await deviceservice.ResetShortAddressManyDaliNetworkDevicesAsync(networkaddress,
                    deviceaddress, linenumber, new int[] { selectedNetworkDevice.ShortAddress });
            }
            catch (CommandException e)
            {
                await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FailedToResetDeviceAddress, e.Message);
            }

            Log.Trace("Exited (ExecuteNetworkDeviceResetAddressAsync)");
        }


        /// <summary>
        /// Swap two network devices.  At least one of the devices must not be reconciled in the project
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteNetworkDeviceSwapTwoAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteNetworkDeviceSwapTwoAsync)");

            // get our selected items and make sure we have two of them
            if (CheckableNetworkDevices.SelectedItems.Count == 2)
            {
                try
                {
                    // The two addresses are taken in selection order. Any count other than two
                    // does nothing and shows no message.
                    var sa1 = CheckableNetworkDevices.SelectedItems[0].ShortAddress;
                    var sa2 = CheckableNetworkDevices.SelectedItems[1].ShortAddress;

                    await deviceservice.SwapTwoDaliNetworkDeviceAsync(
                        networkaddress, deviceaddress, linenumber,
                        sa1, sa2);
                }
                catch (CommandException e)
                {
                    Log.Error(e);
                    await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FailedToSwap, e.Message);
                }
            }

            Log.Trace("Exited (ExecuteNetworkDeviceSwapTwoAsync)");
        }

        /// <summary>
        /// Cancel the scan of the current network (and line)
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task ExecuteCancelScanNetwork()
        {
            Log.Trace("Entered (ExecuteCancelScanNetwork)");
            try
            {
                // Every exception is logged and swallowed, so a failed cancel never reaches the
                // user.
                await livenetworkservice.StopNetworkScan(networkaddress);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            Log.Trace("Exited (ExecuteCancelScanNetwork)");
        }

        /// <summary>
        /// Remove selected DALI Projected Assets on the selected network
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task ExecuteRemoveDevicesAsync()
        {
            Log.Trace("Entered (ExecuteRemoveDevicesAsync)");

            try
            {
                // Nothing happens when no project device is selected.
                if (CheckableProjectDevices.SelectedItems.Any())
                {
                    // When network devices are also selected, only those are removed, and the
                    // project selection is ignored.
                    if (CheckableNetworkDevices.SelectedItems.Any())
                    {
                        await ExecuteRemoveNetworkDevicesAsync();
                    }
                    else
                    {
                        // If even one selected project device is reconciled, the whole selection
                        // goes to the unreconcile path instead of removal.
                        if (CheckableProjectDevices.SelectedItems.Any(x => x.ExistsOnNetwork.Equals("Reconciled", StringComparison.Ordinal)))
                        {
                            Log.Trace("Device(s) to be removed are reconciled - go to UnReconcile");
                            await ExecuteUnReconcileAsync();
                        }
                        else
                        {
                            Log.Trace("Device(s) to be removed are unreconciled - remove in place");
                            await ExecuteDeleteAsync();
                        }
                    }
                }
            }
            catch (CommandException e)
            {
                Log.Error(e);
                await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_RemoveProjectDeviceCaption, e.Message);
            }

            Log.Trace("Exited (ExecuteRemoveDevicesAsync)");
        }

        /// <summary>
        /// Remove the selected network (not project) devices from the network
        /// </summary>
        private async Task ExecuteRemoveNetworkDevicesAsync()
        {
            Log.Trace("Entered (ExecuteRemoveNetworkDevicesAsync)");

            try
            {
                if (!CheckableNetworkDevices.SelectedItems.Any())
                {
                    Log.Error("No devices to remove in ExecuteRemoveNetworkDevicesAsync");
                    return;
                }

                // verify there are no reconciled devices in our list
                var shortAddresses = CheckableNetworkDevices.SelectedItems.Select(x => x.ShortAddress);
                var sessionId = cgateservice.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);
                // As with factory reset, every address is checked before removal. One reconciled
                // device cancels the whole removal.
                foreach (var address in shortAddresses)
                {
                    var reconciledPath = $"/catalog/line[{linenumber + 1}]/device[*]/channels[shortAddress={address}]/reconciled";

                    var response = await cgateservice.SendDaliGetCommandAsync(sessionId, reconciledPath, CommandPriority.Priority9);
                    var reconciled = !response.Equals("null") && Convert.ToBoolean(response);
                    if (reconciled)
                    {
                        await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_RemoveNetworkDeviceCaption, Networks.Error_Dali_RemoveNetworkDevice_AlreadyReconciled);
                        return;
                    }
                }

                await deviceservice.RemoveManyDaliNetworkDevicesAsync(networkaddress, deviceaddress, linenumber, shortAddresses);
            }
            catch (CommandException e)
            {
                Log.Error(e);
                await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_RemoveNetworkDeviceCaption, e.Message);
            }
            finally
            {
                Log.Trace("Exited (ExecuteRemoveNetworkDevicesAsync)");
            }
        }

        /// <summary>
        /// Set the DALI devices on the current line to the project
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task ExecuteExtractAllAsync()
        {
            // Passing false skips the empty-channel gap confirmation for a whole-line extract.
            await ExecuteExtractSpecifiedDevicesAsync(NetworkDevices, false);
        }

        /// <summary>
        /// Set the selected DALI devices on the current line to the project
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task ExecuteExtractSelectedAsync()
        {
            await ExecuteExtractSpecifiedDevicesAsync(CheckableNetworkDevices.SelectedItems, true);
        }


        /// <summary>
        /// Whether a project device is a single channel or multi device
        /// </summary>
        internal static bool IsSingleChannelOrMultiDevice(DaliDeviceRowModel x) => x.DeviceType == DaliProjectDeviceType.SingleChannel || x.DeviceType == DaliProjectDeviceType.MultiDevice;

        /// <summary>
        /// Scan for devices already extracted on the line and reload the project devices
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task RefreshAlreadyExtractedDevicesAsync()
        {
            // The already-extracted scan runs before the reload, so the project rows come from the
            // line's updated state.
            await livenetworkservice.StartDaliNetworkAlreadyExtractedScan(networkaddress, deviceaddress, linenumber);

            var devices = await deviceservice.GetDaliDevicesAsync(networkaddress, deviceaddress, linenumber);
            var rows = devices.Select(x => DaliDeviceRowModelFactory.Create(x, networkaddress, deviceaddress, linenumber));
            // Edit applies the clear and the add as one change set, so observers never see the
            // list empty in between.
            projectslist.Edit(c =>
                              {
                                  c.Clear();
                                  c.AddRange(rows);
                              });
            // Network status and the cache are refreshed only after the project rows are replaced.
            await networkservice.GetNetworkStatusAsync(networkaddress);
            await networkservice.PreLoadCacheForNetworkAsync(networkaddress);
        }

        /// <summary>
        /// Add or replace all the live network devices of the scanned line
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task ReplaceAllLiveNetworkDevicesAsync()
        {
            await livenetworkservice.TryAddOrReplaceAllDaliLiveNetworkDevices(LiveDaliNetwork);
        }

        /// <summary>
        /// Tell the user that no device is selected to identify
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task ShowIdentifyUnselectedErrorAsync()
        {
            await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_IdentifyUnselected, string.Empty);
        }

        /// <summary>
        /// Stop identifying the currently identified device
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task ExecuteStopIdentifyAsync()
        {
            try
            {
                // grab the project name and our targetid
                var projectname = projectservice.CurrentProject.Name;
                // For example, project "Site", network 254 and unit 1 give "//Site/254/p/1".
                var targetid = $"//{projectname}/{networkaddress}/p/{deviceaddress}";

                // stop the identify on all the lamps on the current line
                await cgateservice.SendDaliWinkOffCommandAsync(targetid, DaliConstants.ToDaliLineEnum(linenumber), DaliConstants.DaliExecMode.AUTO, CommandPriority.Priority3);
                // The identify state is cleared only after the wink-off command succeeds. After a
                // CommandException both values keep their old state.
                lastidentifiedshortaddress = null;
                lastidentifiedtime =null;

            }
            catch (CommandException e)
            {
                Log.Error(e, "Error (ExecuteStopIdentifyAsync)");
                // Observable.Start with an async lambda yields a Task inside an observable. The
                // outer await gets that Task on the dispatcher, and the inner await waits for the
                // dialog itself.
                await await Observable.Start(async () => await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_StopIdentify, string.Empty), this.schedulerservice.Dispatcher);
            }
        }

        /// <summary>
        /// Start a full scan of the current line, unless the unit is still factory default
        /// </summary>
        /// <returns>Nothing</returns>
        private async Task ExecuteFullScanAsync()
        {
            var targetid = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
            // A factory-default unit gets only a warning dialog and no scan is started.
            var isfactorydefault = await cgateservice.TryGetIdIsFactoryDefaultAsync(targetid);

            if (isfactorydefault)
            {
                Log.Info("(ExecuteFullScanAsync) is factory default. skipping scan.");
                // The warning is raised on the dispatcher. The double await waits until the dialog
                // is closed before returning.
                await await Observable.Start(async () => await dialogservice.ShowWarningDialogAsync(Networks.DaliDeviceWorkspace_FullScan, Networks.Confirmation_Dali_FullScanNotRequiredMessage), this.schedulerservice.Dispatcher);
                return;
            }

            await livenetworkservice.StartDaliNetworkFullScan(networkaddress, deviceaddress, linenumber);
        }

        #endregion //Asynchronous Execution Methods
    }
}
