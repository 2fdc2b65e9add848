using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using FluentValidation;
using FluentValidation.Results;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// The validator is created lazily through GetValidator the first time Validator is read.
    /// </summary>
    public class ValidatableDevice : BaseDevice
    {
        private IValidator validator = null;

        /// <summary>
        /// Browsable(false) keeps the validator out of the property grid.
        /// </summary>
        [Browsable(false)]
        public IValidator Validator
        {
            get
            {
                // The result is cached only when it is non-null. A subclass returning null gets
                // GetValidator called again on every read.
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
            // errors.Last() below enumerates the sequence again for each item, so it must be a
            // collection that gives the same items every time it is enumerated.
            if (errors == null)
            {
                throw new ArgumentNullException("errors");
            }

            StringBuilder toreturn = new StringBuilder();
            foreach (ValidationFailure currentvalidationfailure in errors)
            {
                // The comparison is by reference. An empty sequence gives an empty string.
                // Messages are joined by line breaks, with none after the last one.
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
