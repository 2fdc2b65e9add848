using ReactiveUI;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// A comport for a device which can be used for firmware update
    /// </summary>
    public class FirmwareUpdateDevice : BaseModel
    {
        private string port;
        private FirmwareUpdateDeviceType devicetype = FirmwareUpdateDeviceType.Unknown;

        public FirmwareUpdateDevice()
        {
        }

        /// <summary>
        /// Writes the fields directly, so construction raises no change notifications and leaves
        /// IsModified untouched.
        /// </summary>
        public FirmwareUpdateDevice(string portno, FirmwareUpdateDeviceType type)
        {
            devicetype = type;
            port = portno;
        }

        /// <summary>
        /// Gets or sets the comport number
        /// </summary>
        public string Port
        {
            get => port;
            set
            {
                this.RaiseAndSetIfChanged(ref port, value);
                // IsModified is set on every assignment, even when RaiseAndSetIfChanged found the
                // value unchanged.
                IsModified = true;
            }
        }

        /// <summary>
        /// Gets or sets the type of device
        /// </summary>
        public FirmwareUpdateDeviceType DeviceType
        {
            get => devicetype;
            set
            {
                this.RaiseAndSetIfChanged(ref devicetype, value);
                IsModified = true;
            }
        }
    }
}
