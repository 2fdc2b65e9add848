/*
 * Validates the editable properties of a DALI device, mostly through FluentValidation rules
 * registered in the constructor, each in its own named rule set so one property can be checked at
 * a time. Several rules call a one-argument overload that forwards to a two-argument overload,
 * which reports its message through an out parameter written into the shared _errorMessage field.
 * The serial number, note, part name and tag name checks are not in any rule set and are called
 * directly. The level rules read other properties of the same device, and the cascade-limits
 * object is handed out through GetDaliLimitCascader.
 */
using FluentValidation;
using FluentValidation.Results;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.PropertyEditor.Validation;

using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

public class DaliDeviceValidator : AbstractValidator<DaliDevice>
{
    /// <summary>
    /// Every forwarding overload writes here through its out parameter, so it holds the message of
    /// the most recent such call. Rules built with WithMessage(_errorMessage) take the value it had
    /// during construction, the generic error text, so later writes do not change those rules'
    /// messages.
    /// </summary>
    private string _errorMessage;
    /// <summary>
    /// Matches one or more characters, all of them ASCII letters, digits, whitespace or ! @ # $ % ^
    /// &amp; * ( ) _ + [ ] ;. For example "Room 1" matches, but "Room-1" and "Room.1" do not.
    /// </summary>
    private Regex _alphaNumericRegex = new Regex(@"^[a-zA-Z0-9\s\!\@\#\$\%\^\&\*\(\)_\+\[\]\;]+$");
    /// <summary>
    /// One instance per validator, returned unchanged by GetDaliLimitCascader so every caller
    /// shares it.
    /// </summary>
    private readonly DaliDeviceCascadeLevelLimits _deviceLimitCascader = new();

    public DaliDeviceValidator()
    {
        _errorMessage = PropertyEditor.ErrorStr;
        // FluentValidation runs the rules inside a rule set only when that set is named, so
        // validating without naming any set runs none of these rules.
        RuleSet("CommonName", () =>
        {
            RuleFor(device => device.CommonName).Must(ValidateCommonName).WithMessage(_errorMessage);
        });
        RuleSet("CommonDescription", () =>
        {
            RuleFor(device => device.CommonDescription).Must(ValidateCommonDescription).WithMessage(_errorMessage);
        });

        RuleSet("CommonLocation", () =>
        {
            RuleFor(device => device.CommonLocation).Must(ValidateCommonLocation).WithMessage(_errorMessage);
        });

        RuleSet("DaliVersionSupported", () =>
        {
            RuleFor(device => device.DaliVersionSupported).Must(ValidateDaliVersionSupported).WithMessage(_errorMessage);
        });

        RuleSet("PhysicalMinimumLevel", () =>
        {
            // Uses the three-argument Must form. The message comes from a method so that the
            // bounds appear in the text.
            RuleFor(device => device.PhysicalMinimumLevel)
            .Must(ValidatePhysicalMinimumLevel)
            .WithMessage(MessagePhysicalMinimumLevel);
        });

        RuleSet("DeviceName", () =>
        {
            RuleFor(device => device.DeviceName).Must(ValidateDeviceName).WithMessage(_errorMessage);
        });

        RuleSet("FailureLevel", () =>
        {
            RuleFor(device => device.FailureLevel).Must(ValidateFailureLevel).WithMessage(_errorMessage);
        });
        RuleSet("MinimumLevel", () =>
        {
            // The lower bound is the same device's PhysicalMinimumLevel, so a MinimumLevel that
            // passed can fail after PhysicalMinimumLevel is raised.
            RuleFor(device => device.MinimumLevel)
            .Must(ValidateMinimumLevel)
            .WithMessage(MessageMinimumLevel);
        });
        RuleSet("MaximumLevel", () =>
        {
            RuleFor(device => device.MaximumLevel).Must(ValidateMaximumLevel).WithMessage(_errorMessage);
        });

        RuleSet("RecoveryLevel", () =>
        {
            RuleFor(device => device.RecoveryLevel).Must(ValidateRecoveryLevel).WithMessage(_errorMessage);
        });

        RuleSet("LightSourceLife", () =>
        {
            RuleFor(device => device.LightSourceLife)
                .Must(ValidateLightSourceLife)
                .WithMessage(MessageLightSourceLife);
        });
    }

    public bool ValidateSerialNumber(string arg) => ValidateSerialNumber(arg, out _errorMessage, true);

    /// <summary>
    /// Null or empty passes at once whatever acceptBlank says; only a value that parses to zero
    /// consults it. After parsing as a double, the value must not exceed 10485754094 and its last
    /// four decimal digits must be at most 4095: 1234504095 passes and 1234504096 fails. Text that
    /// does not parse is rejected.
    /// </summary>
    public bool ValidateSerialNumber(string value, out string errorMessage, bool acceptBlank = true)
    {
        errorMessage = string.Empty;
        if (string.IsNullOrEmpty(value))
        {
            return true;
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
    public bool ValidateNoteText(string value) => ValidateNoteText(value, out _errorMessage);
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
        else if (!_alphaNumericRegex.IsMatch(value))
        {
            errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
            return false;
        }
        return true;
    }
    public bool ValidatePartName(string value) => ValidatePartName(value, out _errorMessage);
    /// <summary>
    /// Unlike notes and tags, a part name is required: null or empty fails, and at most 8
    /// characters are allowed.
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
        else if (!_alphaNumericRegex.IsMatch(value))
        {
            errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
            return false;
        }
        return true;
    }
    public bool ValidateTagName(string value) => ValidateTagName(value, out _errorMessage);
    /// <summary>
    /// Optional: null or empty passes before the 32-character and character-set checks.
    /// </summary>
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
        else if (!_alphaNumericRegex.IsMatch(value))
        {
            errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Checks against the device's AllChannelNames, while DeviceName uses AllDeviceNames. Both
    /// delegate to DaliValidationHelper.ValidateUniqueName and differ only in that set and in the
    /// boolean they pass.
    /// </summary>
    public bool ValidateCommonName(DaliDevice device, string value) => ValidateCommonName(value, device.AllChannelNames, out _errorMessage);
    public static bool ValidateCommonName(string value, ISet<string> allNames, out string errorMessage) => 
            DaliValidationHelper.ValidateUniqueName(value, allNames, true, out errorMessage);

    public bool ValidateDeviceName(DaliDevice device, string value) => ValidateDeviceName(value, device.AllDeviceNames, out _errorMessage);
    public static bool ValidateDeviceName(string value, ISet<string> allNames, out string errorMessage) => 
            DaliValidationHelper.ValidateUniqueName(value, allNames, false, out errorMessage);

    public bool ValidateCommonDescription(string value) => ValidateCommonDescription(value, out _errorMessage);
    /// <summary>
    /// Accepts every value and leaves the message empty. The location, failure level, DALI version,
    /// maximum level and recovery level checks below behave the same way.
    /// </summary>
    public bool ValidateCommonDescription(string value, out string errorMessage)
    {
        errorMessage = string.Empty;
        return true;
    }
    public bool ValidateCommonLocation(string value) => ValidateCommonLocation(value, out _errorMessage);
    public bool ValidateCommonLocation(string value, out string errorMessage)
    {
        errorMessage = string.Empty;
        return true;
    }
    public bool ValidateFailureLevel(int value) => ValidateFailureLevel(value, out _errorMessage);
    public bool ValidateFailureLevel(int value, out string errorMessage)
    {
        errorMessage = string.Empty;
        return true;
    }
    public bool ValidateDaliVersionSupported(int value) => ValidateDaliVersionSupported(value, out _errorMessage);
    public bool ValidateDaliVersionSupported(int value, out string errorMessage)
    {
        errorMessage = string.Empty;
        return true;
    }
    /// <summary>
    /// Inclusive range 0 to 254. The device and the context are not consulted, and the message
    /// method repeats the same fixed bounds.
    /// </summary>
    public bool ValidatePhysicalMinimumLevel(DaliDevice device, int value, ValidationContext<DaliDevice> validationContext)
    {
        return value >= 0 && value <= 254;
    }
    public string MessagePhysicalMinimumLevel(DaliDevice device, int value)
    {
        return string.Format(PropertyEditor.Error_Dali_MustBeBetweenRangeInclusively, "PhysicalMinimumLevel", 0, 254);
    }
    /// <summary>
    /// Example: with PhysicalMinimumLevel 40, a value of 30 fails and 40 through 254 pass. The
    /// message then shows 40 and 254 as the bounds.
    /// </summary>
    public bool ValidateMinimumLevel(DaliDevice device, int value) => device.PhysicalMinimumLevel <= value && value <= 254;
    public string MessageMinimumLevel(DaliDevice device, int value) => string.Format(PropertyEditor.Error_Dali_MustBeBetweenRangeInclusively, "MinimumLevel", device.PhysicalMinimumLevel, 254);

    public bool ValidateMaximumLevel(int value) => ValidateMaximumLevel(value, out _errorMessage);
    public bool ValidateMaximumLevel(int value, out string errorMessage)
    {
        errorMessage = string.Empty;
        return true;
    }
    public bool ValidateRecoveryLevel(int value) => ValidateRecoveryLevel(value, out _errorMessage);
    public bool ValidateRecoveryLevel(int value, out string errorMessage)
    {
        errorMessage = string.Empty;
        return true;
    }
    /// <summary>
    /// Inclusive range 400 to 7300. It is static because it needs no device state, and its message
    /// is fixed text.
    /// </summary>
    public static bool ValidateLightSourceLife(int value) => 400 <= value && value <= 7300;
    public static string MessageLightSourceLife(DaliDevice device, int value) => PropertyEditor.Error_Dali_LightSourceLifeInclusiveRange;
    
    public DaliDeviceCascadeLevelLimits GetDaliLimitCascader() { return _deviceLimitCascader; }
}
