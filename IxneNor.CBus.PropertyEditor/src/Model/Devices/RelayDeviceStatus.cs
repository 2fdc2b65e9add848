/*
 * Holds device status values for a property grid, all in the status category with display orders 3
 * to 9. Every value is a string except Voltage, which overrides a double from the base class.
 * Every setter goes through SetPropertyIfChanged. GetPropertyReadOnly marks six string properties
 * read-only by name and leaves every other name, Voltage included, to the base class.
 */
using IxneNor.CBus.Language;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

public class RelayDeviceStatus : CBusDeviceStatus, IClockGeneratorDeviceStatus
{
        private string isClockActive;

        /// <summary>
        /// Unlike the other properties, this one has no ReadOnly attribute and uses ShortName
        /// rather than Name. It is read-only only through GetPropertyReadOnly.
        /// </summary>
        [Browsable(true)]
        [Display(ShortName = "IsCbusClockActive", GroupName = "CategoryStatus", Description = "IsCbusBurdenActiveDescription", ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        public string IsClockActive { get => isClockActive; set => this.SetPropertyIfChanged(ref isClockActive, value); }

    /// <summary>
    /// Its backing field voltage is declared further down. It is not listed in GetPropertyReadOnly,
    /// so that method's answer for it comes from the base class.
    /// </summary>
    [Browsable(true)]
        [Display(Name = "CBusVoltage", GroupName = "CategoryStatus", Description = "VoltageDescription", ResourceType = typeof(Language.PropertyEditor), Order = 4)]
        [ReadOnly(true)]
        public override double Voltage { get => voltage; set => this.SetPropertyIfChanged(ref voltage, value); }

        private string inbuiltCbusPowerSupplyActive;

        [Browsable(true)]
        [Display(Name = "InbuiltCbusPowerSupplyActive", GroupName = "CategoryStatus", Description = "InbuiltCbusPowerSupplyActiveDescription", ResourceType = typeof(Language.PropertyEditor), Order = 5)]
        [ReadOnly(true)]
        public string InbuiltCbusPowerSupplyActive { get => inbuiltCbusPowerSupplyActive; set => this.SetPropertyIfChanged(ref inbuiltCbusPowerSupplyActive, value); }

        private string powerSupplyLoad;

        [Browsable(true)]
        [Display(Name = "PowerSupplyLoad", GroupName = "CategoryStatus", Description = "PowerSupplyLoad", ResourceType = typeof(Language.PropertyEditor), Order = 6)]
        [ReadOnly(true)]
        public string PowerSupplyLoad { get => powerSupplyLoad; set => this.SetPropertyIfChanged(ref powerSupplyLoad, value); }

        private string powerSupplyOutputVoltage;

        [Browsable(true)]
        [Display(Name = "PowerSupplyOutputVoltage", GroupName = "CategoryStatus", Description = "PowerSupplyOutputVoltage", ResourceType = typeof(Language.PropertyEditor), Order = 7)]
        [ReadOnly(true)]
        public string PowerSupplyOutputVoltage { get => powerSupplyOutputVoltage; set => this.SetPropertyIfChanged(ref powerSupplyOutputVoltage, value); }

        /// <summary>
        /// This is the backing store for the Voltage override above.
        /// </summary>
        private double voltage;

        private string loadPower;

        [Browsable(true)]
        [Display(Name = "LoadPower", GroupName = "CategoryStatus", Description = "LoadPower", ResourceType = typeof(Language.PropertyEditor), Order = 8)]
        [ReadOnly(true)]
        public string LoadPower { get => loadPower; set => this.SetPropertyIfChanged(ref loadPower, value); }

        private string unitTemperature;

        [Browsable(true)]
        [Display(Name = "UnitTemperature", GroupName = "CategoryStatus", Description = "UnitTemperature", ResourceType = typeof(Language.PropertyEditor), Order = 9)]
        [ReadOnly(true)]
        public string UnitTemperature { get => unitTemperature; set => this.SetPropertyIfChanged(ref unitTemperature, value); }



        /// <summary>
        /// Answers by property name instead of by attribute. For example, "LoadPower" returns true
        /// here, while "Voltage" is passed on to the base.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                // nameof keeps these case labels tied to the properties, so renaming a property
                // renames its case too.
                case nameof(PowerSupplyLoad):
                case nameof(PowerSupplyOutputVoltage):
                case nameof(InbuiltCbusPowerSupplyActive):
                case nameof(LoadPower):
                case nameof(UnitTemperature):
                case nameof(IsClockActive):
                    return true;
                default:
                    // Any other name, such as properties inherited from CBusDeviceStatus, gets the
                    // base class's answer.
                    return base.GetPropertyReadOnly(propertyname);
            }
        }
    }
