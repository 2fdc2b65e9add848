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

        // Other versions of ExecuteProjectDeviceReaddressOneAsync and ExecuteNetworkDeviceReaddressOneAsync; the ones built are in
        // DaliLineViewModel.CommandBindings.cs.
#if OTHER_VERSION
        /// <summary>
        /// Readdress one project device with an address
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteProjectDeviceReaddressOneAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteProjectDeviceReaddressOneAsync)");

            // see if we have a short address set up
            if (!Address.ShortAddress.HasValue || Address.ShortAddress.Value < 0 || Address.ShortAddress.Value  >= 64)
            {
                Log.Error("ExecuteProjectDeviceReaddressOneAsync has no short address to set");
                return;
            }

            var shortAddress = Address.ShortAddress.Value;

            // setting the project short address can change the network device in the list, so grab it now
            var selectedProjectDevice = CheckableProjectDevices.SingleItem;
            // Captured before the project selection moves, because that move can change which item
            // SingleItem returns.
            var oldShortAddress = selectedProjectDevice.ShortAddress;

            // setting the project short address may change the selected item index, and the panel won't render the indexed item if we do this before the capture
            await DaliWorkspaceService.TrySetSingleReconciledProjectChannelByShortAddress(shortAddress);
            

            // check to see if we can readdress one of our project devices
            var projectDevice = ProjectChannelsList
                .FirstOrDefault(x => x.ShortAddress.HasValue 
                                     && x.ShortAddress.Value.Equals(oldShortAddress)
                                     && x.ExistsOnNetwork.EqualsOrdinal("Reconciled"));
            // Only a reconciled project channel at the old address is readdressed. Otherwise
            // nothing is sent to the line, but the network selection below still moves to the new
            // address.
            if (projectDevice != null)
            {
                await ExecuteNetworkDeviceReaddressOneAsync_ReconciledProjectDevice(oldShortAddress.Value, shortAddress);
            }
            else
            {
                Log.Error("ExecuteProjectDeviceReaddressOneAsync can't locate the selected project device on the network");
            }

            // The selection follows the device to its new address, so the panel shows the
            // readdressed item.
            DaliWorkspaceService.TrySetSingleNetworkDeviceByShortAddress(shortAddress);

            Log.Trace("Exited (ExecuteProjectDeviceReaddressOneAsync)");
        }

        /// <summary>
        /// Readdress one network device on the scanned line with an address. If the network device is reconciled the project assets will be updated
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteNetworkDeviceReaddressOneAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteNetworkDeviceReaddressOneAsync)");

            // see if we have a short address set up
            if (!Address.ShortAddress.HasValue || Address.ShortAddress.Value < 0 || Address.ShortAddress.Value >= 64)
            {
                Log.Error("ExecuteNetworkDeviceReaddressOneAsync has no short address to set");
                return;
            }

            var shortAddress = Address.ShortAddress.Value;

            // setting the network short address can change the project assets in the list, so grab it now
            var selectedNetworkDevice = CheckableNetworkDevices.SelectedItems.Count == 1 ? CheckableNetworkDevices.SelectedItems[0] : null;
            // This is null unless exactly one network device is selected.
            var oldShortAddress = selectedNetworkDevice?.ShortAddress;
            if (!oldShortAddress.HasValue)
            {
                Log.Error("ExecuteNetworkDeviceReaddressOneAsync needs exactly one selected network device");
                return;
            }

            // setting the network short address may change the selected item index, and the panel won't render the indexed item if we do this before the capture
            DaliWorkspaceService.TrySetSingleReconciledProjectChannelByShortAddress(shortAddress);

            // readdress the device
            await ExecuteNetworkDeviceReaddressOneAsync_ReconciledProjectDevice(oldShortAddress.Value, shortAddress);

            DaliWorkspaceService.TrySetSingleNetworkDeviceByShortAddress(shortAddress);

            Log.Trace("Exited (ExecuteNetworkDeviceReaddressOneAsync))");
        }
#endif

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

        // Another version of ExecuteNetworkDeviceReplaceAsync; the one built is in DaliLineViewModel.CommandBindings.cs.
#if OTHER_VERSION
        /// <summary>
        /// Replace one project device with the selected network device
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Nothing</returns>
        private async Task ExecuteNetworkDeviceReplaceAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteNetworkDeviceReplaceOneAsync)");

            int networkShortAddress;
            bool networkExistsInProject;

            try
            {
                // Zero selected devices also fails this test and aborts.
                if (CheckableNetworkDevices.SelectedItems.Count != 1)
                {
                    Log.Error("ExecuteNetworkDeviceReplaceOneAsync - there is more than one network device selected, aborting");
                    return;
                }

                networkShortAddress = CheckableNetworkDevices.SelectedItems[0].ShortAddress;
                networkExistsInProject = CheckableNetworkDevices.SelectedItems[0].ExistsInProject == "Reconciled";

                // Only unreconciled network devices can replace a project device.
                if (networkExistsInProject)
                {
                    Log.Error("ExecuteNetworkDeviceReplaceOneAsync - this method is not supposed to work on reconciled network devices, aborting");
                    return;
                }

                if (CheckableProjectDevices.SelectedItems.Count != 1)
                {
                    Log.Error("ExecuteNetworkDeviceReplaceOneAsync - there is more than one project device selected, aborting");
                    return;
                }

                // see if we can readdress one of our project devices
                if (CheckableProjectDevices.SelectedItems[0].DeviceType == DaliProjectDeviceType.Channel)
                {
                    // Fluorescent ballasts and devices of undefined gear type take their own
                    // replace path. The match compares the row's short type string with the one
                    // built from the gear type.
                    if (CheckableNetworkDevices.SelectedItems[0].DaliType == DaliConstants.ToShortString(DaliDeviceGearType._0x01_FluorescentLampBallast)
                        || CheckableNetworkDevices.SelectedItems[0].DaliType == DaliConstants.ToShortString(DaliDeviceGearType._0x0C_GearTypeUndefined))
                    {
                        await ExecuteFuorescentDaliDeviceReplace(CheckableNetworkDevices.SelectedItems[0], CheckableProjectDevices.SelectedItems[0], networkShortAddress);
                    }
                    else
                    {
                        await ExecuteDaliDeviceReplaceAsync(CheckableNetworkDevices.SelectedItems[0], CheckableProjectDevices.SelectedItems[0], networkShortAddress);
                    }
                }
                else
                {
                    Log.Error("ExecuteNetworkDeviceReplaceOneAsync - Tried to use this method on a multichannel device, aborting");
                }
            }
            catch (CommandException e)
            {
                Log.Error(e);
                await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FailedToReplaceProjectDevice, e.Message);
            }

            Log.Trace("Exited (ExecuteNetworkDeviceReplaceOneAsync)");
        }
#endif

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
                await livenetworkservice.StopDaliNetworkScan(networkaddress, deviceaddress, linenumber);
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
                            // Another version removed every unreconciled device on the line here; the build removes the
                            // selected devices through ExecuteDeleteAsync (DaliLineViewModel.RefreshDeleteAndReset.cs).
#if OTHER_VERSION
                            // Captured before the service call, which changes the devices on the
                            // line.
                            var removingProjectDevices = CheckableProjectDevices.SelectedItems;
                            // This removes every unreconciled DALI device on the line, not only
                            // the selected ones. Only the rows captured above are logged and
                            // dropped from the project list.
                            await deviceservice.RemoveAllUnReconciledDaliDevicesAsync(networkaddress, deviceaddress, linenumber);
                            removingProjectDevices.ForEach(x => LogDeviceRemovalDetails("Project Device Removed", x.ObjectId, x.DaliType, x.ShortAddress, x.Name, x.GroupMembership));

                            DaliWorkspaceService.RemoveCheckableProjectDevices(removingProjectDevices);
#else
                            await ExecuteDeleteAsync();
#endif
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

        // Another version of ExecuteExtractSpecifiedDevicesAsync; the one built is in DaliLineViewModel.ExtractFiftyFiftyAndIdentify.cs.
#if OTHER_VERSION
        /// <summary>
        /// Extracts the given devices to the project in list order. For single-channel devices
        /// already reconciled, it first asks about layout changes. When extractSingle is true, it
        /// also asks about empty channels between devices.
        /// </summary>
        private async Task ExecuteExtractSpecifiedDevicesAsync(IList<DaliNetworkDeviceRowModel> devices, bool extractSingle)
        {
            Log.Trace("Entered (ExecuteExtractSpecifiedDevicesAsync)");
            bool undoRequested = false;

            try
            {
                foreach (var device in devices)
                {
                    Log.Trace($"Entered processing single device with shortaddress:{device.ShortAddress} device index:{device.DeviceIndex} in ExecuteExtractSpecifiedDevicesAsync");
                    if (device.IsMultiChannelDevice == false && device.ExistsInProject == "Reconciled")
                    {
                        Log.Trace($"Single unreconciled Dali Network Device has been detected");
                        // An Undo returns from the whole method. Devices extracted in earlier
                        // iterations stay extracted.
                        undoRequested = await LayoutHasChangedBetweenDevicesAndAlreadyAskedUser(device.ShortAddress, deviceManager.StartShortAddress) == ExtractDaliDeviceConfirmation.Undo;
                        if (undoRequested)
                        {
                            return;
                        }

                        if (extractSingle && !undoRequested)
                        {
                            undoRequested = await NetworkEmptyChannelsBetweenDevicesExists(device.ShortAddress, device.NumberOfBaseAddresses, deviceManager.StartShortAddress) == ExtractDaliDeviceConfirmation.Undo;
                            if (undoRequested)
                            {
                                return;
                            }
                        }
                    }
                    // This runs for every device that reaches it. Multi-channel and unreconciled
                    // devices are extracted without either confirmation.
                    await deviceservice.ExtractSingleDaliDeviceAsync(networkaddress, deviceaddress, linenumber, device.ShortAddress, device.HsSystemName, device.Name, device.GroupMembership);
                }
            }
            catch (CommandException e)
            {
                Log.Error(e);
                await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_ExtractSelected, e.Message);
            }

            Log.Trace("Exited (ExecuteExtractSpecifiedDevicesAsync)");
        }
#endif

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
