/*
 * Holds an integer status byte and the dimming curve as text.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DALILedParams207Response
    {
        public int StatusByte { get; set; }
        public string DimmCurve { get; set; }
    }
}
