/*
 * Holds a device's status values, shown in the Status category of its owning device, which writes
 * the voltage through UpdateStatus.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using ReactiveUI;

    public class CBusDeviceStatus : BasePropertyEditorObject
    {
        private double _voltage;

        [Browsable(true)]
        [ReadOnly(true)]
        [Display(Name = nameof(Language.PropertyEditor.Voltage), Description = nameof(Language.PropertyEditor.VoltageDescription), GroupName = nameof(Language.PropertyEditor.CategoryStatus), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        public virtual double Voltage
        {
            get => _voltage;
            set
            {
                this.SetPropertyIfChanged(ref _voltage, value);
            }
        }

        /// <summary>
        /// Voltage is always read-only because it reports measured state; other properties use the
        /// base rule.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(this.Voltage):
                    return true;

                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }
    }    
}
