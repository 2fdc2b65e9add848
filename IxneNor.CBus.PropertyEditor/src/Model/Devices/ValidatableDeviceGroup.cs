using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using FluentValidation;
using FluentValidation.Results;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// This repeats ValidatableDevice for groups, because it derives from BaseDeviceGroup instead
    /// of BaseDevice.
    /// </summary>
    public class ValidatableDeviceGroup : BaseDeviceGroup
    {
        private static readonly Regex _alphaNumericIPRegexPE =
          new Regex(@"^[a-zA-Z0-9\s\!\@\#\$\%\.\-\^\&\*\(\)_\+\[\]\;]+$");

        private IValidator validator = null;

        /// <summary>
        /// Browsable(false) hides the validator from the property grid.
        /// </summary>
        [Browsable(false)]
        public IValidator Validator
        {
            get
            {
                // A null from GetValidator is not cached, so the override runs again on each read
                // until it returns a validator.
                if (validator == null)
                {
                    validator = GetValidator();
                }

                return validator;
            }
        }

        /// <summary>
        /// Override for specifing a Validator. 
        /// </summary>
        /// <returns></returns>
        protected virtual IValidator GetValidator()
        {
            return null;
        }

        /// <summary>
        /// Base implementation does nothing. Use for individual common validation between parameters. 
        /// </summary>
        /// <param name="propertyname"></param>
        public virtual void Validate(string propertyname)
        {
        }

        /// <summary>
        /// Formats the FluentValidation Error Collection for basic windows dialog usage
        /// </summary>
        /// <param name="errors"></param>
        /// <returns></returns>
        public static string ValidationErrorsToString(IEnumerable<ValidationFailure> errors)
        {
            // The sequence is enumerated again by Last() on every pass, so it must yield the same
            // items each time.
            if (errors == null)
            {
                throw new ArgumentNullException("errors");
            }

            StringBuilder toreturn = new StringBuilder();
            foreach (ValidationFailure currentvalidationfailure in errors)
            {
                // The check is by reference against the final failure, so only that message lacks
                // a trailing line break. No failures give an empty string.
                if (currentvalidationfailure == errors.Last()) // We do not want a carry return on the very last validation failure
                {
                    toreturn.Append(currentvalidationfailure.ErrorMessage);
                }
                else
                {
                    toreturn.AppendLine(currentvalidationfailure.ErrorMessage);
                }
            }

            return toreturn.ToString();
        }
    }
}
