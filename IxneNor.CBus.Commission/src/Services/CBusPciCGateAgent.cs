/*
 * Extends the attribute list inherited from OldDinRailOutputGroupAgent by appending ClockGenEnable
 * and Burden, keeping every inherited entry.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.Commission.Services
{
    public class CBusPciCGateAgent : OldDinRailOutputGroupAgent
    {
        protected override List<string> GetValidAttributes()
        {
            var result = base.GetValidAttributes();

            result.AddRange(new[] { "ClockGenEnable", "Burden" });

            return result;
        }
    }
}
