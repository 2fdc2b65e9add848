/*
 * Implements three commands for a DALI line view: extracting chosen network devices, opening a
 * fifty-fifty transaction window for the selected project channel, and identifying a device by
 * winking it. Extraction checks scan state and conflicts first. For a multi-device run it then
 * transfers the short-address-to-object-id map, extracts each device, and transfers gateway and
 * line parameters. It always finishes by saving the DALI session and refreshing. All three methods
 * build their commands from the shared projectname, networkaddress, deviceaddress and linenumber
 * values, and refresh the view through the Refresh command.
 */
using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Classes.Extensions;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class DaliLineViewModel : BaseViewModel
    {
        /// <summary>
        /// extractSingle picks the per-device service call, and also decides whether the map
        /// transfer before the loop and the gateway parameter transfer after it happen at all.
        /// </summary>
        private async Task ExecuteExtractSpecifiedDevicesAsync(IList<DaliNetworkDeviceRowModel> devices, bool extractSingle)
        {
            Log.Trace("Entered ExecuteExtractSpecifiedDevicesAsync");

            var checkedDevices = devices.ToList();
            // An empty list is rejected only for a single extraction. With extractSingle false, an
            // empty list still runs the map transfer, the gateway transfer, the session save and
            // the refresh.
            if(checkedDevices.Count == 0 & extractSingle)
            {
                Log.Error("ExecuteExtractSpecifiedDevicesAsync no network devices");
                return;
            }

            if(NetworkStatus != NetworkStatusEnum.Scanned)
            {
                Log.Error("ExecuteExtractSpecifiedDevicesAsync network not scanned");
                await dialogservice.ShowErrorDialogAsync(Language.Networks.Error_Dali_InvalidFullScanState, Language.Networks.Error_Dali_InvalidFullScanStateMessage);
                return;
            }

            if (FullScanSuccess == false)
            {
                Log.Error("ExecuteExtractSpecifiedDevicesAsync no full scan");
                await dialogservice.ShowErrorDialogAsync(Language.Networks.Error_Dali_InvalidFullScanState, Language.Networks.Error_Dali_InvalidFullScanStateMessage);
                return;
            }

            // Every device is checked for a conflict before any is extracted, so one duplicate
            // address aborts the whole run with nothing written.
            foreach (var device in checkedDevices)
            {
                if(device.IsConflicting)
                {
                    Log.Error($"Failed to extract Duplicate device: {device.ShortAddress}");
                    await dialogservice.ShowErrorDialogAsync(Language.Common.Error, string.Format(Language.Networks.Error_Dali_UnableToExtract_DuplicateNetworkDevice, device.ShortAddress));

                    return;
                }
            }

            if(extractSingle == false)
            {
                try
                {
                    // A failure here is reported but does not stop the run; device extraction
                    // still goes ahead.
                    await deviceservice.TransferDaliLineSaToOidMapAsync(projectname, networkaddress, deviceaddress, linenumber);
                }
                catch (Exception ex)
                {
                    var message = Language.Networks.Error_Dali_FailedToExtractDaliGatewayParams;
                    Log.Error(ex, $"ExecuteExtractSpecifiedDevicesAsync {message}");
                    await dialogservice.ShowErrorDialogAsync(message, ex.Message);
                }
            }

            var cancelled = false;
            foreach (var device in checkedDevices)
            {
                try
                {
                    // ObjectId is held as text. A value such as "12" parses to 12, while an empty
                    // or non-numeric value goes to the else branch.
                    if(int.TryParse(device.ObjectId, out var objectId))
                    {
                        if(extractSingle)
                        {
                            await deviceservice.ExtractSingleDaliNetworkDeviceAsync(projectname, networkaddress, deviceaddress, linenumber, objectId, device.ShortAddress, device.DeviceType);
                        } else
                        {
                            await deviceservice.ExtractUnconditionallyDaliNetworkDeviceAsync(projectname, networkaddress, deviceaddress, linenumber, objectId, device.ShortAddress, device.DeviceType);
                        }
                    }
                    else
                    {
                        Log.Error($"{nameof(ExecuteExtractSpecifiedDevicesAsync)} network device ({device.ShortAddress}) does not have object id");
                        // The exception is raised on purpose so that the catch below handles it.
                        // The user then gets the same continue-or-stop choice as for a service
                        // failure.
                        throw new NotSupportedException(string.Format(Language.Networks.Error_Dali_UnableToExtract_InvalidNetworkDevice, device.ShortAddress));
                    }
                }
                catch (Exception ex)
                {
                    var message = string.Format(Language.Networks.Error_Dali_FailedToExtractDaliDevice, device?.ShortAddress ?? -1);
                    Log.Error(ex, $"ExecuteExtractSpecifiedDevicesAsync {message}");
                    var continueExtract = await dialogservice.ShowErrorWithContinueDialogAsync(message, ex.Message);
                    // Declining the continue dialog sets cancelled and leaves the loop. This skips
                    // this device's refresh and the later gateway parameter transfer.
                    cancelled = !continueExtract;
                    if (cancelled)
                    {
                        break;
                    }
                }

                // Refresh runs after every device, including one that failed when the user chose
                // to continue.
                await Refresh.Execute();
            }

            // Gateway and line parameters are sent only when every device was processed without
            // cancellation, and only for a multi-device extraction.
            if((cancelled == false) && (extractSingle == false))
            {
                try
                {
                    await deviceservice.TransferDaliExtParamsGatewayAndSingleLineAsync(projectname, networkaddress, deviceaddress, linenumber);
                }
                catch (Exception ex)
                {
                    var message = Language.Networks.Error_Dali_FailedToExtractDaliGatewayParams;
                    Log.Error(ex, $"ExecuteExtractSpecifiedDevicesAsync {message}");
                    await dialogservice.ShowErrorDialogAsync(message, ex.Message);
                }
            }

            // The session save runs even after a cancelled run, so devices extracted before the
            // stop are still saved.
            await cgateservice.TrySendSaveDaliSession(projectname, networkaddress, deviceaddress);

            await Refresh.Execute();

            Log.Trace("Exited ExecuteExtractSpecifiedDevicesAsync");
        }

        private async Task ExecuteFiftyFiftyTransactionAsync()
        {
            Log.Trace("Entered (ExecuteFiftyFiftyTransactionAsync)");

            var checkedChannel = SelectedProjectChannelSingleItem;

            if (checkedChannel == null)
            {
                Log.Error($"checkedChannel == null in ExecuteFiftyFiftyTransactionAsync");
                return;
            }

            // Only single-channel and multi-channel entries yield a unit type. The other kinds
            // throw, and nothing in this method catches those exceptions.
            var deviceType = checkedChannel.DeviceType switch
            {
                DaliProjectDeviceType.SingleChannel => checkedChannel.UnitType,
                DaliProjectDeviceType.MultiChannel => checkedChannel.UnitType,
                DaliProjectDeviceType.SingleDeviceWithChannel => throw new NotImplementedException(),
                DaliProjectDeviceType.MultiDevice => throw new NotSupportedException(),
                _ => throw new NotImplementedException(),
            };

            if (deviceType == null)
            {
                Log.Error($"deviceType == null in ExecuteFiftyFiftyTransactionAsync");
                return;
            }

            // Rows already marked "Reconciled" and rows whose unit type
            // AllowedFiftyFiftyProjectDeviceTypes rejects are left out of the candidates.
            var projectChannels = ProjectChannelsList.Where(x => x.ExistsOnNetwork != "Reconciled" && AllowedFiftyFiftyProjectDeviceTypes(x.UnitType));
            var projectChannelArray = projectChannels.Select(x => new DaliFiftyReconcileProjectDeviceRowModel(x)).ToArray();

            // A match needs the unit type, device index and channel index all to be equal (every row
            // here is on this line).
            var rotateIndex = Array.FindIndex(projectChannelArray, x => x.DeviceType == deviceType && x.DeviceIndex == checkedChannel.DeviceIndex && x.ChannelIndex == checkedChannel.ChannelIndex);
            if (rotateIndex < 0)
            {
                Log.Error($"rotateIndex < 0 in ExecuteFiftyFiftyTransactionAsync");
                return;
            }

            // The candidate array is rotated by the index of the selected channel's matching row
            // before it is passed to the secondary window.
            var rotatedProjectArray = projectChannelArray.Rotate(rotateIndex);
            var projectname = projectservice.CurrentProject.Name;

            var param = new SecondaryWindowArgs(SecondaryWindow.FiftyFiftyTransaction, rotatedProjectArray, networkaddress, linenumber, deviceaddress, projectname);

            var result = await Interactions.DisplaySecondaryWindow.Handle(param);

            // The view refreshes only when the window returns a boolean true; a null or
            // non-boolean result skips the refresh.
            if (result is bool resultValue && resultValue == true)
            {
                await Refresh.Execute();
            }

            Log.Trace("Exited (ExecuteFiftyFiftyTransactionAsync)");
        }

        private async Task ExecuteIdentifyAsync()
        {
            Log.Trace($"Entered (ExecuteIdentifyAsync)");

            var projectname = projectservice.CurrentProject.Name;
            // For example, project "P", network 254 and device 1 give "//P/254/p/1".
            var path = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
            var checkedShortAddress = CheckableNetworkDevices.SingleItem;
            if (checkedShortAddress == null)
            {
                Log.Error($"ExecuteIdentifyAsync network device not selected");
                // The error dialog is started on the dispatcher scheduler rather than called
                // directly.
                await Observable.Start(async () =>
                {
                    await dialogservice.ShowErrorDialogAsync(Language.Networks.Error_Dali_IdentifyUnselected, string.Empty);
                    return;
                }, schedulerservice.Dispatcher);
                return;
            }

            // A wink-off is sent first, then a wink-on for the selected short address with 30 as
            // an argument. Both use System priority on the same line.
            try
            {
                // Device to flash LED Off
                await cgateservice.SendDaliWinkOffCommandAsync(path, DaliConstants.ToDaliLineEnum(linenumber), DaliConstants.DaliExecMode.AUTO, CGate.CommandApi.CommandPriority.System);

                // Device to flash LED On
                await cgateservice.SendDaliWinkOnCommandAsync(path, DaliConstants.ToDaliLineEnum(linenumber), DaliConstants.DaliExecMode.AUTO, checkedShortAddress.ShortAddress.ToString(), 30, CGate.CommandApi.CommandPriority.System);

                // These are recorded only after both commands succeed, so a failed identify leaves
                // the previous values in place.
                lastidentifiedshortaddress = checkedShortAddress.ShortAddress;
                lastidentifiedtime = DateTime.Now;
            }
            catch (CGate.CommandApi.CommandException ce)
            {
                Log.Error(ce, "Error (ExecuteIdentifyAsync)");
                await Observable.Start(async () =>
                {
                    await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, ce.Message);
                    return;
                }, schedulerservice.Dispatcher);
            }
            finally
            {
                Log.Trace($"Exited (ExecuteIdentifyAsync)");
            }
        }
    }
}
