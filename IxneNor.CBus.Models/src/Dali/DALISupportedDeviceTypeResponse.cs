/*
 * Holds supported DaliDeviceType values in a set, so duplicates collapse.
 */
using IxneNor.CBus.Core.Classes;
using System.Collections.Generic;

namespace IxneNor.CBus.Models.Dali
{
    public class DALISupportedDeviceTypeResponse
    {
        public HashSet<DaliDeviceType> DeviceTypes { get; set; }
    }
}
