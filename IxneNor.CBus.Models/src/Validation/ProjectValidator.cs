using FluentValidation;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.Models.Validation
{
    public class ProjectValidator : AbstractValidator<Project>
    {
        /// <summary>
        /// Matches any run of non-digit characters, so a name passes when it holds at least one
        /// non-digit. Example: "1234" fails and "12A4" passes.
        /// </summary>
        private string NonNumericTextRegex = "[^0-9]+";

        /// <summary>
        /// All Name rules run and each can add a message. Length(1, 8) and MaximumLength(8)
        /// overlap, so a nine-character name reports two messages. An empty name fails NotEmpty,
        /// Length, the uppercase, allowed-character and numeric checks together.
        /// </summary>
        public ProjectValidator()
        {
            // 1.) Validate Name
            RuleSet("Name", () =>
            {
                // Must not be empty or null
                RuleFor(project => project.Name)
                    .NotEmpty()
                    .WithMessage(Projects.Validation_NotEmpty);

                // Must be between 1 and 8 characters
                RuleFor(project => project.Name)
                    .Length(1, 8)
                    .WithMessage(Projects.Validation_Length);

                // Must maximally have 8 characters
                RuleFor(project => project.Name)
                    .MaximumLength(8)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must only contain uppercase characters
                RuleFor(project => project.Name)
                    .Must(BeUpperCaseOnly)
                    .WithMessage(Projects.Validation_UpperCase);

                // Must have legal characters only
                RuleFor(project => project.Name)
                    .Must(BeAllowedCharactersOnly)
                    .WithMessage(Projects.Validation_AllowedCharacters);

                // Must not be only numerical characters
                RuleFor(project => project.Name)
                    .Must(OnlyNumericNotAllowed)
                    .WithMessage(Projects.Validation_NotNumeric);

                // Must be unique
                RuleFor(project => project.Name)
                    .Must(BeUnique)
                    .WithMessage(Projects.Validation_Name_Unique);
            });

            // 2.) Validate Description
            RuleSet("Description", () =>
            {
                // Must maximally have 254 characters
                RuleFor(project => project.Description)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(project => project.Description)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });
        }

        /// <summary>
        /// Digits and underscores pass; any lowercase letter fails, as do null and whitespace-only
        /// names. Example: "AB_1" passes and "Ab" fails.
        /// </summary>
        private bool BeUpperCaseOnly(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && !name.Any(ch => char.IsLetter(ch) && !char.IsUpper(ch));
        }

        /// <summary>
        /// Only ASCII letters, ASCII digits and underscore are allowed. Example: "A-B" or "A B"
        /// fails.
        /// </summary>
        private bool BeAllowedCharactersOnly(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.All(ch => char.IsAscii(ch) && (char.IsLetterOrDigit(ch) || ch == '_'));
        }

        private bool OnlyNumericNotAllowed(string name)
        {
            // A null name fails this check.
            return name != null && Regex.IsMatch(name, NonNumericTextRegex);
        }

        private bool BeUnique(string name)
        {
            return OnCheckProjectNameUniqueness(name);
        }

        /// <summary>
        /// Validation for project names must eventually be done against the CGate project list
        /// not against the Cbus file models. Forthat reason this flexible event wrapping is provided
        /// </summary>
        public event EventHandler<ProjectValidationEventArgs> CheckProjectNameUniquenessEvent;
        /// <summary>
        /// All handlers share one args object, so the last handler to set IsUnique decides. With no
        /// handler attached, IsUnique stays false and every name fails uniqueness.
        /// </summary>
        protected virtual bool OnCheckProjectNameUniqueness(string name)
        {
            var args = new ProjectValidationEventArgs(name);
            CheckProjectNameUniquenessEvent?.Invoke(this, args);
            return args.IsUnique;
        }

    }
    public class ProjectValidationEventArgs : EventArgs
    {
        public ProjectValidationEventArgs(string projectname)
        {
            ProjectName = projectname;
        }
        public bool IsUnique { get; set; }
        public string ProjectName { get; set; }
    }
}
