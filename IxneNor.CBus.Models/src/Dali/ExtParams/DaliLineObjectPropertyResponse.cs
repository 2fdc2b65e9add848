/*
 * Per-object line properties held as settable values. At construction FadeInstantOff,
 * FadeInstantMax and LogicAssignmentBitmask16 start at 0 and FadeInstantLvl starts at 3.
 */
namespace IxneNor.CBus.Models.Dali.ExtParams
{
    public class DaliLineObjectPropertyResponse
    {
        public int ApplicationIndex { get; set; }
        public int GroupAddress { get; set; }
        public int WarnBeforeOffTime { get; set; }
        public int FadeInstantOff { get; set; } = 0x00;
        public int FadeInstantMax { get; set; } = 0x00;
        public int LogicAssignmentBitmask16 { get; set; } = 0;
        /// <summary>
        /// Nullable, so null stays distinct from an explicit false; the same holds for MinLogic.
        /// </summary>
        public bool? DisableDaliToCbus { get; set; }
        public int FadeInstantLvl { get; set; } = 3;
        public int SecondaryGroupAddress { get; set; }
        public int TertiaryGroupAddress { get; set; }
        public int WarnBeforeOffLevel { get; set; }
        public int ColourType { get; set; }
        public int ColourZone { get; set; }
        public bool? MinLogic { get; set; }
    }
}
