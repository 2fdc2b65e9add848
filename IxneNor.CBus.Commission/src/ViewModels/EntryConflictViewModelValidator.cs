/*
 * Validates a pasted entry's name and address against existing entries using FluentValidation
 * rules. The uniqueness, existence and availability checks are delegates the caller assigns after
 * construction. While a delegate is unset, its check returns false, so any rule that relies on it
 * is reported. The range constructor builds the shared rules. The node-type overload adds reserved
 * application-name rules on top of those, and the parameterless constructor only checks that the
 * name is not already stored.
 */
using System;
using System.Linq;
using FluentValidation;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Services;
using static IxneNor.CBus.Models.Validation.ValidationPredicates;

namespace IxneNor.CBus.Commission.ViewModels;

public class EntryConflictViewModelValidator : AbstractValidator<NewEntryConflictRowModel>
{
    /// <summary>
    /// These checks are supplied by the owner and called on every validation, so they must be set
    /// before validating.
    /// </summary>
    public Predicate<int> IsUniqueAddressFunc, IsExistingAddressFunc, IsAvailableAddressFunc;
    public Predicate<string> IsUniqueNameFunc, IsExistingNameFunc;

    public EntryConflictViewModelValidator(Range range)
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessage(Language.Networks.Validation_NotEmpty);
        RuleFor(x => x.Name)
            .MaximumLength(32)
            .WithMessage(Language.Networks.Validation_MaxLength);
        RuleFor(x => x.Name)
            .Must(BeValidCGateParameter)
            .WithMessage(Language.Networks.Validation_AllowedCharacters);
        RuleFor(x => x.Name)
            .Must(BeUniqueName)
            .WithMessage(Language.Networks.Validation_Unique);
        RuleFor(x => x.Name)
            .Must(NotExistInDBName)
            .WithMessage(Language.Networks.Validation_Unique);
        // Info severity: an address that already exists is flagged as a notice, not an error.
        RuleFor(x => x.Address)
            .Must(NotExistInDBAddress)
            .WithSeverity(Severity.Info)
            .WithMessage(Language.Networks.Validation_AvailableAddress);
        // Passes when the address is either unique or available. The range check is a separate
        // validator in the same chain, so with a range of 0..255 an address of 300 fails with the
        // range message.
        RuleFor(x => x.Address)
            .Must(x => BeUniqueAddress(x) || BeAvailableAddress(x))
            .WithMessage(Language.Networks.Validation_AvailableAddress)
            .InclusiveBetween(range.Start.Value, range.End.Value)
            .WithMessage(Language.Networks.Validation_AddressInRange);
        // This rule reports a restricted address with its own message even when the combined rule
        // above passes on uniqueness alone.
        RuleFor(x => x.Address)
            .Must(BeAvailableAddress)
            .WithMessage(Language.Networks.Validation_Restricted);
    }

    public EntryConflictViewModelValidator(Range range, CommissionPasteNodeType nodeType) : this(range)
    {
        // Only application nodes get reserved-name rules. An address that has a reserved name must
        // use exactly that name, and any other address may not use any reserved name.
        if (nodeType == CommissionPasteNodeType.Application)
        {
            RuleFor(x => x.Name)
                .Must(BeValidNameForTheGivenAddress)
                .When(x => CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.ContainsKey(x.Address))
                .WithMessage(a =>
                    string.Format(Language.Networks.Validation_ReservedAddressName, a.Address,
                        CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME[a.Address]));
            RuleFor(x => x.Name)
                .Must(BeValidName)
                .When(x => !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.ContainsKey(x.Address))
                .WithMessage(_ => Language.Networks.Validation_ReservedName);
        }
    }

    public EntryConflictViewModelValidator()
    {
        // Registers only the stored-name check; no uniqueness or address rules apply with this
        // constructor.
        RuleFor(x => x.Name).Must(NotExistInDBName);
    }

    private bool BeUniqueAddress(int s)
    {
        return IsUniqueAddressFunc?.Invoke(s) ?? false;
    }

    private bool BeUniqueName(string s)
    {
        return IsUniqueNameFunc?.Invoke(s) ?? false;
    }

    /// <summary>
    /// Comparing with false means a null delegate, which yields null, counts as failing rather than
    /// passing.
    /// </summary>
    public bool NotExistInDBAddress(int s)
    {
        return IsExistingAddressFunc?.Invoke(s) == false;
    }

    public bool BeAvailableAddress(int s)
    {
        return IsAvailableAddressFunc?.Invoke(s) ?? false;
    }

    public bool NotExistInDBName(string s)
    {
        return IsExistingNameFunc?.Invoke(s) == false;
    }

    /// <summary>
    /// The name is trimmed and compared ignoring case, so surrounding spaces or different casing
    /// still match the reserved name for the address; a null name fails.
    /// </summary>
    private bool BeValidNameForTheGivenAddress(NewEntryConflictRowModel model, string appName)
    {
        var address = model.Address;
        return CBusConstants
            .APPLICATIONS_AND_RESTRICTED_NAMES[address]
            .Equals(appName?.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Fails when the trimmed name equals any reserved name, ignoring case. A null name passes
    /// because no reserved name equals null.
    /// </summary>
    private bool BeValidName(NewEntryConflictRowModel model, string appName)
    {
        return !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.Values.Any(x =>
        {
            return x.Equals(appName?.Trim(), StringComparison.OrdinalIgnoreCase);
        });
    }
}
