/*
 * Builds the catalogue of error report types: each error kind with the address range it applies
 * to, and, for each supported device type, the error type ids it may report. Each error property
 * creates a new object on every read. LoadAllDevicesSupported builds four error sets, each one
 * extending the one before, and gives each device type one of them through CreateDevice.
 * CreateDevice keeps only the numeric error ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.Core
{
    public static class DeviceErrorFactory
    {
        /// <summary>
        /// Unit, line B, line A and channel aggregate errors each sit at a single address (254,
        /// 253, 252, 251), while per-channel errors cover 0 to 127. Each getter returns a new
        /// instance, so changing one result does not affect the others.
        /// </summary>
        public static EReportErrorTypeInfo UnitError => CreateError(
            errorType: EReportErrorType.Unit_Error,
            addressRange: new(254, 254));

        public static EReportErrorTypeInfo LineBError => CreateError(
            errorType: EReportErrorType.Line_B_Error,
            addressRange: new(253, 253));

        public static EReportErrorTypeInfo LineAError => CreateError(
            errorType: EReportErrorType.Line_A_Error,
            addressRange: new(252, 252));

        public static EReportErrorTypeInfo ChannelAggregateError => CreateError(
            errorType: EReportErrorType.Channel_Aggregate_Error,
            addressRange: new(251, 251));

        public static EReportErrorTypeInfo ChannelError => CreateError(
            errorType: EReportErrorType.Channel_Error,
            addressRange: new(0, 127));

        public static EReportErrorTypeInfo CreateError(EReportErrorType errorType, Range addressRange)
        {
            return new EReportErrorTypeInfo
            {
                ErrorType = errorType,
                AddressRange = addressRange
            };
        }

        public static BaseEReportDeviceTypeInfo CreateDevice(EReportDeviceType deviceCategory, List<EReportErrorTypeInfo> errors)
        {
            // Only the error type numbers are kept; the address ranges are dropped. The Select is
            // copied into a new list, so devices built from the same error set do not share a
            // list.
            return new BaseEReportDeviceTypeInfo
            {
                DeviceType = deviceCategory,
                ErrorTypeIds = errors.Select(x => (int) x.ErrorType).ToList()
            };
        }

        /// <summary>
        /// Returns a list of all errors that can be reported.
        /// </summary>
        public static List<EReportErrorTypeInfo> GetAllAvailableErrors()
        {
            // Returns the five error kinds in this order, as new instances.
            return new()
            {
                DeviceErrorFactory.UnitError,
                DeviceErrorFactory.ChannelError,
                DeviceErrorFactory.ChannelAggregateError,
                DeviceErrorFactory.LineAError,
                DeviceErrorFactory.LineBError
            };
        }

        /// <summary>
        /// Get a list of all back devices supported by this application.
        /// </summary>
        public static List<BaseEReportDeviceTypeInfo> LoadAllDevicesSupported()
        {
            // Four sets, each extending the last: {Unit}, then Channel Aggregate is added, then
            // Channel, then Line A and Line B. Append gives a new sequence and ToList copies it,
            // so each earlier list stays as it was.
            var errorsWithoutChannels = new List<EReportErrorTypeInfo>
            {
                DeviceErrorFactory.UnitError
            };

            var errorsWithChannelAggregate = errorsWithoutChannels
                .Append(DeviceErrorFactory.ChannelAggregateError)
                .ToList();

            var errorsWithoutLineErrors = errorsWithChannelAggregate
                .Append(DeviceErrorFactory.ChannelError)
                .ToList();

            var allErrors = errorsWithoutLineErrors
                .Append(DeviceErrorFactory.LineAError)
                .Append(DeviceErrorFactory.LineBError)
                .ToList();

            // The relay gets the aggregate error but not per-channel errors, and DALI/DSI is the
            // only device type given the line A and line B errors.
            return new List<BaseEReportDeviceTypeInfo>
            {
                CreateDevice(EReportDeviceType.Key_unit,                    errorsWithoutChannels),
                CreateDevice(EReportDeviceType.Telecommand_and_Remote_Entry,errorsWithoutChannels),
                CreateDevice(EReportDeviceType.Temperature_Sensor,          errorsWithoutLineErrors),
                CreateDevice(EReportDeviceType.PSU,                         errorsWithoutChannels),
                CreateDevice(EReportDeviceType.BMS_Reporting,               errorsWithoutChannels),
                CreateDevice(EReportDeviceType.LE_Dimmer,                   errorsWithoutLineErrors),
                CreateDevice(EReportDeviceType.TE_Dimmer,                   errorsWithoutLineErrors),
                CreateDevice(EReportDeviceType.Digital_Dimmer,              errorsWithoutLineErrors),
                CreateDevice(EReportDeviceType.Relay,                       errorsWithChannelAggregate),
                CreateDevice(EReportDeviceType.PWM_Or_LED_Dimmer,           errorsWithoutLineErrors),
                CreateDevice(EReportDeviceType.Sinewave_Dimmer,             errorsWithoutLineErrors),
                CreateDevice(EReportDeviceType.DALI_Or_DSI,                 allErrors),
                CreateDevice(EReportDeviceType.Modular_Dimmer,              errorsWithoutLineErrors),
                CreateDevice(EReportDeviceType.Universal_Dimmer,            errorsWithoutLineErrors),
                CreateDevice(EReportDeviceType.Device_Controller,           errorsWithoutChannels),
                CreateDevice(EReportDeviceType.AC_System,                   errorsWithoutChannels),
            };
        }
    }

    public class BaseEReportDeviceTypeInfo
    {
        /// <summary>
        /// ErrorTypeIds starts as an empty list, not null, so callers can add to it right away.
        /// </summary>
        public BaseEReportDeviceTypeInfo()
        {
            ErrorTypeIds = new List<int>();
        }

        public EReportDeviceType DeviceType { get; set; }
        
        public List<int> ErrorTypeIds { get; set; }
    }

    public class DeviceErrorTypeInfo: BaseEReportDeviceTypeInfo
    {
        /// <summary>
        /// Also carries the full error info objects, starting as an empty list. CreateDevice fills
        /// only ErrorTypeIds on the base type.
        /// </summary>
        public DeviceErrorTypeInfo()
        {
            ErrorTypes = new List<EReportErrorTypeInfo>();
        }

        public List<EReportErrorTypeInfo> ErrorTypes { get; set; }
    }
}
