/*
 * Extends the parent's attribute list with five bridge and clock names, appended after everything
 * OldDinRailOutputGroupAgent returns, so the parent's entries keep their order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxneNor.CBus.Commission.Services
{
    public class CBusBridgeCGateAgent : OldDinRailOutputGroupAgent {
        protected override List<string> GetValidAttributes() {
            var validAttributes = base.GetValidAttributes();

            validAttributes.AddRange(new string[] {
                "ClockGenEnable",
                "Burden",
                "BridgeAddress",
                "BridgeCount",
                "ApplicationConnectEnabled"
            });

            return validAttributes;
        }
    }
}
