/*
 * Command handlers for a DALI line view model that readdress, replace and reconcile devices by
 * pairing a selected network device or project channel. Each handler logs entry and exit and takes
 * the single checked item. It packs addresses into SecondaryWindowArgs, awaits
 * Interactions.DisplaySecondaryWindow, then acts on the returned value and runs Refresh. Failures
 * are shown through dialogservice rather than rethrown. Reconcile first stops a recent identify on
 * the same short address, then opens the network through ExecuteOpenNetworkAndScanType before
 * calling the device service.
 */
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public partial class DaliLineViewModel
{
    
    /// <summary>
    /// Readdresses the single checked network device. The window gets the device's short address as
    /// the source, and a confirmed int result is passed on alongside that source address.
    /// </summary>
    private async Task ExecuteNetworkDeviceReaddressOneAsync(CancellationToken ct = default)
    {
        Log.Trace("Entered (ExecuteNetworkDeviceReaddressOneAsync)");

        try
        {
            if (this.CheckableNetworkDevices.SingleItem is { } checkedNetworkDevice)
            {
                // Only devices whose ExistsInProject text equals "Reconciled" are readdressed
                // after the window closes; for any other value a confirmed window leads to no
                // further call.
                bool existsInProject = checkedNetworkDevice.ExistsInProject == "Reconciled";
                int fromshortaddress = checkedNetworkDevice.ShortAddress;
                
                var args = new SecondaryWindowArgs(SecondaryWindow.DaliNetworkDeviceReaddress, networkaddress, deviceaddress, linenumber, NetworkDevices, fromshortaddress);
                var response = await Interactions.DisplaySecondaryWindow.Handle(args);

                // The pattern accepts only a two-element tuple whose first item is a true bool and
                // whose second is an int. For example, (true, 12) continues with value 12, while
                // (false, 12), null or a bare bool fall through without action.
                if (response is ITuple { Length: 2 } tuple
                    && tuple[0] is bool result
                    && tuple[1] is int value && result)
                {
                    if (existsInProject)
                    {
                        await ExecuteNetworkDeviceReaddressOneAsync_ReconciledProjectDevice(fromshortaddress, value);
                        // Refresh runs only after the readdress call returns; if that call throws
                        // a CommandException, the catch shows the error and Refresh is skipped.
                        await Refresh.Execute();
                    }
                }
            }
            else
            {
                Log.Error("No selected network device found");
            }
        }
        catch (CommandException ex)
        {
            await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FailedToReaddress, ex.Message);
        }

        Log.Trace("Exited (ExecuteNetworkDeviceReaddressOneAsync)");
    }
    
    private async Task ExecuteNetworkDeviceReplaceAsync(CancellationToken ct = default)
    {
        Log.Trace("Entered (ExecuteNetworkDeviceReplaceAsync)");

        try
        {
            // Only a single checked device flagged IsMissing opens the replace window, which
            // receives that device's short address.
            if (this.CheckableNetworkDevices.SingleItem is { IsMissing: true } checkedNetworkDevice)
            {
                var args = new SecondaryWindowArgs(SecondaryWindow.DaliNetworkDeviceReplace, networkaddress, deviceaddress, linenumber, NetworkDevices, checkedNetworkDevice.ShortAddress);
                var response = await Interactions.DisplaySecondaryWindow.Handle(args);

                if (response is ITuple { Length: 2 } tuple
                    && tuple[0] is bool result
                    && tuple[1] is int value && result)
                {
                }
            }
            else
            {
                Log.Error("No viable selected network device found");
            }
        }
        catch (CommandException ex)
        {
            await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FailedToReplace, ex.Message);
        }
        Log.Trace("Exited (ExecuteNetworkDeviceReplaceAsync)");
    }

    
    /// <summary>
    /// Readdresses the single selected project channel through a secondary window that receives the
    /// project name and the channel's device index, channel index, short address and object id.
    /// </summary>
    private async Task ExecuteProjectDeviceReaddressOneAsync(CancellationToken ct = default)
    {
        Log.Trace("Entered (ExecuteProjectDeviceReaddressOneAsync)");

        try
        {
            if (this.SelectedProjectChannelSingleItem is not { } checkedChannel)
            {
                Log.Error("No selected project device found");
                return;
            }

            int deviceindex = checkedChannel.DeviceIndex.Value;
            int channelindex = checkedChannel.ChannelIndex.Value;
            // A channel without a short address is carried as -1.
            int shortaddress = checkedChannel.ShortAddress ?? -1;
            int objectid = checkedChannel.ObjectId.Value;

            // Device and channel indices must be at least 1, and the object id must not be
            // negative; any other channel is rejected before the window opens.
            bool properlyConfigured =
                deviceindex >= 1 &&
                channelindex >= 1 &&
                shortaddress >= -1 &&
                objectid >= 0;

            if (!properlyConfigured)
            {
                Log.Error("Project device not in valid state");
                return;
            }
            
            var projectname = projectservice.CurrentProject.Name;
            var args = new SecondaryWindowArgs(SecondaryWindow.DaliProjectDeviceReaddress, projectname, networkaddress, deviceaddress, ProjectDevices, linenumber, shortaddress, objectid, deviceindex, channelindex);
            var response = await Interactions.DisplaySecondaryWindow.Handle(args);

            // Unlike the network-device handlers, this window returns a bare bool, and only true
            // triggers Refresh.
            if (response is bool result && result)
            {
                await Refresh.Execute();
            }
        }
        catch (CommandException ex)
        {
            await dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FailedToReaddress, ex.Message);
        }
        finally
        {
            Log.Trace("Exited (ExecuteProjectDeviceReaddressOneAsync)");
        }
    }
    
    /// <summary>
    /// Pairs the selected project channel with the checked network device by passing the channel's
    /// indices and object id, together with the network device's short address, to the device
    /// service.
    /// </summary>
    private async Task ExecuteReconcileAsync()
    {
        Log.Trace("Entered (ExecuteReconcileAsync)");

        try
        {
            var projectname = projectservice.CurrentProject.Name;
            var checkedChannel = SelectedProjectChannelSingleItem;
            var checkedNetworkDevice = CheckableNetworkDevices.SingleItem;
            // A missing selection throws ArgumentNullException, which the catch-all below turns
            // into an error dialog with an empty detail message.
            if (checkedChannel is null)
                throw new ArgumentNullException(nameof(checkedChannel));
            if (checkedNetworkDevice is null)
                throw new ArgumentNullException(nameof(checkedNetworkDevice));

            int deviceindex = checkedChannel.DeviceIndex.Value;
            int channelindex = checkedChannel.ChannelIndex.Value;
            int objectid = checkedChannel.ObjectId.Value;
            int shortaddress = checkedNetworkDevice.ShortAddress;
            
            // Time since the last identify, or null if none has been recorded.
            var elapsed = this.lastidentifiedtime is { } value
                ? DateTime.Now - value
                : (TimeSpan?) null;

            // For example, an identify 12 seconds ago on the same short address counts as just
            // used and is stopped before reconciling. At 30 seconds or more, or on another
            // address, it is left running.
            bool justused = elapsed is {TotalSeconds: <30};
            if (this.lastidentifiedshortaddress == shortaddress && justused)
            {
                await ExecuteStopIdentifyAsync();
            }
            
            // Only the network-opening step has an effect here, since the scan function passed
            // does nothing.
            await ExecuteOpenNetworkAndScanType(async () => await Task.CompletedTask);
            await deviceservice.ReconcileDaliDevice(networkaddress, deviceaddress, projectname, deviceindex, channelindex, linenumber, shortaddress, objectid);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        
            // The dialog detail depends on the exception type: a reconcile failure shows its
            // Message, a command failure shows the server's reply, and anything else shows an
            // empty string.
            var casemessage = ex switch
            {
                ReconcileException reconcileException => reconcileException.Message,
                CommandException commandException => commandException.ServerMessage,
                _ => ""
            };
        
            await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_Reconcile, casemessage);
        }
        finally
        {
            Log.Trace("Exited ExecuteReconcileAsync");
        }

        // Refresh sits outside the try, so it runs after both success and a caught failure.
        await Refresh.Execute();
    }
    
    /// <summary>
    /// Opens the network if it is closed, then runs the given scan function on the scheduler
    /// service's thread pool.
    /// </summary>
    private async Task ExecuteOpenNetworkAndScanType(Func<Task> scanTypeFunc, CancellationToken ct = default)
    {
        Log.Trace("Entered (ExecuteOpenNetworkAndScanType)");

        // A closed network is opened first; a failure to open is only logged.
        if (networkservice.LookupNetwork(networkaddress)?.InterfaceState == NetworkInterfaceState.CLOSED)
        {
            try
            {
                await networkservice.OpenNetworkAsync(networkaddress);
                // The delay is skipped when the network was already open or when the lookup
                // returned null, because null never equals CLOSED.
                await Task.Delay(OPEN_SCAN_DELAY);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in ExecuteOpenNetworkAndScanType");
            }
        }

        var scan = Observable.Start(
            async () =>
            {
                await scanTypeFunc();
            },
            schedulerservice.ThreadPool);

        await scan;
        
        Log.Trace("Exited (ExecuteOpenNetworkAndScanType)");
    }
}
