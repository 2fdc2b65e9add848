/*
 * Gives every validator of a C-Bus device group a default check for IP address text. As a default
 * interface member, it is reached only through a reference typed as this interface.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.PropertyEditor.Validation;

using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

public interface ICBusDeviceGroupValidator<TDeviceGroup> where TDeviceGroup : CBusDeviceGroup
{
    private static readonly Regex _alphaNumericIPRegexPE = new Regex(@"^[a-zA-Z0-9\s\!\@\#\$\%\.\-\^\&\*\(\)_\+\[\]\;]+$");

    public bool ValidateIPaddress(string value, out string errorMessage)
    {
        errorMessage = string.Empty;
        if (string.IsNullOrEmpty(value))
        {
            errorMessage = PropertyEditor.ErrorValueEmpty;
            return true;
        }
        else if (value.Length > 64)
        {
            errorMessage = PropertyEditor.ErrorChrLengthExceeded + 64;
            return false;
        }
        else if (!_alphaNumericIPRegexPE.IsMatch(value))
        {
            errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
            return false;
        }
        return true;
    }
}
