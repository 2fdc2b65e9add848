/*
 * Summarises a catalog by name, description and author, with one set of channel feature types per
 * list entry.
 */
using IxneNor.CBus.Core.Classes;
using System.Collections.Generic;

namespace IxneNor.CBus.Models.Dali
{
       public class DaliCatalogSummaryResponse
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public List<HashSet<DaliCatalogChannelType>> ChannelsFeatureTypes { get; set; }
    }  
}
