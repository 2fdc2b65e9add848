/*
 * Copies a DaliCatalogDevice into a flat, mostly read-only view model for listing catalog entries.
 * It takes the unit's display title and display description rather than its raw description, and
 * builds a one-line Display text.
 */
using IxneNor.CBus.Core.Classes;
using System.Collections.Generic;

namespace IxneNor.CBus.Models
{
    public class DaliCatalogDeviceModel
    {
        public DaliCatalogDeviceModel(DaliCatalogDevice unit)
        {
            NameKey = unit.Name;
            DisplayUnitTitle = unit.DisplayUnitTitle;
            // The list reference is shared with the source unit, not copied.
            ChannelsFeatureTypes = unit.ChannelsFeatureTypes;
            Category = unit.Category;
            Description = unit.DisplayDescription;
            ChannelCount = unit.ChannelCount;
            Author = unit.Author;
            // Two spaces separate the title from the bracketed details, e.g. title 'Dimmer',
            // category 'Lighting', description 'Two channel', author 'Admin' and 2 channels give
            // 'Dimmer  [Lighting, Two channel, Admin, 2]'.
            Display = $"{DisplayUnitTitle}  [{Category}, {Description}, {Author}, {ChannelCount}]";
            // DaliCatalogDevice does not override GetHashCode, so this is the default object hash
            // and can differ between two devices with equal fields.
            Identifier = unit.GetHashCode();
        }

        public string NameKey { get; set; }

        public string DisplayUnitTitle { get; set; }

        public int ChannelCount { get; }

        public string Author { get; }

        public List<HashSet<DaliCatalogChannelType>> ChannelsFeatureTypes { get; }

        public string Category { get; }

        public string Description { get; }

        public string Display { get; set; }

        public int Identifier { get; }
    }
}
