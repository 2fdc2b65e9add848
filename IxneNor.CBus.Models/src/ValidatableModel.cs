/*
 * Adds a lazily created FluentValidation validator to BaseModel, plus a helper that joins failure
 * messages into one string. Subclasses override GetValidator to supply it; a null result is not
 * cached, so the override is called again on each access.
 */
using FluentValidation;
using FluentValidation.Results;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace IxneNor.CBus.Models
{
    public class ValidatableModel : BaseModel
    {
         IValidator validator;

        [Browsable(false)]
        public IValidator Validator
        {
            get
            {
                if (validator == null)
                    validator = GetValidator();
                return validator;
            }
        }
        protected virtual IValidator GetValidator()
        {
            return null;
        }
        public virtual void Validate(string propertyname) { }
        public static string ValidationErrorsToString(IEnumerable<ValidationFailure> errors)
        {
            if (errors is null)
                throw new System.ArgumentNullException(nameof(errors));
            var sb = new StringBuilder();

            foreach (var err in errors)
            {
                // Every message except the last is followed by a line break, so failures "A" and
                // "B" give "A", a newline, then "B" with no trailing newline; an empty sequence
                // gives an empty string.
                if (err == errors.Last())
                    sb.Append(err.ErrorMessage);
                else
                    sb.AppendLine(err.ErrorMessage);
            }
            return sb.ToString();
        }
    }
}
