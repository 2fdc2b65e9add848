/*
 * View model for a checkbox-with-button that switches a C-Bus device's built-in power supply on or
 * off. The button is enabled only when the device is a matched project device, its network's scan
 * has completed and the network's calculated current supply is at or below 1800 mA. The button
 * text follows the checkbox, showing Disable when it is checked and Enable when it is not. A click
 * asks for confirmation and may first wait for the device status to be brought up to date. It then
 * opens the control tester window, and a non-null result from that window is recorded as the new
 * enabled state.
 */
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System.Reactive.Linq;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class InbuiltCbusPowerSupplyVM : CheckBoxWithButtonVM
    {
        /// <summary>
        /// Compared with &lt;= in IsPowerSupplyLessThanRequired, so a supply of exactly 1800 mA
        /// still enables the button.
        /// </summary>
        private const int requiredPowerSupplyInMiliAmps = 1800;
        /// <summary>
        /// Null when the edited object is not a CBusDevice, and in that case the button-enable
        /// subscription is never set up.
        /// </summary>
        private CBusDevice? cbusDevice;
        public InbuiltCbusPowerSupplyVM(
                               IPropertyEditorObject peObject,
                                INetworkService ntwrkSvc,
                                ILiveNetworkService lvntwrkSvc,
                                IDeviceService dvsvc,
                                IDialogService dgsvc,
                                ISchedulerService srsvc
                                ) : base(peObject, ntwrkSvc, lvntwrkSvc, dvsvc, dgsvc, srsvc)
        {
            cbusDevice = peObject as CBusDevice;

            if (cbusDevice != null)
            {
                cbusDevice.WhenAnyValue(x => x.IsMatchedProjectDevice)
                .ObserveOn(srsvc.Dispatcher)
                .Subscribe(async (matchedProjectDevice) =>
                {

                    // When the device is not matched, this is false without querying anything. The
                    // synchronous scan check runs before the awaited calculation, so the
                    // calculation is fetched only for scanned networks. For example, with a
                    // completed scan, a supply of 1500 gives true and a supply of 2000 gives
                    // false.
                    ButtonEnableState = matchedProjectDevice ? IsNetworkScannedAndOpened(peObject.NetworkAddress) && await IsPowerSupplyLessThanRequired(peObject.NetworkAddress) : false;
                });
            }

            this.WhenAnyValue(x => x.CheckBoxIsChecked)
           .SubscribeOn(srsvc.Dispatcher)
           .Subscribe((checkSate) =>
           {
               ButtonText = checkSate ? Language.PropertyEditor.Disable : Language.PropertyEditor.Enable;
           });
        }

        protected override async Task ButtonClickActionHandler()
        {
            Log.Trace("Entered ButtonClickActionHandler");

            string caption = string.Format(Language.PropertyEditor.PowerSupplyToggleCaption, ButtonText);
            // Only a Yes reason goes on to toggle the supply; any other dialog outcome leaves
            // everything unchanged.
            var dialogResult = await dialogService.ShowConfirmationDialogAsync(caption, Language.PropertyEditor.PowerSupplyToggleMesageText, DialogButton.Yes);

            if (dialogResult.Reason.Equals(DialogReason.Yes))
            {

                if (cbusDevice!.IsStatusUpdating)
                {
                    // While the device status is updating, the toggle goes ahead only if the
                    // status window reports success.
                    if (!await IsDeviceStatusUpdated(cbusDevice)) return;
                }

                // The tester window receives the network address first and the unit address
                // second.
                SecondaryWindowArgs args = new SecondaryWindowArgs(SecondaryWindow.ControlTester,
                     new List<int> { NetworkAddress, UnitAddress });
                object? returnedReurltArgs = await Interactions.DisplaySecondaryWindow.Handle(args);

                if (returnedReurltArgs != null)
                {
                  // The window's result object is converted to a bool and treated as the supply
                  // state the controller reports.
                  bool isPowerSupplyEnabledByController = Convert.ToBoolean(returnedReurltArgs);

                    // Records the new state in the base DB attributes as "1" or "0" before the
                    // checkbox is updated, and the checkbox change in turn updates ButtonText.
                    propertyEditorObject.InitialDbAttributes[AttribueDetail.BaseDbAttribute][DeviceDbAttribue.SwitchablePowerSupplyEnabled] = isPowerSupplyEnabledByController ? "1" : "0";

                    CheckBoxIsChecked = isPowerSupplyEnabledByController;

                    Log.Trace("Exited ButtonClickActionHandler");
                }
            }
        }

        private bool IsNetworkScannedAndOpened(int networkAddress)
        {
            // A network with no live entry counts as not scanned.
            var liveNetwork = liveNetworkService.LookupLiveNetwork(networkAddress);

            if(liveNetwork != null)
            {
                return liveNetwork.ScanStatus.Equals(NetworkScanStatus.Completed);
            }

            return false;
        }

        private async Task<bool> IsPowerSupplyLessThanRequired(int networkAddress)
        {
            // A null calculation result means the supply is not treated as low, so the button
            // stays disabled.
            var calculationResult = await networkService.GetNetworkCalculations(networkAddress);

            if (calculationResult != null)
            {
                if(calculationResult.CurrentSupply <= requiredPowerSupplyInMiliAmps)return true;
            }
            return false;

        }

        private async Task<bool> IsDeviceStatusUpdated(CBusDevice cbusDevice)
        {
            var args = new SecondaryWindowArgs(SecondaryWindow.TurnOnDeviceStatus,
                    cbusDevice);

            // The status window's result must print as a boolean: bool.TryParse accepts "True" or
            // "False" in any case. A null result, any other text or false all make the caller
            // abandon the toggle.
            object? returnedResultArgs = await Interactions.DisplaySecondaryWindow.Handle(args);

            if (returnedResultArgs == null) return false;

            if (!bool.TryParse(returnedResultArgs.ToString(), out bool result)) return false;

            if (!result) return false;
            
            return true;
        }
    }
}
