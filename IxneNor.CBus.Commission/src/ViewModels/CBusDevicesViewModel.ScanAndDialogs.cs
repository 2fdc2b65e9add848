#pragma warning disable 8618

namespace IxneNor.CBus.Commission.ViewModels
{
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;
    using Core;
    using Language;
    using ReactiveUI;
    using Services;
    using IxneNor.CBus.Services;
    using CBus.CGate.CommandApi;
    using Models;
    using NLog;

    public partial class CBusDevicesViewModel : BaseViewModel
    {
        public enum NetworkStatusEnum
        {
            Closed,
            Opening,
            Open,
            Scanning,
            Unravelling,
            Scanned,
            Access,
            NotAccess
        }

#if OTHER_VERSION
        // A repeat of the copy that builds, in CBusDevicesViewModel.cs.
        private enum PropertyEditorSource
        {
            None,
            Project,
            Network
        }
#endif

        /// <summary>
        /// Run Scan on background Thread
        /// </summary>
        private async Task ExecuteScanAsync(CancellationToken ct)
        {
            this.Log.Trace("Entered (ExecuteScanAsync)");

            foreach (var projectDevice in this.ProjectDevices)
            {
                // Resets every project device before the scan starts, so no match result from an
                // earlier scan carries over.
                projectDevice.MatchStatus = CBusDeviceMatchStatus.UNKNOWN;
            }

            // Observable.Start hands back the scan's task; the second await waits for the scan.
            await await Observable.Start(() => this.OpenAndScanNetworkAsync(), this.schedulerservice.ThreadPool);

            this.Log.Trace("Exited (ExecuteScanAsync)");
        }

        internal async Task ProcessNewunit(int networkaddress)
        {
            try
            {
                var devices = await this.deviceservice.GetDevicesAsync(networkaddress);
                // Exact, case-sensitive match, so only units still carrying the factory-default
                // name are renamed.
                var newunits = devices.Where(x => x.DeviceName.Equals("NEWUNIT"));
                if (newunits.Any())
                {
                    var counter = 0;
                    foreach (var newunit in newunits)
                    {
                        await this.MigrateExistingDeviceName(newunit.CatalogNumber, newunit.TagName, newunit.TagName, newunit.Address);
                        counter += 1;
                        // Refreshes the list after every tenth rename; with 25 new units it
                        // refreshes after units 10 and 20, and once more after the loop.
                        if (counter % 10 == 0)
                        {
                            await await Observable.Start(() => this.ExecuteRefreshAsync(), this.schedulerservice.Dispatcher);
                        }
                    }
                    // The final refresh covers the remainder that the every-tenth check skipped.
                    await await Observable.Start(() => this.ExecuteRefreshAsync(), this.schedulerservice.Dispatcher);

                }
            }
            catch (CommandException e)
            {
                // Caught before the general Exception so the server code and message get logged.
                this.Log.Error(e, $"Command Status Code: {e.ServerCode}, Message: {e.ServerMessage}");
            }
            catch (Exception e)
            {
                this.Log.Error(e);
            }
            finally
            {
                // Cleared on success and on any failure, so the add-device state cannot stay
                // stuck.
                this.IsAddDeviceinProgress = false;
            }
        }

        /// <summary>
        /// Shows a dialog that warns the user of devices with duplicate group addresses
        /// </summary>
        private async Task ShowDuplicateDeviceDialogAsync()
        {
            this.Log.Trace("Entered (ShowDuplicateDeviceDialogAsync)");

            var ln = this.livenetworkservice.LookupLiveNetwork(this.networkaddress);

            if (ln != null)
            {
                // Cleared before the prompt, so it is not shown again for this network whether the
                // user confirms or cancels. If no live network is found, the dialog still appears.
                ln.ShowDuplicateDeviceConfirmation = false;
            }


            var result = await this.dialogservice.ShowConfirmationDialogAsync(
                Networks.Confirmation_DuplicateAddressesFoundCaption,
                Networks.Confirmation_DuplicateAddressesFoundMessage,
                DialogButton.OKCancel);

            // A null result or No leaves the network untouched.
            if (result != null
                && result.Reason == DialogReason.Yes)
            {
                await this.UnravelNetwork.Execute();
            }

            this.Log.Trace("Exited (ShowDuplicateDeviceDialogAsync)");
        }

        /// <summary>
        /// Shows the unravel dialog.
        /// </summary>
        private async Task ShowUnravelResult()
        {
            this.Log.Trace("Entered (ShowUnravelResult)");

            var ln = this.livenetworkservice.LookupLiveNetwork(this.networkaddress);

            if (ln != null)
            {
                // The window opens only when the live network is found.
                ln.ShowUnravelResult = false;

                var args = new SecondaryWindowArgs(SecondaryWindow.UnravelResult, this.networkaddress);
                await Interactions.DisplaySecondaryWindow.Handle(args);
            }

            this.Log.Trace("Exited (ShowUnravelResult)");
        }
    }
}
