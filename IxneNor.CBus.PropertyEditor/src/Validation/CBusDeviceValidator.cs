/*
 * A FluentValidation validator for CBusDevice types that puts each of four text properties in its
 * own named rule set, so a caller can check one property alone. Each rule's Must delegates to the
 * matching default method of ICBusDeviceValidator, reached through the CbusValidator cast.
 */
using FluentValidation;
using IxneNor.CBus.PropertyEditor.Model.Devices;

using LgStr = IxneNor.CBus.Language;

namespace IxneNor.CBus.PropertyEditor.Validation
{
    public class CBusDeviceValidator<TDevice> : AbstractValidator<TDevice>, ICBusDeviceValidator<TDevice>
        where TDevice : CBusDevice
    {
        /// <summary>
        /// Shared by all four rules: it starts as the language ErrorStr, and each Validate method
        /// overwrites it through its out argument.
        /// </summary>
        private string _errorMessage;

        // Access metadata capabilities to the inherited class through a protected property
        protected ICBusDeviceValidator<TDevice> CbusValidator => this;

        /// <summary>
        /// In FluentValidation, rules inside a named RuleSet run only when that set is requested,
        /// so validating without naming a rule set runs none of these rules.
        /// </summary>
        public CBusDeviceValidator()
        {
            _errorMessage = LgStr.PropertyEditor.ErrorStr;

            // We need to split up the validator into parsing steps to ensure
            //  we don't throw errors for missing objects in this instance

            RuleSet("SerialNumber", () =>
            {
                RuleFor(cbus => cbus.SerialNumber)
                     .Must(ValidateSerialNumber)
                    .WithMessage(_errorMessage);
            });

            RuleSet("Notes", () =>
            {
                RuleFor(cbus => cbus.Notes!)
                    .Must(ValidateNoteText)
                    .WithMessage(_errorMessage);
            });

            RuleSet("PartName", () =>
            {
                RuleFor(cbus => cbus.PartName)
                    .Must(ValidatePartName)
                    .WithMessage(_errorMessage);
            });

            RuleSet("TagName", () =>
            {
                RuleFor(cbus => cbus.TagName!)
                     .Must(ValidateTagName)
                    .WithMessage(_errorMessage);
            });
        }

        /// <summary>
        /// Only this check passes an extra true argument to the interface method.
        /// </summary>
        public bool ValidateSerialNumber(string? arg) => CbusValidator.ValidateSerialNumber(arg, out _errorMessage, true);

        public bool ValidateNoteText(string? value) => CbusValidator.ValidateNoteText(value, out _errorMessage);

        public bool ValidatePartName(string? value) => CbusValidator.ValidatePartName(value, out _errorMessage);

        public bool ValidateTagName(string? value) => CbusValidator.ValidateTagName(value, out _errorMessage);
    }
}
