/*
 * Validates the new device and channel names on a device-channel error row with FluentValidation:
 * each must be non-empty, unique, at most 32 characters and made of allowed characters. The
 * channel name must also avoid reserved error-type names. Uniqueness is decided by the two
 * predicate fields, which the caller must set before validating.
 */
using FluentValidation;
using IxneNor.CBus.Language;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    class _BaseErrorValidator : AbstractValidator<DeviceChannelErrorRowModel>
    {

        public _BaseErrorValidator()
        {
            RuleFor(x => x.NewDeviceName).NotEmpty().WithMessage(Networks.Validation_DeviceNameNotEmpty).Must(BeUniqueDeviceName).WithMessage(Networks.Validation_DeviceNameUnique)
                .MaximumLength(maximumLength: 32).WithMessage(Networks.Validation_DeviceNameMaxLength)
                .Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Networks.Validation_DeviceNameAllowedCharacters);
            RuleFor(x => x.NewChannelName).NotEmpty().WithMessage(Networks.Validation_ChannelNameNotEmpty).Must(BeUniqueChannelName).WithMessage(Networks.Validation_ChannelNameUnique)
                .MaximumLength(32).WithMessage(Networks.Validation_ChannelNameMaxLength)
                .Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Networks.Validation_ChannelNameAllowedCharacters);
            // The When limits only this reserved-name check, and it tests NewChannelName.
            RuleFor(x => x.NewChannelName)
                .Must((x, s) => BeValidChannelName(x, s)).When(
                    x => string.IsNullOrEmpty(x.NewChannelName) == false &&
                    BeUniqueChannelName(x.NewChannelName) &&
                    x.NewChannelName.Length <= 32 &&
                    ValidationPredicates.BeValidCGateParameter(x.NewChannelName) == true, ApplyConditionTo.CurrentValidator)
                .WithMessage(Networks.Validation_ReservedNameChannel);
        }
        /// <summary>
        /// If either predicate is left null, every name of that kind counts as not unique and
        /// fails.
        /// </summary>
        public Predicate<string> IsUniqueChannelNameFunc;
        public Predicate<string> IsUniqueDeviceNameFunc;

        private bool BeUniqueDeviceName(string s)
        {
            return IsUniqueDeviceNameFunc?.Invoke(s) ?? false;
        }
        private bool BeUniqueChannelName(string s)
        {
            return IsUniqueChannelNameFunc?.Invoke(s) ?? false;
        }

        /// <summary>
        /// Rejects a name that matches, case-insensitively and after trimming, the type string of
        /// any single-address error. The one exception is the error whose range contains this row's
        /// ChannelID. For example, if the channel lies in error A's range, A's string passes but
        /// B's string fails.
        /// </summary>
        private bool BeValidChannelName(DeviceChannelErrorRowModel model, string s)
        {
            List<EReportErrorTypeInfo> values = DeviceErrorFactory.GetAllAvailableErrors();
            // At most one single-address error may cover the channel, because SingleOrDefault
            // throws when more than one matches.
            var SingleAddressError = values.SingleOrDefault(er => er.IsSingleAddress.Value && er.IsWithRange(model.ChannelID));
            if (SingleAddressError == null)
            {

                return !values.Where(er => er.IsSingleAddress.Value == true)
                    .Any(x => BaseDeviceChannelErrorRowModel.GetErrorTypeString((int)x.ErrorType).Equals(s?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                // This branch leaves out the covering error, so the row may keep that error's own
                // name.
                return !values.Where(er => er.IsSingleAddress.Value == true && er.IsWithRange(model.ChannelID) == false)
                    .Any(x => BaseDeviceChannelErrorRowModel.GetErrorTypeString((int)x.ErrorType).Equals(s?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
