/*
 * Settable holder for DALI emergency parameter values: seven ints and two bools, with no checks on
 * their ranges.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DALIEmergencyParams202Response
    {
        public int Timeout { get; set; }

        public int EmergencyLevel { get; set; }

        public bool Maintained { get; set; }

        public int EmergencyMin { get; set; }

        public int EmergencyMax { get; set; }

        public int FeaturesByte { get; set; }

        public int ProlongTime { get; set; }

        public int RatedDuration { get; set; }

        public bool Switched { get; set; }
    }
}
