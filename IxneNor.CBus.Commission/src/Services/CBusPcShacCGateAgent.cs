/*
 * Takes the attribute list inherited from OldDinRailOutputGroupAgent, removes both application
 * attributes and adds ClockGenEnable.
 */
using IxneNor.CBus.Models;
using System.Collections.Generic;

namespace IxneNor.CBus.Commission.Services
{
    public class CBusPcShacCGateAgent : OldDinRailOutputGroupAgent
    {
        protected override List<string> GetValidAttributes()
        {
            var result = base.GetValidAttributes();

            // Remove leaves the list unchanged when the base list lacks a name.
            result.Remove("Application");
            result.Remove("Application2");
            result.Add("ClockGenEnable");

            return result;
        }
    }
}
