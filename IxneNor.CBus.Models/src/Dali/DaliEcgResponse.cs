/*
 * Aggregates the state of one DALI device at a short address: supported and unmatched device
 * types, status flags, and parameter blocks whose names carry a device-type number. Nullable
 * ObjectId, flags and EmergencySubType let a caller tell an unset value apart from false or zero,
 * and each nested block stays null until assigned.
 */
using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.Models.Dali
{
    public class DaliEcgResponse
    {
        public int? ObjectId { get; set; }
        public int ShortAddress { get; set; }
        public string Oid { get; set; }
        public DALISupportedDeviceTypeResponse DeviceTypes { get; set; }
        public DALIUnmatchedDeviceTypeResponse UnmatchedDeviceTypes { get; set; }
        public bool? IsKnown { get; set; }
        public bool? IsBroken { get; set; }
        public bool? IsMissing { get; set; }
        public bool? IsConflicting { get; set; }
        public DALILedParams207Response LedParams207 { get; set; }
        public DALIEmergencyParams202Response EmergencyParams202 { get; set; }
        public DALIEmergencyStatus202Response EmergencyStatus202 { get; set; }
        public DaliEmergencySubType? EmergencySubType { get; set; }
        /// <summary>
        /// The four colour members are typed object, so callers must cast or inspect whatever was
        /// stored in them.
        /// </summary>
        public object ColourType209 { get; set; }
        public object ColourTemperature209 { get; set; }
        public object ColourPower209 { get; set; }
        public object ColourFail209 { get; set; }
        public DALICommonParamsResponse CommonParams102 { get; set; }
        public DALICommonReadOnlyParams102Response CommonReadOnlyParams102 { get; set; }
        public DALISceneLevel[] Scene { get; set; }
        public DALIGtinSerialResponse GtinSerial { get; set; }
    }
}
