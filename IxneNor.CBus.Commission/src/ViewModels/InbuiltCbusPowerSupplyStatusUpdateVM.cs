using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Services;
using IxneNor.CBus.Language;
using LanguagePropertyEditor = IxneNor.CBus.Language.PropertyEditor;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class InbuiltCbusPowerSupplyStatusUpdateVM : GenericModalWindowVM
    {
        private IDeviceService deviceService;
        public InbuiltCbusPowerSupplyStatusUpdateVM() : base()
        {
            deviceService = Locator.Current.GetService<IDeviceService>();
            WindowTitle = LanguagePropertyEditor.InbuiltCbusPowerSupply;
            WindowCaption = LanguagePropertyEditor.DeviceConfiguration;

            OperationSuccess = false;
            OperationFailed = false;
            OperationCompleted = false;
            SpinnerDisplay = true;

            // WhenAnyValue also emits the current values at once. Completion therefore tracks
            // either flag: success false and failed true gives completed true and the spinner
            // hidden. Updates run on the UI scheduler because the flags change after awaits.
            this.WhenAnyValue(x => x.OperationSuccess, x => x.OperationFailed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(operationResult => {
                OperationCompleted = operationResult.Item1 || operationResult.Item2;
                SpinnerDisplay = !OperationCompleted;
            });
        }

        /// <summary>
        /// Expects at least three items in the order network address, unit address, enable flag.
        /// Each is parsed from ToString(), so strings and boxed values both work, and extra items
        /// are ignored. Every rejection sets the error state before throwing, so the dialog already
        /// shows the generic error.
        /// </summary>
        public async override Task PreWindowLoadExecution(IEnumerable<object> parameters)
        {
            Log.Trace("Entered PreWindowLoadExecution");

            if (parameters == null)
            {
                InvokeErrorState();
                throw new ArgumentNullException(nameof(parameters));
            }
            
            if (parameters.Count() < 3)
            {
                InvokeErrorState();
                throw new ArgumentException(nameof(parameters));
            }
            

            if(!int.TryParse(parameters.ElementAt(0).ToString(), out int networkAddress))
            {
                InvokeErrorState();
                throw new ArgumentException("Network address not available");
            }

            if (!int.TryParse(parameters.ElementAt(1).ToString(), out int unitAddress))
            {
                InvokeErrorState();
                throw new ArgumentException("Unit address not available");
            }

            if (!bool.TryParse(parameters.ElementAt(2).ToString(), out bool enablePowerSupply))
            {
                InvokeErrorState();
                throw new ArgumentException("Inbuilt Power Supply Value not available");
            }

            // Cleared before the work starts, so any failure path leaves the result null.
            ReturnValue = null;
            await UpdatePowerSupply(networkAddress, unitAddress, enablePowerSupply);
            Log.Trace("Exited PreWindowLoadExecution");
        }

        /// <summary>
        /// Method to update the power supply for a device in both live and project.
        /// The operation will try live update first and then project.
        /// </summary>
        /// <param name="networkAddress"></param>
        /// <param name="unitAddress"></param>
        /// <param name="enablePowerSupply"></param>
        /// <returns></returns>
        private async Task UpdatePowerSupply(int networkAddress, int unitAddress, bool enablePowerSupply)
        {
            Log.Trace("Entered UpdatePowerSupply");

            // Update live device with new power supply value and generate enable/disable sync.
            KeyValuePair<bool,bool> powerSupplyLiveDeviceUpdateStatus = await UpdatePowerSupplyInLiveDevice(networkAddress, unitAddress, enablePowerSupply);
            // If the live update fails, the project is never touched. This way the project cannot
            // record a value the device did not accept.
            if (!powerSupplyLiveDeviceUpdateStatus.Key)
            {
                InvokeErrorState();
                return;
            }

            // Update the local device with new power supply value.
            Message = LanguagePropertyEditor.ProjectSettingsUpdatingMessage;

            try
            { 
                // Take the power supply value from live device to update project.
                bool? powerSupplyFromLiveDevice = await deviceService.FetchCbusPowerSupplyFromDevice(networkAddress, unitAddress);

                if (!powerSupplyFromLiveDevice.HasValue)
                {
                    InvokeErrorState(LanguagePropertyEditor.InbuiltPowerSupplyUpdateFailedMessage, LanguagePropertyEditor.CaptionFailedToUpdateTheProject);
                    return;
                }

                bool dbUpdateSuccess = await UpdatePowerSupplyInProjectDevice(networkAddress, unitAddress, powerSupplyFromLiveDevice.Value);
                if (!dbUpdateSuccess)
                {
                    InvokeErrorState(LanguagePropertyEditor.InbuiltPowerSupplyUpdateFailedMessage, LanguagePropertyEditor.CaptionFailedToUpdateTheProject);
                    return;
                }
                // if the update in live device is "inbuilt power supply value is already same", then the success message handled accordingly.
                string textMessage = powerSupplyLiveDeviceUpdateStatus.Value ? (enablePowerSupply ? LanguagePropertyEditor.InbuiltCbusPowerSupplyAlreadyEnabledConfigurationSuccess : LanguagePropertyEditor.InbuiltCbusPowerSupplyAlreadyDisabledConfigurationSuccess)
                                        : LanguagePropertyEditor.InbuiltCbusPowerSupplyConfigurationSuccessMessage;
                InvokeSuccessState(textMessage);
                // Set only after both the live and the project steps succeed.
                ReturnValue = powerSupplyFromLiveDevice.Value;
            }
            catch (PSyncFailedException pex)
            {
                // Only PSyncFailedException is turned into an error state here. Other exceptions
                // from these calls propagate out of PreWindowLoadExecution.
                InvokeErrorState(pex.Message, LanguagePropertyEditor.CaptionFailedToUpdateTheProject);
                return;
            }

            Log.Trace("Exited UpdatePowerSupply");
        }

        /// <summary>
        /// Method to update the power supply in live device.
        /// </summary>
        /// <param name="networkAddress"></param>
        /// <param name="unitAddress"></param>
        /// <param name="enablePowerSupply">In live device, true generates INSTALLATION_PowerSupplyModeSync&lt;ON&gt; sync and false generates INSTALLATION_PowerSupplyModeSync&lt;OFF&gt; sync.</param>
        /// <returns>KeyValuePair&lt;bool, bool&gt;: Bool value indicate operation success or failure, Boolean value indicate any mismatch in the CLF file (already same condition).</returns>
        private async Task<KeyValuePair<bool, bool>> UpdatePowerSupplyInLiveDevice(int networkAddress, int unitAddress, bool enablePowerSupply)
        {
            Log.Trace("Entered UpdatePowerSupplyInLiveDevice");
            // Code 408 counts as success only when its message matches the requested direction,
            // for example "already on" when enabling. Any other CommandException, or a 408 with a
            // different message, leaves updateSuccess false.
            int operationFailedErrorCode = 408;
            bool powerSupplyInLiveDeviceAlreadySame = false;
            bool updateSuccess = false;

            try
            {
                // The trailing true is what separates this live call from the project call, which
                // passes false.
                await deviceService.UpdatePowerSupplyForDevice(networkAddress, unitAddress, enablePowerSupply, true);
                updateSuccess = true;
            }
            catch (CommandException cex)
            {
                if (cex.ServerCode == operationFailedErrorCode)
                {
                    if (enablePowerSupply && cex.ServerMessage.Contains("Power supply is already on."))
                    {
                        Log.Info(cex, cex.ServerMessage);
                        powerSupplyInLiveDeviceAlreadySame = true;
                        updateSuccess = true;
                    }

                    if (!enablePowerSupply && cex.ServerMessage.Contains("Power supply is already off."))
                    {
                        Log.Info(cex, cex.ServerMessage);
                        powerSupplyInLiveDeviceAlreadySame = true;
                        updateSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                updateSuccess = false;
            }

            Log.Trace("Exited UpdatePowerSupplyInLiveDevice");
            // Key is overall success. Value is true only when the device already held the
            // requested state.
            return new KeyValuePair<bool, bool>(updateSuccess, powerSupplyInLiveDeviceAlreadySame);
        }

        /// <summary>
        /// Helper function to update the inbuilt power supply value in project file.
        /// </summary>
        /// <param name="networkAddress"></param>
        /// <param name="unitAddress"></param>
        /// <param name="enablePowerSupply"></param>
        /// <returns></returns>
        private async Task<bool> UpdatePowerSupplyInProjectDevice(int networkAddress, int unitAddress, bool enablePowerSupply)
        {
            Log.Trace("Entered UpdatePowerSupplyInProjectDevice");

            try
            {
                await deviceService.UpdatePowerSupplyForDevice(networkAddress, unitAddress, enablePowerSupply, false);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
            finally
            {
                Log.Trace("Exited UpdatePowerSupplyInProjectDevice");
            }
        }

        /// <summary>
        /// Method to update the view model in error state. 
        /// </summary>
        /// <param name="textMessage"></param>
        /// <param name="captionText"></param>
        private void InvokeErrorState(string textMessage = null,string captionText = null)
        {
            // Setting OperationFailed triggers the subscription that marks completion and hides
            // the spinner. A null or empty message falls back to the generic error text, and a
            // null caption restores DeviceConfiguration.
            IconName = errorIcon;
            OperationSuccess = false;
            OperationFailed = true;
            UpdateMessageDialogCaption(captionText);
            Message = string.IsNullOrEmpty(textMessage) ? LanguagePropertyEditor.InbuiltCbusPowerSupplyConfigurationError : textMessage;
        }

        /// <summary>
        /// Method to update the view model in success state. 
        /// </summary>
        /// <param name="textMessage"></param>
        /// <param name="captionText"></param>
        private void InvokeSuccessState(string textMessage = null, string captionText = null)
        {
            // This mirrors the error state. Success is set true and failure false together, so
            // completion is derived from a consistent pair.
            IconName = successIcon;
            OperationSuccess = true;
            OperationFailed = false;
            UpdateMessageDialogCaption(captionText);
            Message = string.IsNullOrEmpty(textMessage) ? LanguagePropertyEditor.InbuiltCbusPowerSupplyConfigurationSuccessMessage : textMessage;
        }

        /// <summary>
        /// Helper method to update the caption of the dialog.
        /// </summary>
        /// <param name="captionText"></param>
        private void UpdateMessageDialogCaption(string captionText = null)
        {
            WindowCaption = string.IsNullOrEmpty(captionText) ? LanguagePropertyEditor.DeviceConfiguration : captionText;
        }
    }
}
