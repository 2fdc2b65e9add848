/*
 * Holds an output device's status readings for display in a property grid, all under the nested
 * device status category. Every reading but Voltage is stored as a string, and Voltage overrides a
 * double property of the base status class. All setters go through SetPropertyIfChanged.
 * GetPropertyReadOnly reports the six string readings as read-only and leaves every other property
 * name to the base class.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.PropertyEditor.Model.Devices;

    /// <summary>
    /// Represents Output device status.
    /// </summary>
    /// <seealso cref="CBusDeviceStatus" />
    public class NccOutputDeviceStatus : CBusDeviceStatus, IClockGeneratorDeviceStatus
    {
        /// <summary>
        /// Backing fields for the properties below. Only voltage is numeric; the rest are strings,
        /// so any formatting happens before they are assigned.
        /// </summary>
        private string unitTemperature;
        private string loadPower;
        private string inbuiltCbusPowerSupplyActive;
        private string powerSupplyOutputVoltage;
        private string powerSupplyLoad;
        private double voltage;
        /// <summary>
        /// Kept as a string rather than a bool, like the other status flag,
        /// InbuiltCbusPowerSupplyActive.
        /// </summary>
        private string isClockActive;

        /// <summary>
        /// Unlike the other readings, this property has no ReadOnly attribute, so its read-only
        /// state in the grid is given only by the IsClockActive case in GetPropertyReadOnly.
        /// </summary>
        [Browsable(true)]
        [Display(
            ShortName = nameof(PropertyEditor.IsCbusClockActive),
            Description = nameof(PropertyEditor.IsCbusBurdenActiveDescription),
            GroupName = nameof(PropertyEditor.NestedCategoryDeviceStatus),
            ResourceType = typeof(PropertyEditor),
            Order = 3)]

        public string IsClockActive
        {
            get => this.isClockActive;
            // Writable from code so status refreshes can update it even though the grid shows it
            // read-only.
            set => this.SetPropertyIfChanged(ref this.isClockActive, value);
        }

        /// <summary>
        /// Gets or sets the voltage.
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Display(
            Name = nameof(PropertyEditor.CBusVoltage),
            Description = nameof(PropertyEditor.VoltageDescription),
            GroupName = nameof(PropertyEditor.NestedCategoryDeviceStatus),
            ResourceType = typeof(PropertyEditor),
            Order = 4)]

        public override double Voltage { get => this.voltage; set => this.SetPropertyIfChanged(ref this.voltage, value); }

        /// <summary>
        /// Gets or sets the inbuilt cbus power supply active.
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Display(
            Name = nameof(PropertyEditor.InbuiltCbusPowerSupplyActive),
            Description = nameof(PropertyEditor.InbuiltCbusPowerSupplyActiveDescription),
            GroupName = nameof(PropertyEditor.NestedCategoryDeviceStatus),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        public string InbuiltCbusPowerSupplyActive
        {
            get => this.inbuiltCbusPowerSupplyActive;
            set => this.SetPropertyIfChanged(ref this.inbuiltCbusPowerSupplyActive, value);
        }

        /// <summary>
        /// Gets or sets the Power Supply Load
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Display(
            Name = nameof(PropertyEditor.PowerSupplyLoad),
            GroupName = nameof(PropertyEditor.NestedCategoryDeviceStatus),
            Description = nameof(PropertyEditor.PowerSupplyLoad),
            ResourceType = typeof(PropertyEditor),
            Order = 6)]
        public string PowerSupplyLoad
        {
            get => this.powerSupplyLoad;
            set => this.SetPropertyIfChanged(ref this.powerSupplyLoad, value);
        }

        /// <summary>
        /// Gets or sets the Power Supply Output Voltage
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Display(
            Name = nameof(PropertyEditor.PowerSupplyOutputVoltage),
            GroupName = nameof(PropertyEditor.NestedCategoryDeviceStatus),
            Description = nameof(PropertyEditor.PowerSupplyOutputVoltage),
            ResourceType = typeof(PropertyEditor),
            Order = 7)]
        public string PowerSupplyOutputVoltage
        {
            get => this.powerSupplyOutputVoltage;
            set => this.SetPropertyIfChanged(ref this.powerSupplyOutputVoltage, value);
        }

        /// <summary>
        /// Gets or sets the Load Power
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Display(
            Name = nameof(PropertyEditor.LoadPower),
            GroupName = nameof(PropertyEditor.NestedCategoryDeviceStatus),
            Description = nameof(PropertyEditor.LoadPower),
            ResourceType = typeof(PropertyEditor),
            Order = 8)]
        public string LoadPower
        {
            get => this.loadPower;
            set => this.SetPropertyIfChanged(ref this.loadPower, value);
        }

        /// <summary>
        /// Gets or sets the Unit Temperature
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Display(
            Name = nameof(PropertyEditor.UnitTemperature),
            GroupName = nameof(PropertyEditor.NestedCategoryDeviceStatus),
            Description = nameof(PropertyEditor.UnitTemperature),
            ResourceType = typeof(PropertyEditor),
            Order = 9)]
        public string UnitTemperature
        {
            get => this.unitTemperature;
            set => this.SetPropertyIfChanged(ref this.unitTemperature, value);
        }

        /// <inheritdoc/>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            // The cases use nameof, so renaming a property keeps its case in step and the compiler
            // catches a removed one.
            switch (propertyname)
            {
                case nameof(PowerSupplyLoad):
                case nameof(PowerSupplyOutputVoltage):
                case nameof(InbuiltCbusPowerSupplyActive):
                case nameof(LoadPower):
                case nameof(UnitTemperature):
                case nameof(IsClockActive):
                    // All six cases share this one return, so any property added to the list
                    // becomes read-only with no further change.
                    return true;
            }

            // Any other name, including Voltage, falls through to the base class. Voltage is still
            // marked read-only by its own ReadOnly attribute.
            return base.GetPropertyReadOnly(propertyname);
        }
    }
}
