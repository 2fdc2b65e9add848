/*
 * Validates a custom load profile view model with FluentValidation, and every rule is gated on
 * IsEnabled, so a disabled profile always passes. The text fields are checked for presence,
 * maximum length and allowed characters through a shared predicate. The numeric fields are
 * compared against inclusive minimum and maximum bounds read from the same view model at
 * validation time, so changing those bound properties changes the outcome. The kickstart checks
 * also depend on KickStartDurationEnabled.
 */
using FluentValidation;
using IxneNor.CBus.Models.Validation;
using Strings = IxneNor.CBus.Language.PropertyEditor;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class CustomLoadProfileValidator : AbstractValidator<CustomLoadProfileViewModel>
    {
        /// <summary>
        /// Each RuleFor call below is a separate rule, so one value can fail several rules and
        /// produce several messages.
        /// </summary>
        public CustomLoadProfileValidator()
        {
            // NotEmpty rejects null, an empty string and whitespace only.
            RuleFor(x => x.LoadBrand)
                .NotEmpty()
                .When(x => x.IsEnabled)
                .WithMessage(Strings.Validation_NotEmpty);
            // FluentValidation's length check skips null, so a null brand is reported only by the
            // NotEmpty rule above.
            RuleFor(x => x.LoadBrand)
                .MaximumLength(64)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.LampBrand_Validation_MaxLength);
            RuleFor(x => x.LoadBrand)
                .Must(ValidationPredicates.BeValidForLampProfileAttributes)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.LampBrand_Validation_AllowedCharacters);
            RuleFor(x => x.LoadModel)
                .NotEmpty()
                .When(x => x.IsEnabled)
                .WithMessage(Strings.Validation_NotEmpty);
            // The model and notes fields reuse the brand's length message even though their limits
            // differ, 64 here and 255 for notes.
            RuleFor(x => x.LoadModel)
                .MaximumLength(64)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.LampBrand_Validation_MaxLength);
            RuleFor(x => x.LoadModel)
                .Must(ValidationPredicates.BeValidForLampProfileAttributes)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.LampBrand_Validation_AllowedCharacters);
            // LoadQuantity can be null, and the range rule below skips null, so this rule is the
            // only one that reports a missing quantity.
            RuleFor(x => x.LoadQuantity)
                .NotNull()
                .When(x => x.IsEnabled)
                .WithMessage(Strings.Validation_NotEmpty);
            // The bounds are inclusive: 0 and 101 fail, while 1 and 100 pass.
            RuleFor(x => x.LoadQuantity)
                .InclusiveBetween(1, 100)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.Validation_ValueInRange);
            RuleFor(x => x.CustomNotes)
                .MaximumLength(255)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.LampBrand_Validation_MaxLength);
            RuleFor(x => x.CustomNotes)
                .Must(ValidationPredicates.BeValidForLampProfileAttributes)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.LampBrand_Validation_AllowedCharacters);
            // Unlike the fixed limits above, the brightness and timing bounds come from properties
            // on the view model through the predicate methods below.
            RuleFor(x => x.MinBrightness)
                .Must(BeInValidMinBrightnessRange)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.PropertyShouldBeInGivenRange);
            RuleFor(x => x.MaxBrightness)
                .Must(BeInValidMaxBrightnessRange)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.PropertyShouldBeInGivenRange);
            RuleFor(x => x.SoftTurnOn)
                .Must(BeInValidSoftTurnRange)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.PropertyShouldBeInGivenRange);
            RuleFor(x => x.SoftTurnOff)
                .Must(BeInValidSoftTurnRange)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.PropertyShouldBeInGivenRange);
            RuleFor(x => x.KickstartDuration)
                .Must(BeInValidKickStartDurationRange)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.PropertyShouldBeInGivenRange);
            RuleFor(x => x.KickstartBrightness)
                .Must(BeInValidKickStartBrightnessRange)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.PropertyShouldBeInGivenRange);
            RuleFor(x => x.KickstartTurnOn)
                .Must(BeInValidKickStartTurnOnRange)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.PropertyShouldBeInGivenRange);
            RuleFor(x => x.KickstartRecovery)
                .Must(BeInValidKickStartRecoveryRange)
                .When(x => x.IsEnabled)
                .WithMessage(Strings.PropertyShouldBeInGivenRange);
        }
        /// <summary>
        /// Both bounds are inclusive; with a minimum of 10 and a maximum of 90, 9 fails, while 10
        /// and 90 pass.
        /// </summary>
        private bool BeInValidMinBrightnessRange(CustomLoadProfileViewModel vm, int minBrightness)
        {
            if (minBrightness < vm.MinBrightnessMinRange)
                return false;
            if (minBrightness > vm.MinBrightnessMaxRange)
                return false;
            return true;
        }
        private bool BeInValidMaxBrightnessRange(CustomLoadProfileViewModel vm, int maxBrightness)
        {
            if (maxBrightness < vm.MaxBrightnessMinRange)
                return false;
            if (maxBrightness > vm.MaxBrightnessMaxRange)
                return false;
            return true;
        }
        /// <summary>
        /// SoftTurnOn and SoftTurnOff share this check and therefore share the same SoftTurn
        /// bounds.
        /// </summary>
        private bool BeInValidSoftTurnRange(CustomLoadProfileViewModel vm, decimal softTurn)
        {
            if (softTurn < vm.SoftTurnMinRange)
                return false;
            if (softTurn > vm.SoftTurnMaxRange)
                return false;
            return true;
        }
        /// <summary>
        /// Exactly zero is exempt from the range only when kickstart is disabled; a nonzero value
        /// while disabled is still range checked.
        /// </summary>
        private bool BeInValidKickStartDurationRange(CustomLoadProfileViewModel vm, decimal kickStartDuration)
        {
            // decimal.Compare treats 0 and 0.00 as equal, so any scale of zero passes here.
            if (!vm.KickStartDurationEnabled && decimal.Compare(kickStartDuration, decimal.Zero) == 0)
                return true;
            if (kickStartDuration < vm.KickstartDurationMinRange)
                return false;
            if (kickStartDuration > vm.KickstartDurationMaxRange)
                return false;
            return true;
        }
        /// <summary>
        /// When kickstart is disabled, this check and the turn-on and recovery checks pass
        /// unconditionally, whatever the value, unlike the duration check.
        /// </summary>
        private bool BeInValidKickStartBrightnessRange(CustomLoadProfileViewModel vm, int kickStartBrightness)
        {
            if (!vm.KickStartDurationEnabled)
                return true;
            if (kickStartBrightness < vm.KickstartBrightnessMinRange)
                return false;
            if (kickStartBrightness > vm.KickstartBrightnessMaxRange)
                return false;
            return true;
        }
        private bool BeInValidKickStartTurnOnRange(CustomLoadProfileViewModel vm, decimal kickStartTurnOn)
        {
            if (!vm.KickStartDurationEnabled)
                return true;
            if (kickStartTurnOn < vm.KickstartTurnOnMinRange)
                return false;
            if (kickStartTurnOn > vm.KickstartTurnOnMaxRange)
                return false;
            return true;
        }
        /// <summary>
        /// Uses the same KickStartDurationEnabled flag as the other kickstart checks, so turning it
        /// off suppresses errors on all of them together.
        /// </summary>
        private bool BeInValidKickStartRecoveryRange(CustomLoadProfileViewModel vm, decimal kickStartRecovery)
        {
            if (!vm.KickStartDurationEnabled)
                return true;
            if (kickStartRecovery < vm.KickstartRecoveryMinRange)
                return false;
            if (kickStartRecovery > vm.KickstartRecoveryMaxRange)
                return false;
            return true;
        }
    }
}
