/*
 * Runs the dialog that converts one project device to a different unit type. The constructor
 * resolves its services, copies the device's name and catalogue, and derives the target unit type,
 * catalogue and description from the device's current unit type. The ConvertUnit command sets
 * DialogResult to true and asks the device service to convert the unit. If that fails, it offers a
 * confirmation dialog. If it succeeds, it may rename the device. It then reports through the
 * completion callback. The window-closed command reports only when DialogResult is not true, so
 * closing the window after a conversion has started does not invoke the callback a second time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ConvertUnitViewModel : ValidatableViewModel
    {
        private readonly IDeviceService deviceservice;
        private readonly IDialogService dialogservice;
        private CBusDeviceRowModel selectedprojectdevice;
        private Action<bool> convertunitcompletedcallback;
        private int networkaddress;
        private bool isconverttodeviceisselected;
        private string selectedDeviceName;
        private string selectedCatalogue;
        private string convertedDeviceCatalogue;
        private string convertedDeviceUnitType;
        private string convertedDeviceDescription;
        private bool? dialogresult;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ConvertUnit
        {
            get;
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ConvertUnitWindowClosed
        {
            get;
        }

        /// <summary>
        /// Creates both commands. The full constructor chains here through this(), so the commands
        /// exist before any service or device data is assigned.
        /// </summary>
        public ConvertUnitViewModel()
        {

            this.IsConvertToDeviceIsSelected = true;
            this.ConvertUnit = ReactiveCommand.CreateFromTask(ExecuteConvertUnit);
            this.ConvertUnitWindowClosed = ReactiveCommand.CreateFromTask(ExecuteConvertUnitWindowClosed);
        }

        /// <summary>
        /// selectedProjectDevice must not be null, because its Name, Catalogue and UnitType are
        /// read at once. A null service argument falls back to the instance registered with the
        /// Splat locator.
        /// </summary>
        public ConvertUnitViewModel(int networkaddress, CBusDeviceRowModel selectedProjectDevice, Action<bool> convertunitcompletedcallback, IDeviceService devicesvc = null,
                                    IDialogService dialogsvc = null) : this()
        {
            this.IsConvertToDeviceIsSelected = true;
            deviceservice = devicesvc ?? Locator.Current.GetService<IDeviceService>();
            dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>();
            NetworkAddress = networkaddress;
            SelectedProjectDevice = selectedProjectDevice;
            SelectedDeviceName = selectedProjectDevice.Name;
            SelectedCatalogue = selectedProjectDevice.Catalogue;
            this.convertunitcompletedcallback = convertunitcompletedcallback;
            LoadAvailableConvertDeviceFor(SelectedProjectDevice);
        }

        /// <summary>
        /// Maps the source unit type to its conversion target. DIMDN4 and DIMDU4 both map to DIMDD4
        /// / 5504D2D, and DIMDN8 maps to DIMDD8 / 5508D1D. Any other type leaves the target type
        /// and catalogue empty and the catalogue number empty.
        /// </summary>
        private void LoadAvailableConvertDeviceFor(CBusDeviceRowModel selectedProjectDevice)
        {
            string catalognumber = string.Empty;

            switch (selectedProjectDevice.UnitType)
            {
                case "DIMDN4":
                    ConvertedDeviceUnitType = "DIMDD4";
                    ConvertedDeviceCatalogue = "5504D2D";
                    catalognumber = "2";
                    break;

                case "DIMDU4":
                    ConvertedDeviceUnitType = "DIMDD4";
                    ConvertedDeviceCatalogue = "5504D2D";
                    catalognumber = "2";
                    break;

                case "DIMDN8":
                    ConvertedDeviceUnitType = "DIMDD8";
                    ConvertedDeviceCatalogue = "5508D1D";
                    catalognumber = "1";
                    break;

                default:
                    ConvertedDeviceUnitType = string.Empty;
                    ConvertedDeviceCatalogue = string.Empty;
                    break;
            }

            // The second format argument is the last character of the target unit type. For DIMDN8
            // the arguments are "DIMDD8", '8' and "1". For an unmapped type, LastOrDefault on the
            // empty string yields the default char '\0'.
            ConvertedDeviceDescription = string.Format(IxneNor.CBus.Language.Projects.DeviceConversionMessage, ConvertedDeviceUnitType, ConvertedDeviceUnitType.LastOrDefault(),
                                                       catalognumber);


        }

        public CBusDeviceRowModel SelectedProjectDevice
        {
            get => selectedprojectdevice;
            set => this.RaiseAndSetIfChanged(ref selectedprojectdevice, value);
        }

        public int NetworkAddress
        {
            get => networkaddress;
            set => this.RaiseAndSetIfChanged(ref networkaddress, value);
        }

        public bool IsConvertToDeviceIsSelected
        {
            get => isconverttodeviceisselected; set => this.RaiseAndSetIfChanged(ref isconverttodeviceisselected, value);
        }

        public string SelectedDeviceName
        {
            get => selectedDeviceName;
            set => this.RaiseAndSetIfChanged(ref selectedDeviceName, value);
        }

        public string SelectedCatalogue
        {
            get => selectedCatalogue;
            set => this.RaiseAndSetIfChanged(ref selectedCatalogue, value);
        }

        public string ConvertedDeviceDescription
        {
            get => convertedDeviceDescription; set => this.RaiseAndSetIfChanged(ref convertedDeviceDescription, value);
        }

        public string ConvertedDeviceCatalogue
        {
            get => convertedDeviceCatalogue; set => this.RaiseAndSetIfChanged(ref convertedDeviceCatalogue, value);
        }

        public string ConvertedDeviceUnitType
        {
            get => convertedDeviceUnitType; set => this.RaiseAndSetIfChanged(ref convertedDeviceUnitType, value);
        }

        public bool? DialogResult
        {
            get => dialogresult; set => this.RaiseAndSetIfChanged(ref dialogresult, value);
        }

        private async Task ExecuteConvertUnit()
        {
            // Set before the first await, so a window-closed command that runs while the
            // conversion is pending sees true and does not invoke the callback.
            DialogResult = true;
            var result = await deviceservice.ConvertUnit(NetworkAddress, SelectedProjectDevice.Address, ConvertedDeviceUnitType, ConvertedDeviceCatalogue);
            if (result == false)
            {
                var dlgresult = await dialogservice.ShowConfirmationDialogAsync(IxneNor.CBus.Language.Projects.ConvertUnit, IxneNor.CBus.Language.Projects.ConvertUnit_Confirmation_ConvertUnitMessage, DialogButton.OKCancel);

                // Yes runs the whole conversion again. Any other choice, or a null
                // dialog result, reports completion and stops.
                if ((dlgresult?.Reason == DialogReason.Yes))
                {
                    // The nested call converts again and invokes the callback itself. The return
                    // stops this call from invoking it a second time.
                    await ExecuteConvertUnit();
                    return;
                }
                else
                {
                    convertunitcompletedcallback?.Invoke(true);
                    Log.Trace($"Exited (ExecuteConvertUnit)");
                    return;                    
                }



            }
            if(result==true)
            {
                // Renames only a device whose name still begins with its old catalogue. For
                // example, with catalogue "X100", the name "X100 Hall" becomes the new catalogue
                // string, while "Hall" is left unchanged.
                if (SelectedDeviceName == SelectedCatalogue || SelectedDeviceName.StartsWith(SelectedCatalogue))
                {
                    await deviceservice.UpdateDeviceName(NetworkAddress, SelectedProjectDevice.Address, ConvertedDeviceCatalogue);
                }
            }
            
            // Reached after a successful conversion and after any result other than false.
            convertunitcompletedcallback?.Invoke(true);
        }

        private async Task ExecuteConvertUnitWindowClosed()
        {
            // Reports completion only when the convert command has not started. Otherwise
            // ExecuteConvertUnit owns the callback.
            if (DialogResult != true)
            {
                convertunitcompletedcallback?.Invoke(true);
            }
        }
    }
}
