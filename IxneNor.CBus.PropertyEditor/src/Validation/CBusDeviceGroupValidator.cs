using FluentValidation;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.Concurrent;

using LgStr = IxneNor.CBus.Language;

namespace IxneNor.CBus.PropertyEditor.Validation
{
    /// <summary>
    /// Validates the group's IP address fields. Each field has its own named rule set, so one field
    /// can be checked without touching the other.
    /// </summary>
    public class CBusDeviceGroupValidator<TDeviceGroup>
        : AbstractValidator<TDeviceGroup>, ICBusDeviceGroupValidator<TDeviceGroup>
        where TDeviceGroup : CBusDeviceGroup
    {
        private string _errorMessage;

        // Access metadata capabilities to the inherited class through a protected property
        protected ICBusDeviceGroupValidator<TDeviceGroup> CbusGroupValidator => this;

        public CBusDeviceGroupValidator()
        {
            // Starts as the generic error text. Each ValidateIPaddress call overwrites it through
            // the out argument.
            _errorMessage = LgStr.PropertyEditor.ErrorStr;

            // We need to split up the validator into parsing steps to ensure
            //  we don't throw errors for missing objects in this instance
            RuleSet("LocalIpAddress", () =>
            {
                RuleFor(cbus => cbus.LocalIpAddress)
                    .Must(ValidateIPaddress)
                    .WithMessage(cbus => _errorMessage);
            });

            RuleSet("RemoteIpAddress", () =>
            {
                RuleFor(cbus => cbus.RemoteIpAddress)
                     .Must(ValidateIPaddress)
                    .WithMessage(cbus => _errorMessage);
            });
        }

        public bool ValidateIPaddress(string value)
        {
            // The call goes through the interface view of this instance.
            return CbusGroupValidator.ValidateIPaddress(value, out _errorMessage);
        }
    }
}
