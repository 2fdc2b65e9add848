/*
 * Holds one channel status row: a property name, a header flag, and nullable string values.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class ChannelStatus
    {
        public string? StatusPropertyName { get; set; }

        public bool IsHeader { get; set; } = false;

        public List<string?>? StatusPropertyValue { get; set; }
    }
}
