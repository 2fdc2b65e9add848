/*
 * Translates between CGate repository strings and ProjectSqlConversionState values, and maps each
 * state to a display text from Projects. Reading is lenient while writing and display are strict:
 * an unrecognised string becomes Unknown, but an unhandled state throws. The mapping does not
 * round-trip for every value, because both "Other" and "Failed" read as ConversionFailed, which
 * always writes back as "Other".
 */
using System;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Represents the conversion state of a CBus project.
    /// Contains util methes to convert string representations of the sql conversion state to their C# representations and vice versa
    /// </summary>
    public static class ProjectSqlConversionStateHelper
    {
        public const string CGateXmlFormatRepository = "XML";

        public const string CGateSqlFormatRepository = "SQL";

        public const string CGateConvertingRepository = "Converting";

        public const string CGateOtherRepository = "Other";

        public const string CGateFailedRepository = "Failed";

        /// <summary>
        /// Matching is exact and case-sensitive, so "sql" or " SQL" fall through to Unknown; a null
        /// repository also yields Unknown rather than throwing.
        /// </summary>
        public static ProjectSqlConversionState FromCGateRepositoryValue(string repository)
        {
            return repository switch
            {
                CGateXmlFormatRepository => ProjectSqlConversionState.NotConverted,
                CGateSqlFormatRepository => ProjectSqlConversionState.Converted,
                CGateConvertingRepository => ProjectSqlConversionState.ConversionInProgress,
                CGateOtherRepository => ProjectSqlConversionState.ConversionFailed,
                CGateFailedRepository => ProjectSqlConversionState.ConversionFailed,
                _ => ProjectSqlConversionState.Unknown
            };
        }

        /// <summary>
        /// Unknown has no repository string, so passing it throws; ConversionFailed is written as
        /// "Other", never "Failed".
        /// </summary>
        public static string ToCGateRepositoryValue(ProjectSqlConversionState conversionstate)
        {
            return conversionstate switch
            {
                ProjectSqlConversionState.NotConverted => CGateXmlFormatRepository,
                ProjectSqlConversionState.Converted => CGateSqlFormatRepository,
                ProjectSqlConversionState.ConversionInProgress => CGateConvertingRepository,
                ProjectSqlConversionState.ConversionFailed => CGateOtherRepository,
                _ => throw new Exception("Unknown SQL conversion state"),
            };
        }

        /// <summary>
        /// Unlike ToCGateRepositoryValue, Unknown is handled here; only a value outside the five
        /// handled members reaches the throw.
        /// </summary>
        public static string ToDisplayString(ProjectSqlConversionState conversionstate)
        {
            return conversionstate switch
            {
                ProjectSqlConversionState.Unknown => Projects.Conversion_Unknown,
                ProjectSqlConversionState.NotConverted => Projects.Conversion_NotConverted,
                ProjectSqlConversionState.Converted => Projects.Conversion_Converted,
                ProjectSqlConversionState.ConversionInProgress => Projects.Conversion_InProgress,
                ProjectSqlConversionState.ConversionFailed => Projects.Conversion_Failed,
                _ => throw new Exception("Unknown SQL conversion state"),
            };
        }
    }
}
