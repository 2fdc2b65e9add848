/*
 * Gives any C-Bus device validator default implementations of the serial number, note, part name
 * and tag name checks. Each check returns pass or fail and passes back a localized message through
 * an out parameter. As default interface members, they are reached only through a reference typed
 * as the interface unless the class declares its own. All the text checks share one static
 * character pattern.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.PropertyEditor.Validation;

using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

public interface ICBusDeviceValidator<TDevice> where TDevice : CBusDevice
{
    /// <summary>
    /// Matches one or more characters, all of them ASCII letters, digits, whitespace or ! @ # $ % ^
    /// &amp; * ( ) _ + [ ] ;. Dot and hyphen are not allowed.
    /// </summary>
    private static readonly Regex _alphaNumericRegexPE = new Regex(@"^[a-zA-Z0-9\s\!\@\#\$\%\^\&\*\(\)_\+\[\]\;]+$");

    /// <summary>
    /// Length is checked first, so text longer than 12 characters fails before any parsing. There
    /// is no early return for empty text: an empty string fails to parse and is rejected, while "0"
    /// passes when acceptBlank is true. The limits after that match the DALI validator: at most
    /// 10485754094, and last four digits at most 4095.
    /// </summary>
    public bool ValidateSerialNumber(string value, out string errorMessage, bool acceptBlank = true)
    {
        errorMessage = string.Empty;
        if (value.Length > 12)
        {
            errorMessage = PropertyEditor.ErrorNoValidNumberOfDigits;
            return false;
        }

        if (double.TryParse(value, out double serialNumber))
        {
            if (serialNumber == 0)
            {
                if (acceptBlank)
                    return true;
                errorMessage = PropertyEditor.ErrorEmptySerialNo;
                return false;
            }

            if (serialNumber > 10485754094)
            {
                errorMessage = PropertyEditor.ErrorSerialNoTooBig;
                return false;
            }

            if (serialNumber % 10000 > 4095)
            {
                errorMessage = PropertyEditor.ErrorSerialNoLastPortion;
                return false;
            }
        }
        else
        {
            errorMessage = PropertyEditor.ErrorNotValidSerialNo;
            return false;
        }
        return true;
    }

    public bool ValidateNoteText(string value, out string errorMessage)
    {
        errorMessage = string.Empty;
        if (string.IsNullOrEmpty(value))
        {
            return true;
        }
        else if (value.Length > 255)
        {
            errorMessage = PropertyEditor.ErrorChrLengthExceeded + 255;
            return false;
        }
        else if (!_alphaNumericRegexPE.IsMatch(value))
        {
            errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
            return false;
        }
        return true;
    }

    /// <summary>
    /// The only required field here: null or empty fails, and at most 8 characters are allowed.
    /// </summary>
    public bool ValidatePartName(string value, out string errorMessage)
    {
        errorMessage = string.Empty;
        if (string.IsNullOrEmpty(value))
        {
            errorMessage = PropertyEditor.ErrorValueEmpty;
            return false;
        }
        else if (value.Length > 8)
        {
            errorMessage = PropertyEditor.ErrorChrLengthExceeded + 8;
            return false;
        }
        else if (!_alphaNumericRegexPE.IsMatch(value))
        {
            errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
            return false;
        }
        return true;
    }

    public bool ValidateTagName(string value, out string errorMessage)
    {
        errorMessage = string.Empty;
        if (string.IsNullOrEmpty(value))
        {
            return true;
        }
        else if (value.Length > 32)
        {
            errorMessage = PropertyEditor.ErrorChrLengthExceeded + 32;
            return false;
        }
        else if (!_alphaNumericRegexPE.IsMatch(value))
        {
            errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
            return false;
        }
        return true;
    }
}
