/*
 * Adds a device ID uniqueness check and a line name check to the generic device validator. Both
 * report through an out message and read no instance state.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.PropertyEditor.Validation;

using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

public class SysDal2DeviceValidator : CBusDeviceValidator<CBusDevice>
{
    private string _errorMessage;

    public SysDal2DeviceValidator()
    {

    }

    /// <summary>
    /// Fails only when the value occurs at least twice, so a list that holds this device's own ID
    /// once passes. A null list also passes.
    /// </summary>
    public bool ValidateDeviceId(int value, IEnumerable<int> deviceIds, out string errorMessage)
    {
        errorMessage = string.Empty;
        if (deviceIds != null && deviceIds.Count(s => (s == value)) > 1)
        {
            errorMessage = PropertyEditor.ErrorUniqueDeviceId;
            return false;
        }
        return true;
    }

    /// <summary>
    /// The checks run in this order: length of at most 32, then forbidden text (a double quote,
    /// "//" or '#'; a single '/' is allowed), then a case-sensitive inequality with otherLineName.
    /// The last check is skipped when otherLineName is null or empty.
    /// </summary>
    public static bool ValidateLineName(string value, out string errorMessage, string otherLineName)
    {
        errorMessage = string.Empty;
        if (value.Length > 32)
        {
            errorMessage = PropertyEditor.ErrorChrLengthExceeded + 32;
            return false;
        }
        else if (value.Contains("\"") || value.Contains("//") || value.Contains("#"))
        {
            errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
            return false;
        }
        else
        {
            if (string.IsNullOrEmpty(otherLineName) || !otherLineName.Equals(value))
            {
                return true;
            }
            errorMessage = PropertyEditor.ErrorUniqueDaliLineName;
            return false;
        }
    }
}
