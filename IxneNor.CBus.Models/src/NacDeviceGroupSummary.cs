/*
 * A plain data holder for a device group summary, with no behaviour of its own. It carries an
 * identifier, tag, address, description, display text, location reference, device name, group
 * identifier and a sequence of custom properties.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.Models
{
    public class NacDeviceGroupSummary
    {
        public string OID { get; set; }

        public string TagName { get; set; }

        public int Address { get; set; }

        public string Description { get; set; }

        public string Display { get; set; }

        public string LocationReference { get; set; }

        /// <summary>
        /// Nothing here initialises this sequence, so it is null until assigned.
        /// </summary>
        public IEnumerable<CustomProperty> CustomAttributes { get; set; }

        public string DeviceName { get; set; }

        public string DeviceGroupId { get; set; }
    }
}
