using FluentValidation;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using System;

namespace IxneNor.CBus.Models.Validation
{
    /// <summary>
    /// Every rule sits in a named rule set that matches the property it checks. A Validate call
    /// that names no rule set runs only rules outside rule sets, so here it checks nothing. Callers
    /// pick a field by naming its rule set.
    /// </summary>
    public class InstallerValidator : AbstractValidator<Installer>
    {
        /// <summary>
        /// Each field is limited to 254 characters; MaximumLength lets null through. All fields
        /// except VoicePhone and WebSite also get the DBSET no-slash character check. Within a rule
        /// set both rules run, so one value can produce both the length message and the character
        /// message.
        /// </summary>
        public InstallerValidator()
        {
            // 1.) Validate address
            RuleSet("Address", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.Address)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.Address)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 2.) Validate city
            RuleSet("City", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.City)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.City)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 3.) Validate Company
            RuleSet("Company", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.Company)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.Company)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 4.) Validate Country
            RuleSet("Country", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.Country)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.Country)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 5.) Validate email
            RuleSet("Email", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.Email)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.Email)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 6.) Validate fax
            RuleSet("Fax", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.Fax)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.Fax)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 7.) Validate mobile phone
            RuleSet("MobilePhone", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.MobilePhone)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.MobilePhone)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 8.) Validate name
            RuleSet("Name", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.Name)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.Name)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 9.) Validate postcode
            RuleSet("PostCode", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.PostCode)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.PostCode)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 10.) Validate state
            RuleSet("State", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.State)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);

                // Must be valid for project database
                RuleFor(installer => installer.State)
                    .Must(ValidationPredicates.BeValidForDBSETNoSlash)
                    .WithMessage(Projects.Validation_InvalidDbsetCharacters);
            });

            // 11.) Validate voicephone
            RuleSet("VoicePhone", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.VoicePhone)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);
            });

            // 12.) Validate website
            RuleSet("WebSite", () =>
            {
                // Must not be longer than 254  
                RuleFor(installer => installer.WebSite)
                    .MaximumLength(254)
                    .WithMessage(Projects.Validation_MaxLength);
            });
        }
    }

    public class InstallerValidationEventArgs : EventArgs
    {
        public InstallerValidationEventArgs(string address = null, string city = null, string company = null, string country = null, string email = null, string fax = null, string mobilephone = null, string name = null, string postcode = null, string state = null, string voicephone = null, string website = null)
        {

        }
        /// <summary>
        /// IsUnique starts false, so a handler must set it for the installer to count as unique.
        /// </summary>
        public bool IsUnique { get; set; }
        public string InstallerName { get; set; }
    }
}
