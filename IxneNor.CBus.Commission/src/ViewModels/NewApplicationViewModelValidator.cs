/*
 * Validates the new-application form's address text, name and description. Address checks combine
 * number parsing, a 48–127 range, and availability; name checks combine length, allowed
 * characters, uniqueness and a table of reserved names keyed by address. Availability and
 * uniqueness answers come from delegate fields that the owner must assign before validating,
 * because an unassigned delegate makes its rule fail. The range, uniqueness and reserved-name
 * checks run only once the address converts to an integer.
 */
using FluentValidation;

using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models.Validation;

using System.Linq;

namespace IxneNor.CBus.Commission.ViewModels;

public class NewApplicationViewModelValidator : AbstractValidator<NewApplicationViewModel>
{
    public NewApplicationViewModelValidator()
    {
        // The availability check is skipped for non-numeric text and for numbers outside 48–127
        // that have no default name. For example, "200" skips it, while "60", or any default-named
        // address, is checked.
        RuleFor(x => x.ApplicationAddress)
            .Must(BeAvailableApplicationAddress)
            .Unless(x =>
            {
                var inValidRange = (int address) => address >= 48 && address <= 127;
                var isShiptApplication = (int address) => CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME.ContainsKey(address);

				var ipt = DataHelper.StringToNullableInt(x.ApplicationAddress);
                if (ipt.HasValue)
                    return !inValidRange(ipt.Value) && !isShiptApplication(ipt.Value);

				return true;
            }, ApplyConditionTo.CurrentValidator)
            .WithMessage(Networks.Validation_AvailableAddress);

        // This rule has no condition, so it reports an error whenever the delegate is unassigned
        // or returns false.
        RuleFor(x => x.ApplicationAddress)
            .Must(HaveAvailableApplications)
            .WithMessage(Networks.Validation_HasAvailableAddress);

        // Each of these three checks applies only while the view model lists at least one
        // available address.
        RuleFor(x => x.ApplicationAddress)
            .NotEmpty()
            .WithMessage(Networks.Validation_NotEmpty)
            .When(x => x.AvailableApplicationAddresses.Any(), ApplyConditionTo.CurrentValidator)

            .NotNull()
            .When(x => x.AvailableApplicationAddresses.Any(), ApplyConditionTo.CurrentValidator)

            .Must(BeValidNumber)
            .WithMessage(Networks.Validation_Application_ValidNumber)
            .When(x => x.AvailableApplicationAddresses.Any(), ApplyConditionTo.CurrentValidator);

        // The && means int.Parse is reached only after StringToNullableInt has produced a value.
        // Default-named addresses are exempt from the range. The error is filed under
        // ApplicationAddress, not the derived expression.
        RuleFor(x => DataHelper.StringToNullableInt(x.ApplicationAddress))
            .InclusiveBetween(48, 127)
            .When(
                x =>
                    BeValidNumber(x.ApplicationAddress) &&
                    !CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME.ContainsKey(int.Parse(x.ApplicationAddress)),
                ApplyConditionTo.CurrentValidator)
            .WithMessage(Networks.Validation_AddressInRange)
            .OverridePropertyName(x => x.ApplicationAddress);

        RuleFor(x => x.ApplicationName)
            .NotEmpty()
            .WithMessage(Networks.Validation_NotEmpty)

            .MaximumLength(32)
            .WithMessage(Networks.Validation_MaxLength)

            .Must(ValidationPredicates.BeValidCGateParameter)
            .WithMessage(Networks.Validation_AllowedCharacters)

            .Must(BeUniqueApplicationName)
            .When(x => BeValidNumber(x.ApplicationAddress), ApplyConditionTo.CurrentValidator)
            .WithMessage(Networks.Validation_Unique);

        // Applies only to addresses absent from the reserved table, and then forbids any reserved
        // name. A non-numeric address maps to 0 through GetValueOrDefault.
        RuleFor(x => x.ApplicationName)
            .Must(BeValidApplicationName)
            .When(x => BeValidNumber(x.ApplicationAddress), ApplyConditionTo.CurrentValidator)
            .When(x => !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.ContainsKey(DataHelper.StringToNullableInt(x.ApplicationAddress).GetValueOrDefault()), ApplyConditionTo.AllValidators)
            .WithMessage(Networks.Validation_ReservedName);

        // For an address in the reserved table, the name must be exactly that address's reserved
        // name.
        RuleFor(x => x.ApplicationName)
            .Must(BeValidNameForTheGivenAddress)
            .When(x => BeValidNumber(x.ApplicationAddress), ApplyConditionTo.CurrentValidator)
            .When(x => CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.ContainsKey(DataHelper.StringToNullableInt(x.ApplicationAddress).GetValueOrDefault()), ApplyConditionTo.AllValidators)
            .WithMessage(a => string.Format(Networks.Validation_ReservedAddressName, DataHelper.StringToNullableInt(a.ApplicationAddress).GetValueOrDefault(), CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME[DataHelper.StringToNullableInt(a.ApplicationAddress).GetValueOrDefault()]));

        RuleFor(x => x.ApplicationDescription)
            .MaximumLength(255)
            .WithMessage(Networks.Validation_MaxLength)
            .Must(ValidationPredicates.BeValidCGateParameter)
            .WithMessage(Networks.Validation_AllowedCharacters);
    }

    private bool HaveAvailableApplications(string s)
    {
        return HaveAvailableApplicationsFunc?.Invoke() ?? false;
    }

    private bool BeAvailableApplicationAddress(string s)
    {
        return IsAvailableApplicationAddressFunc?.Invoke(s) ?? false;
    }

    private bool BeUniqueApplicationName(string s)
    {
        return IsUniqueApplicationNameFunc?.Invoke(s) ?? false;
    }

    /// <summary>
    /// Compares the trimmed name case-insensitively, so " Lighting " matches "lighting".
    /// </summary>
    private bool BeValidNameForTheGivenAddress(NewApplicationViewModel model, string appName)
    {
        var addr = DataHelper.StringToNullableInt(model.ApplicationAddress).GetValueOrDefault();
        return CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES[addr].Equals(appName?.Trim(), System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Passes only when the trimmed name matches no value in the reserved table, ignoring case.
    /// </summary>
    private bool BeValidApplicationName(NewApplicationViewModel model, string s)
    {
        return !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.Values.Any(x => x.Equals(s?.Trim(), System.StringComparison.OrdinalIgnoreCase));
    }

    private bool BeValidNumber(string address)
    {
        return DataHelper.StringToNullableInt(address).HasValue;
    }

    /// <summary>
    /// Assign before validation. A null delegate makes BeAvailableApplicationAddress return false.
    /// </summary>
    public System.Predicate<string> IsAvailableApplicationAddressFunc;

    public System.Func<bool> HaveAvailableApplicationsFunc;

    public System.Predicate<string> IsUniqueApplicationNameFunc;
}
