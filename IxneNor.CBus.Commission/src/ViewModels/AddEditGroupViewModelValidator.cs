/*
 * Holds the FluentValidation rules for the group add/edit view model. The address must pass a
 * predicate that the view model supplies and lie between 0 and 254 inclusive. The name must be
 * non-empty, at most 32 characters long, pass ValidationPredicates.BeValidCGateParameter and pass
 * a uniqueness predicate that the view model supplies.
 */
using System;
using FluentValidation;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models.Validation;

namespace IxneNor.CBus.Commission.ViewModels
{
	/// <inheritdoc />
	public class AddEditGroupViewModelValidator : AbstractValidator<AddEditGroupViewModel>
	{
		public Predicate<int> IsAvailableGroupAddressFunc;

		public Predicate<string> IsUniqueGroupNameFunc;

		public AddEditGroupViewModelValidator()
		{
			// Group Address rules.
			RuleFor(x => x.Address).Must(BeAvailableApplicationAddress).WithMessage(Networks.Validation_AvailableAddress).InclusiveBetween(0, 254).WithMessage(Networks.Validation_AddressInRange);

			// Group Name rules.
			RuleFor(x => x.Name).NotEmpty().WithMessage(Networks.Validation_NotEmpty).MaximumLength(32).WithMessage(Networks.Validation_MaxLength).Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Networks.Validation_AllowedCharacters).Must(BeUniqueApplicationName).WithMessage(Networks.Validation_Unique);
		}

		private bool BeAvailableApplicationAddress(int s)
		{
			// If no predicate has been assigned, this returns false, so the address rule fails.
			return IsAvailableGroupAddressFunc?.Invoke(s) ?? false;
		}

		private bool BeUniqueApplicationName(string s)
		{
			// If no predicate has been assigned, this returns false, so every name fails the
			// uniqueness rule.
			return IsUniqueGroupNameFunc?.Invoke(s) ?? false;
		}
	}
}
