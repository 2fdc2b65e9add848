using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.ViewModels
{
    // ExecuteConfirmChannelDimmingMode, taken unchanged from CBusDevicesViewModel.12.cs, which is a
    // piece of another version and is left out of the build; CBusDevicesViewModel.2.cs binds it.
    public partial class CBusDevicesViewModel
    {
        private async Task ExecuteConfirmChannelDimmingMode()
        {
            Log.Info("Entered ExecuteConfirmChannelDimmingMode");

            try
            {
                // Set before the dialog opens and cleared in finally, so the command re-enables
                // even if the dialog throws.
                ConfirmChannelDimmingModeInProgress = true;

                var secondarydialogargs = new SecondaryWindowArgs(SecondaryWindow.ConfirmChannelDimmingMode, new object[] { networkaddress, SelectedNetworkDevice });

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
    }
}
