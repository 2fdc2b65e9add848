using System.Collections.Generic;
using System.Xml.Serialization;
using IxneNor.CBus.Core.Services.CGate.Models;
using IxneNor.CBus.Models.Core;
using IxneNor.CBus.Models.Core.CustomProperties;
using IxneNor.CBus.Models.Core.Exceptions;
using IxneNor.CBus.Models.Core.Models;
using IxneNor.CBus.Models.Services.Core.DeviceModel;
using IxneNor.CBus.Models.Services.Core.DomainModel;
using IxneNor.CBus.Models.Services.Core.SerialNumber;
using IxneNor.CBus.Commission.Resources.Strings;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Bridge units accept every name from OldDinRailOutputGroupAgent plus these five unit-wide
    /// names. No per-channel names are added here.
    /// </summary>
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
