/*
 * Groups a unit address and name with two per-channel mode lists and per-channel display details;
 * it has no behaviour.
 */
using System.Collections.Generic;
using IxneNor.CBus.Commission.Classes;

namespace IxneNor.CBus.Commission;

public class DimmingModeConflictModel
{    
    public int UnitAddress;
    public string DimmerName;
    public List<DimmerChannelMode> SoftwareDimmingModes;
    public List<DimmerChannelMode> NetworkDimmingModes;
    public List<DimmerChannelInfo> DimmerChannelInfo;
}
