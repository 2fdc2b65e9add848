/*
 * Holds seven integer DALI emergency status readings as settable properties; nothing here checks
 * or decodes them.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DALIEmergencyStatus202Response
    {
        public int EmergencyStatus { get; set; }

        public int LampEmergencyTime { get; set; }

        public int DurationTestResult { get; set; }

        public int EmergencyMode { get; set; }

        public int LampTotalTime { get; set; }

        public int BatteryCharge { get; set; }

        public int FailureStatus { get; set; }
    }
}
