/*
 * Holds integer network totals for supply, consumption and impedance, plus counts of devices
 * calculated and not calculated.
 */
namespace IxneNor.CBus.Services
{
    public class NetworkClaculations
    {
        public int CurrentSupply { get; set; }
        public int CurrentConsumption { get; set; }
        public int Impedance { get; set; }
        public int DevicesCalculated { get; set; }
        public int DevicesNotCalculated { get; set; }
    }
}
