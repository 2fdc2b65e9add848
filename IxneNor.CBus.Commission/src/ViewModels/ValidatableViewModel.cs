#nullable enable
namespace IxneNor.CBus.Commission.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Text;
    using System.Windows;
    using DynamicData;
    using DynamicData.Binding;
    using FluentValidation;
    using FluentValidation.Results;
    using OxyPlot.Series;
    using ReactiveUI;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Services;
    using Splat;
    using Clipboard = System.Windows.Clipboard;

    /// <summary>
    /// The base view model class that contains Fluent validation processing.
    /// </summary>
    public class ValidatableViewModel : BaseViewModel
    {
        /// <summary>
        /// Member Validator
        /// FluentValidation.IValidator
        /// </summary>
        private IValidator? validator;

        /// <summary>
        /// Gets the validator.
        /// </summary>
        /// <value>
        /// The validator.
        /// </value>
        public IValidator? Validator
        {
            get
            {
                // The validator is created lazily on first access. If GetValidator returns null,
                // it is called again on every access because the field stays null.
                if (this.validator == null)
                {
                    this.validator = this.GetValidator();
                }

                return this.validator;
            }
        }

        /// <summary>
        /// Gets the validator.
        /// </summary>
        /// <returns>null by default, overide to return Fluent Validation IValidator.</returns>
        protected virtual IValidator? GetValidator()
        {
            // The base class returns null, so Validator is null unless a subclass overrides this.
            return null;
        }

        /// <summary>
        /// Validates the specified propertyname.
        /// </summary>
        /// <param name="propertyname">The propertyname.</param>
        public virtual void Validate(string propertyname)
        {
        }

        /// <summary>
        /// Validations the errors to string.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns>Error messages as string</returns>
        /// <exception cref="ArgumentNullException">errors</exception>
        public static string ValidationErrorsToString(IEnumerable<ValidationFailure> errors)
        {
            // A null sequence throws. An empty one returns an empty string.
            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }

            var result = new StringBuilder();

            foreach (var error in errors)
            {
                // The last message is appended without a line break, giving one line per error
                // with no trailing newline, e.g. "A" + NewLine + "B".
                if (error == errors.Last())
                {
                    result.Append(error.ErrorMessage);
                }
                else
                {
                    result.AppendLine(error.ErrorMessage);
                }
            }

            return result.ToString();
        }
    }
}
