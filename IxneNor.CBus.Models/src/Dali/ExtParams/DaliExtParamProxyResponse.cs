/*
 * Shapes for the extended parameters of a DALI proxy, with ConfigVersion as the only type that
 * carries behaviour. Most classes wrap a single int, a few bools or an int array.
 * DaliExtParamProxyResponse composes them into one object, and its reference-typed properties stay
 * null until set. ConfigVersion parses "major.minor" text and prints it back the same way. It also
 * defines equality, hashing and ordering on the (Major, Minor) pair, so versions work with the
 * usual operators, including when either side is null.
 */
using System;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.Models.Dali.ExtParams
{
    public class DaliExtParamProxyResponse
    {
        public LightingApplicationsResponse LightingApplications { get; set; }
        public DaliDeviceIdResponse DeviceID { get; set; }
        public DaliGroupResponse ErrorReportingEnableGroup { get; set; }
        public DaliErrorReportingModeResponse ErrorReportingMode { get; set; }
        public DaliGroupResponse ErrorReportingTriggerGroup { get; set; }
        public DaliErrorReportingRegularReportIntervalResponse ErrorReportingRegularReportInterval { get; set; }
        public DaliGroupResponse MeasurementRequestTriggerGroup { get; set; }
        public DaliGroupResponse MeasurementClearTriggerGroup { get; set; }
        public DaliActionSelectorResponse ErrorReportingAcknowledgeAllActionSelector { get; set; }
        public DaliActionSelectorResponse ErrorReportingResendActionSelector { get; set; }
        public DaliFrontPanelUiControlResponse FrontPanelUiControl { get; set; }
        public DaliEnableGrouplevelStoreOptionsResponse EnableGrouplevelStoreOptions { get; set; }
        public DaliBrokenDeviceDefinitionMaskResponse BrokenDeviceDefinitionMask { get; set; }
        /// <summary>
        /// These are arrays, so several logic groups and restore levels can be reported; their
        /// lengths are not fixed here.
        /// </summary>
        public DaliLogicGroupsResponse[] LogicGroups { get; set; }
        public DaliLogicGroupRestoreLevelResponse[] LogicGroupRestoreLevel { get; set; }
        public NetworkPathErrorReportAndMeasurements NetworkPathErrorReportAndMeasurements { get; set; }
        public ConfigVersion ConfigVersion { get; set; }
    }

    public class LightingApplicationsResponse
    {
        public int App1 { get; set; }
        public int App2 { get; set; }
        public int App3 { get; set; }
        public int App4 { get; set; }
    }

    public class DaliDeviceIdResponse
    {
        public int Id { get; set; }
    }

    public class NetworkPathErrorReportAndMeasurements
    {
        public int[] Path { get; set; }
    }
    
    /// <summary>
    /// Versions compare by content, not by reference: two separate 1.2 instances are equal, share a
    /// hash code and compare as 0.
    /// </summary>
    public class ConfigVersion : IEquatable<ConfigVersion>, IComparable<ConfigVersion>
    {
        public int Major { get; set; }
        public int Minor { get; set; }

        /// <summary>
        /// Returns null for null input, when fewer than two dot-separated parts exist, or when
        /// either of the first two parts fails int parsing; any parts past the second are ignored.
        /// For example, "1.2" gives 1.2, "1.2.7" gives 1.2, "3" gives null and "a.2" gives null.
        /// Because ToString writes the same form, FromString(v.ToString()) returns a version equal
        /// to v.
        /// </summary>
        public static ConfigVersion? FromString(string? value)
        {
            if (value == null)
            {
                return null;
            }

            var parts = value.Split('.');
            if (parts.Length > 1 && int.TryParse(parts[0], out var major) && int.TryParse(parts[1], out var minor))
            {
                return new ConfigVersion
                {
                    Major = major,
                    Minor = minor,
                };
            }

            return null;
        }

        public override string ToString() => $"{Major}.{Minor}";
        
        /// <summary>
        /// The hash is built from the same pair that Equals checks, so equal versions always hash
        /// alike.
        /// </summary>
        public override int GetHashCode() => (Major, Minor).GetHashCode();

        public override bool Equals(object? obj)
        {
            // Any object that is not a ConfigVersion, including null, is unequal.
            return obj is ConfigVersion other && Equals(other);
        }
        
        public bool Equals(ConfigVersion? other) => other is not null && Major.Equals(other.Major) && Minor.Equals(other.Minor);

        /// <summary>
        /// Two nulls are equal; a null and a non-null are not, because Equals rejects null.
        /// </summary>
        public static bool operator ==(ConfigVersion? left, ConfigVersion? right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ConfigVersion? left, ConfigVersion? right) => !(left == right);

        
        /// <summary>
        /// Major decides first and Minor only breaks a tie. For 2.0 against 1.9, Major alone gives
        /// 1; for 1.3 against 1.5, Major ties and Minor gives -1. A null other counts as smaller,
        /// so the result is 1.
        /// </summary>
        public int CompareTo(ConfigVersion? other)
        {
            if (other != null)
                return Major.CompareTo(other.Major) switch
                    {
                        not 0 and var result => result,
                        _ => Minor.CompareTo(other.Minor),
                    };

            return 1;
        }

        /// <summary>
        /// With a null left side, &gt; and &gt;= return false and &lt; and &lt;= return true,
        /// whatever the right side is. A non-null left against a null right falls through to
        /// CompareTo's 1, so it counts as greater.
        /// </summary>
        public static bool operator >(ConfigVersion? left, ConfigVersion? right) => left is not null && left.CompareTo(right) > 0;

        public static bool operator <(ConfigVersion? left, ConfigVersion? right) => left is null || left.CompareTo(right) < 0;

        public static bool operator >=(ConfigVersion? left, ConfigVersion? right) => left is not null && left.CompareTo(right) >= 0;

        public static bool operator <=(ConfigVersion? left, ConfigVersion? right) => left is null || left.CompareTo(right) <= 0;
    }

    public class DaliErrorReportingModeResponse
    {
        public int Mode { get; set; }
    }

    public class DaliErrorReportingRegularReportIntervalResponse
    {
        public int Interval { get; set; }
    }

    public class DaliActionSelectorResponse
    {
        public int Selector { get; set; }
    }

    public class DaliLogicGroupsResponse
    {
        public bool? RestoreToPreviousLevel { get; set; }
        public int ApplicationIndex { get; set; }
        public int GroupAddress { get; set; }
    }

    public class DaliLogicGroupRestoreLevelResponse
    {
        public int Level { get; set; }
    }

    public class DaliGroupResponse
    {
        public int Group { get; set; }
    }

    public class DaliStatusUpdatingIntervalResponse
    {
        public int Interval { get; set; }
    }

    public class DaliMissingDeviceThresholdResponse
    {
        public int Threshold { get; set; }
    }

    public class DaliFrontPanelUiControlResponse
    {
        public bool FactoryResetDisabled { get; set; }
        public bool CbusPriorityDisabledA { get; set; }
        public bool CbusPriorityDisabledB { get; set; }
        public bool CommissioningDisabledA { get; set; }
        public bool CommissioningDisabledB { get; set; }
        public bool LocalToggleDisabledA { get; set; }
        public bool LocalToggleDisabledB { get; set; }
    }

    public class DaliEnableGrouplevelStoreOptionsResponse
    {
        public bool WboEnableA { get; set; }
        public bool WboEnableB { get; set; }
        public bool ErrorReportingEnable { get; set; }
        public bool ColourModeA { get; set; }
        public bool ColourModeB { get; set; }
    }

    public class DaliBrokenDeviceDefinitionMaskResponse
    {
        public bool ControlGearFailure { get; set; }
        public bool LampFailure { get; set; }
        public bool CircuitFailure { get; set; }
        public bool BatteryDurationFailure { get; set; }
        public bool BatteryFailure { get; set; }
        public bool EmergencyLampFailure { get; set; }
        public bool FunctionTestMaxDelayExceeded { get; set; }
        public bool DurationTestMaxDelayExceeded { get; set; }
        public bool FunctionTestFailed { get; set; }
        public bool DurationTestFailed { get; set; }
        public bool OpenCircuit { get; set; }
        public bool ShortCircuit { get; set; }
        public bool LoadDecrease { get; set; }
        public bool LoadIncrease { get; set; }
        public bool CurrentProtectorActive { get; set; }
        public bool ThermalShutdown { get; set; }
        public bool ThermalOverloadWithLightLevelReduction { get; set; }
        public bool ReferenceMeasurementFailed { get; set; }
    }
}
