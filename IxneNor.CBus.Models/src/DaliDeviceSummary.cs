/*
 * Summarises one DALI device from a catalog response for display: its identifier, line number,
 * name, description and caller-supplied index. It adds a DaliDeviceChannelSummary for each of the
 * response's channels, kept in their original order.
 */
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali;
using System.Collections.Generic;

namespace IxneNor.CBus.Models
{
    public class DaliDeviceSummary
    {
        public string Oid { get; set; }

        public int LineNumber { get; set; }

        public int Address { get; set; }

        public int DeviceIndex { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string UnitType { get; set; }

        public List<DaliDeviceChannelSummary> Channels { get; set; }
        /// <summary>
        /// Neither constructor sets this list, so it stays null until a caller assigns it.
        /// </summary>
        public List<int> LightingApplications { get; set; }

        public DaliDeviceSummary()
        {
            Channels = new List<DaliDeviceChannelSummary>();
        }

        public DaliDeviceSummary(DaliCatalogDeviceResponse catalogDevice, int deviceindex)
        {
            Channels = new List<DaliDeviceChannelSummary>();

            Oid = catalogDevice.Oid;
            LineNumber = catalogDevice.LineId;
            var schame = catalogDevice.Schema;
            // The name falls back to 'untitled ' plus the schema name. The description falls back
            // first to the display description for the schema name, then to the schema's own text.
            Name = catalogDevice?.DbParams?.PARAM_COMMON_NAME?.Value ?? "untitled " + schame.Name;
            Description = catalogDevice?.DbParams?.PARAM_COMMON_DESCRIPTION?.Value ?? (DaliConstants.GetDisplayUnitDescription(schame.Name) ?? schame.Desc);
            // UnitType is set to empty, and Address is not set here, so it stays 0.
            UnitType = string.Empty;
            DeviceIndex = deviceindex;

            // Each channel summary decodes its own group bitmask as it is built.
            foreach (var channel in catalogDevice.Channels)
            {
                Channels.Add(new DaliDeviceChannelSummary(channel));
            }
        }
    }
}
