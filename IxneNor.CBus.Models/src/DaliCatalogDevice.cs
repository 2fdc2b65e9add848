/*
 * Holds one DALI catalog entry: its name, category, description, author and, for each channel, the
 * set of channel feature types. Setting the feature-type list also rebuilds a parallel display
 * view that maps each type to a display string. The name drives the display title, a description
 * override and a hidden flag.
 */
using IxneNor.CBus.Core.Classes;
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.Models
{
    public class DaliCatalogDevice
    {
        public string Category { get; set; } = string.Empty;

        /// <summary>
        /// Assigning null leaves the previous DisplayDeviceTypes in place, because
        /// UpdateDisplayDeviceTypes returns early on null.
        /// </summary>
        public List<HashSet<DaliCatalogChannelType>> ChannelsFeatureTypes { get => _channelsFeatureTypes; set { _channelsFeatureTypes = value; UpdateDisplayDeviceTypes(); } }

        public IEnumerable<IEnumerable<string>> DisplayDeviceTypes { get => _displayDeviceTypes; }

        public string Description { get; set; }

        public string DisplayDescription => DaliConstants.GetDisplayUnitDescription(Name) ?? Description;

        public string Name { get; set; }

        public string DisplayUnitTitle => DaliConstants.GetDisplayUnitTitle(Name);

        public string Author { get; set; }

        public int ChannelCount => ChannelsFeatureTypes?.Count ?? 0;

        /// <summary>
        /// True when Name contains the marker text in any letter case, for example 'Relay
        /// HideInCatalog=TRUE'.
        /// </summary>
        public bool HideInCatalog => Name.Contains("HideInCatalog=true", System.StringComparison.OrdinalIgnoreCase);

        private List<HashSet<DaliCatalogChannelType>> _channelsFeatureTypes = null;
        private IEnumerable<IEnumerable<string>> _displayDeviceTypes = null;

        private void UpdateDisplayDeviceTypes()
        {
            if (_channelsFeatureTypes == null)
            {
                return;
            }
            // The projection is deferred, so ToDaliDisplayDeviceType runs each time
            // DisplayDeviceTypes is enumerated, and it reflects later edits to the list and its
            // inner sets.
            _displayDeviceTypes = _channelsFeatureTypes.Select(ch => ch.Select(f => DaliConstants.ToDaliDisplayDeviceType(f)));
        }
    }
}
