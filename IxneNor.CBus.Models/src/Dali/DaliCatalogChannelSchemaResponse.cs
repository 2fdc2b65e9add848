/*
 * Names and describes a channel schema and holds its channel types as a set without duplicates.
 */
using IxneNor.CBus.Core.Classes;
using System.Collections.Generic;

namespace IxneNor.CBus.Models.Dali
{
    public class DaliCatalogChannelSchemaResponse
    {
        public string Name { get; set; }
        public string Desc { get; set; }
        public HashSet<DaliCatalogChannelType> Types { get; set; }
    }
}
