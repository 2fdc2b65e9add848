/*
 * Runs three device-list commands as async handlers that share view-model state:
 * ConfirmChannelDimmingModeInProgress and ReaddressingInProgress flag the running work, and
 * ReaddressCompleted is the callback that ends a readdress. The dimming-mode handler opens a
 * secondary window through Interactions and reports any exception in an error dialog. The two
 * readdress handlers mirror each other: one starts from the selected project device and searches
 * partially matched network devices, the other starts from the selected network device and
 * searches project devices. Both readdress directly when one candidate remains and ask the user in
 * MatchedUnitsWindow only when there are several.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.ViewModels
{
    // Members moved from CBusDevicesViewModel.OtherVersion.cs, a piece of another version of this
    // class that is left out of the build (its constructor and commands are bound nowhere). These
    // three are the ones CBusDevicesViewModel.Activation.cs binds: ConfirmChannelDimmingMode,
    // ReaddressToMatchNetwork (ExecuteReaddressAsync) and ReaddressToMatchProject
    // (ExecuteViewMatchedUnitsAsync).
    public partial class CBusDevicesViewModel
    {
        /// <summary>
        /// The in-progress flag is reset in finally, so it clears even when the window or the error
        /// dialog fails.
        /// </summary>
        private async Task ExecuteConfirmChannelDimmingMode()
        {
            Log.Info("Entered ExecuteConfirmChannelDimmingMode");

            try
            {
                ConfirmChannelDimmingModeInProgress = true;

                // The secondary window gets the network address and the selected network device as
                // its arguments, in that order.
                var secondarydialogargs = new SecondaryWindowArgs(SecondaryWindow.ConfirmChannelDimmingMode, new object[] { networkaddress, SelectedNetworkDevice });

                // Awaited, so the flag stays set until the interaction handler has finished.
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

        private async Task ExecuteReaddressAsync()
        {
            try
            {
                ReaddressingInProgress = true;
                // ReaddressCompleted is passed to the view model as its completion callback.
                ReaddressUnitViewModel viewModel = new(networkaddress, this.SelectedProjectDevice, ReaddressCompleted);
                // The window is built up front but shown only when several candidates remain.
                MatchedUnitsWindow window = new()
                {
                    ViewModel = viewModel,
                    Owner = Window.GetWindow(Application.Current.MainWindow)
                };

                // Candidates already at the project device's address are dropped; the query is
                // lazy and is run again by Any, Count and ElementAt.
                IEnumerable<CBusNetworkDeviceRowModel> partiallyMatchedNetworkDevices = GetPartiallyMatchedNetworkDevice(SelectedProjectDevice).Where(x => x.Address != SelectedProjectDevice.Address);

                if (partiallyMatchedNetworkDevices.Any())
                {
                    if (partiallyMatchedNetworkDevices.Count() == 1)
                    {
                        // With a single candidate its address is chosen and Readdress runs at
                        // once, with no dialog.
                        viewModel.SelectedAddress = partiallyMatchedNetworkDevices.ElementAt(0).Address;
                        await viewModel.Readdress.Execute();
                    }
                    else
                    {
                        viewModel.UpdateMatchedNetworkDevices(partiallyMatchedNetworkDevices);
                        bool? windowresult = window.ShowDialog();

                        // Only when the readdress is still flagged and the dialog result counts as
                        // a cancel is it ended as unsuccessful.
                        if (ReaddressingInProgress && HasUserCancelled(windowresult))
                        {
                            ReaddressCompleted(false);
                        }
                    }
                }
                else
                {
                    // No candidate at another address, so the readdress ends as unsuccessful at
                    // once.
                    ReaddressCompleted(false);
                }
            }
            catch (Exception e)
            {
                // Any failure ends the readdress as unsuccessful and shows a fixed error text
                // rather than the exception's message.
                Log.Error(e.Message);
                ReaddressCompleted(false);
                await dialogservice.ShowErrorDialogAsync(Language.Common.Error, Language.Projects.Error_UnableToReaddressToMatchNetwork);
            }
        }

        private async Task ExecuteViewMatchedUnitsAsync()
        {
            // The network-side counterpart of ExecuteReaddressAsync: the selected network device
            // is matched against project devices, with the same cases for none, one and several
            // candidates.
            ReaddressingInProgress = true;
            ReaddressUnitViewModel viewModel = new(networkaddress, this.SelectedNetworkDevice, ReaddressCompleted);
            MatchedUnitsWindow window = new()
            {
                ViewModel = viewModel,
                Owner = Window.GetWindow(Application.Current.MainWindow)
            };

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
    }
}
