/*
 * Extends the output device status with a hardware version and a firmware version, shown as
 * strings in the grid's nested device status category. Both are marked read-only by their ReadOnly
 * attributes and again by GetPropertyReadOnly, and their setters notify only through
 * SetPropertyIfChanged.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using IxneNor.CBus.Language;
using ApplicationResources = IxneNor.CBus.Language.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class NccDimmerDeviceStatus : NccOutputDeviceStatus
    {
        private string hardwareVersion;
        private string nccFirmwareVersion;

        /// <summary>
        /// Gets or sets hardware version of device.
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Display(Name = nameof(ApplicationResources.HardwareVersion),
            GroupName = "NestedCategoryDeviceStatus",
            Description = nameof(ApplicationResources.HardwareVersion),
            Order = (int)NccDimmerDevicePropertyDisplayOrder.PropertyEditorHardwareVersion,
            ResourceType = typeof(ApplicationResources))]
        public string HardwareVersion
        {
            get => hardwareVersion;
            set => this.SetPropertyIfChanged(ref hardwareVersion, value);
        }

        /// <summary>
        /// Gets or sets Firmware version of device.
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Display(Name = nameof(ApplicationResources.FirmwareVersion),
            GroupName = "NestedCategoryDeviceStatus",
            Description = nameof(ApplicationResources.FirmwareVersionDescription),
            Order = (int)NccDimmerDevicePropertyDisplayOrder.PropertyEditorFirmwareVersion,
            ResourceType = typeof(ApplicationResources))]
        public string NccFirmwareVersion
        {
            get => nccFirmwareVersion;
            set => this.SetPropertyIfChanged(ref nccFirmwareVersion, value);
        }

        /// <summary>
        /// Returns true for both version properties whatever the base reports; any other name is
        /// left to the base status section.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(HardwareVersion):
                case nameof(NccFirmwareVersion):
                    return true;
                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }
    }
}
