/*
 * Builds the catalogue of device categories and the error types each category can report. Each
 * category has a sealed singleton provider whose GetErrorsWithErrorCodes returns a fresh list of
 * DeviceErrorFactory entries. The static factory pairs each provider's list with an
 * EReportDeviceType, wraps the pair through CreateDeviceWithItsError (which also derives integer
 * ids), and returns sixteen records in a fixed order. Providers keep no state beyond their own
 * cached instance, so calls can come in any order and be repeated. Six categories report only the
 * unit error, Relay adds the channel aggregate error, eight more add per-channel errors, and DALI
 * also adds line A and line B errors.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.Core
{
    /// <summary>
    /// Stateless entry point; the records and lists it returns are built anew on every call.
    /// </summary>
    public static class DeviceWithErrorCodesFactory
    {
        /// <summary>
        /// Wraps one category's error list into a DeviceErrorTypeInfo and derives ErrorTypeIds by
        /// casting each entry's ErrorType to int, keeping list order and any duplicates. For errors
        /// = [UnitError, ChannelAggregateError], ErrorTypeIds holds two ints in that same order, so
        /// index i of the ids matches index i of errors. An empty list gives an empty id list; a
        /// null list throws ArgumentNullException from Select.
        /// </summary>
        public static DeviceErrorTypeInfo CreateDeviceWithItsError(EReportDeviceType deviceCategory, List<EReportErrorTypeInfo> errors)
        {
            return new DeviceErrorTypeInfo
            {
                DeviceType = deviceCategory,
                ErrorTypes = errors,
                ErrorTypeIds = errors.Select(x => (int)x.ErrorType).ToList(), 
            };
        }

        /// <summary>
        /// Returns sixteen records, one per supported category, in the order written below. Each
        /// call asks every provider for a new list and builds new records, so a caller may add or
        /// remove entries without affecting later calls.
        /// </summary>
        public static List<DeviceErrorTypeInfo> LoadAllDevicesSupportedWithErrorCodes()
        {
            var withAggregateError = new List<EReportErrorTypeInfo>() { DeviceErrorFactory.UnitError };
            var withChannelError = withAggregateError.Append(DeviceErrorFactory.ChannelAggregateError).ToList();
            var withAllCheckBox = withChannelError.Append(DeviceErrorFactory.ChannelError).ToList();

            // Each device type is paired with its provider by hand here; the provider's own
            // EReportDeviceType property is not read. A new category therefore needs both a
            // provider class and a line in this list, with the two enum values matching.
            var categories = new List<DeviceErrorTypeInfo>
            {
                CreateDeviceWithItsError(EReportDeviceType.Key_unit, KeyError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.Telecommand_and_Remote_Entry, TelecommandAndRemoteEntryError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.Temperature_Sensor, TemperatureSensorError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.PSU, PSUError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.BMS_Reporting, BMSReportingError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.LE_Dimmer, LEDimmerError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.TE_Dimmer, TEDimmerError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.Digital_Dimmer, DigitalDimmerError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.Relay, RelayError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.PWM_Or_LED_Dimmer, PWMOrLEDDimmerError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.Sinewave_Dimmer, SinewaveDimmerError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.DALI_Or_DSI, DALIError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.Modular_Dimmer, ModularDimmerError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.Universal_Dimmer, UniversalDimmerError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.Device_Controller, DeviceControllerError.Instance.GetErrorsWithErrorCodes()),
                CreateDeviceWithItsError(EReportDeviceType.AC_System, ACSystemError.Instance.GetErrorsWithErrorCodes()),
            };

            return categories;
        }
    }

    /// <summary>
    /// Provider for AC_System devices, which report only the unit-level error. Every provider in
    /// this file shares this shape: a private constructor, a lazily created cached instance, a
    /// fixed device type and a method returning a new list.
    /// </summary>
    public sealed class ACSystemError
    {
        /// <summary>
        /// Null until Instance is first read; after that it holds the one object of this type.
        /// </summary>
        private static ACSystemError instance = null;

        /// <summary>
        /// Private, so Instance is the only way to obtain an object of this type.
        /// </summary>
        private ACSystemError()
        {

        }

        public static ACSystemError Instance
        {
            get
            {
                // The first read creates the object; later reads return that same object, since
                // the field is never reset.
                if (instance == null)
                {
                    instance = new ACSystemError();
                }

                return instance;
            }
        }

        /// <summary>
        /// Matches the value LoadAllDevicesSupportedWithErrorCodes passes alongside this provider.
        /// </summary>
        public EReportDeviceType EReportDeviceType => EReportDeviceType.AC_System;

        /// <summary>
        /// Builds a new one-entry list on every call, so a caller that adds to it does not change
        /// what the next caller receives.
        /// </summary>
        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError
            };
        }

    }

    /// <summary>
    /// Provider for BMS_Reporting; like ACSystemError, it reports the unit error only.
    /// </summary>
    public sealed class BMSReportingError
    {
        private static BMSReportingError instance = null;

        private BMSReportingError()
        {
        }

        public static BMSReportingError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BMSReportingError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.BMS_Reporting;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError
            };
        }

    }

    /// <summary>
    /// Provider for DALI_Or_DSI, the longest list here: unit, channel aggregate and per-channel
    /// errors, followed by line A and line B errors.
    /// </summary>
    public sealed class DALIError
    {
        private static DALIError instance = null;

        private DALIError()
        {
        }

        public static DALIError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DALIError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.DALI_Or_DSI;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            var lineAError = DeviceErrorFactory.LineAError;
            var lineBError = DeviceErrorFactory.LineBError;
            // Entry order becomes the order of the ErrorTypeIds built from this list in
            // CreateDeviceWithItsError: unit, aggregate, channel, line A, line B.
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError,
                lineAError,
                lineBError
            };
        }

    }

    /// <summary>
    /// Provider for Device_Controller; unit error only.
    /// </summary>
    public sealed class DeviceControllerError
    {
        private static DeviceControllerError instance = null;

        private DeviceControllerError()
        {
        }

        public static DeviceControllerError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DeviceControllerError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Device_Controller;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError
            };
        }

    }

    /// <summary>
    /// Provider for Digital_Dimmer, with the three-entry set used by most dimmers: unit, channel
    /// aggregate and individual channel errors, in that order.
    /// </summary>
    public sealed class DigitalDimmerError
    {
        private static DigitalDimmerError instance = null;

        private DigitalDimmerError()
        {
        }

        public static DigitalDimmerError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DigitalDimmerError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Digital_Dimmer;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            // Same order as the other three-entry providers, so their id lists line up position by
            // position.
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError
            };
        }

    }

    /// <summary>
    /// Provider for Key_unit, the first record in the catalogue; unit error only.
    /// </summary>
    public sealed class KeyError
    {
        private static KeyError instance = null;

        private KeyError()
        {
        }

        public static KeyError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new KeyError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Key_unit;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError
            };
        }

    }

    /// <summary>
    /// Provider for LE_Dimmer; same three entries and order as DigitalDimmerError.
    /// </summary>
    public sealed class LEDimmerError
    {
        private static LEDimmerError instance = null;

        private LEDimmerError()
        {
        }

        public static LEDimmerError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LEDimmerError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.LE_Dimmer;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError
            };
        }
    }

    /// <summary>
    /// Provider for Modular_Dimmer; unit, aggregate and per-channel errors, like the other dimmers.
    /// </summary>
    public sealed class ModularDimmerError
    {
        private static ModularDimmerError instance = null;

        private ModularDimmerError()
        {
        }

        public static ModularDimmerError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ModularDimmerError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Modular_Dimmer;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError
            };
        }
    }

    /// <summary>
    /// Provider for PSU; unit error only.
    /// </summary>
    public sealed class PSUError
    {
        private static PSUError instance = null;

        private PSUError()
        {
        }

        public static PSUError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PSUError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.PSU;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError
            };
        }

    }

    /// <summary>
    /// Provider for PWM_Or_LED_Dimmer; unit, aggregate and per-channel errors.
    /// </summary>
    public sealed class PWMOrLEDDimmerError
    {
        private static PWMOrLEDDimmerError instance = null;

        private PWMOrLEDDimmerError()
        {
        }

        public static PWMOrLEDDimmerError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PWMOrLEDDimmerError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.PWM_Or_LED_Dimmer;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError
            };
        }
    }

    /// <summary>
    /// Provider for Relay, the only category that has the channel aggregate error but no individual
    /// channel error.
    /// </summary>
    public sealed class RelayError
    {
        private static RelayError instance = null;

        private RelayError()
        {
        }

        public static RelayError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RelayError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Relay;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            // Two entries: unit first, then channel aggregate.
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError
            };
        }
    }

    /// <summary>
    /// Provider for Sinewave_Dimmer; same three entries as the other dimmers.
    /// </summary>
    public sealed class SinewaveDimmerError
    {
        private static SinewaveDimmerError instance = null;

        private SinewaveDimmerError()
        {
        }

        public static SinewaveDimmerError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SinewaveDimmerError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Sinewave_Dimmer;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError
            };
        }

    }

    /// <summary>
    /// Provider for TE_Dimmer; unit, aggregate and per-channel errors.
    /// </summary>
    public sealed class TEDimmerError
    {
        private static TEDimmerError instance = null;

        private TEDimmerError()
        {
        }

        public static TEDimmerError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TEDimmerError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.TE_Dimmer;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError
            };
        }
    }

    /// <summary>
    /// Provider for Telecommand_and_Remote_Entry; unit error only.
    /// </summary>
    public sealed class TelecommandAndRemoteEntryError
    {
        private static TelecommandAndRemoteEntryError instance = null;

        private TelecommandAndRemoteEntryError()
        {
        }

        public static TelecommandAndRemoteEntryError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TelecommandAndRemoteEntryError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Telecommand_and_Remote_Entry;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError
            };
        }
    }

    /// <summary>
    /// Provider for Temperature_Sensor, which uses the same three entries as the dimmers even
    /// though it is not a dimmer.
    /// </summary>
    public sealed class TemperatureSensorError
    {
        private static TemperatureSensorError instance = null;

        private TemperatureSensorError()
        {
        }

        public static TemperatureSensorError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TemperatureSensorError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Temperature_Sensor;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError
            };
        }
    }

    /// <summary>
    /// Provider for Universal_Dimmer, the last record in the catalogue's dimmer group; entries in
    /// unit, aggregate, channel order.
    /// </summary>
    public sealed class UniversalDimmerError
    {
        private static UniversalDimmerError instance = null;

        private UniversalDimmerError()
        {
        }

        public static UniversalDimmerError Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UniversalDimmerError();
                }

                return instance;
            }
        }

        public EReportDeviceType EReportDeviceType => EReportDeviceType.Universal_Dimmer;

        public List<EReportErrorTypeInfo> GetErrorsWithErrorCodes()
        {
            var unitError = DeviceErrorFactory.UnitError;
            var channelAggregateError = DeviceErrorFactory.ChannelAggregateError;
            var channelError = DeviceErrorFactory.ChannelError;
            return new List<EReportErrorTypeInfo>()
            {
                unitError,
                channelAggregateError,
                channelError
            };
        }
    }
}
