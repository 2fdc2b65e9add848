/*
 * Describes one catalog channel: its schema, identifiers, short address, reconciliation flags, the
 * linked DaliEcgResponse and its stored DbParams.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DaliCatalogChannelResponse
    {
        public DaliCatalogChannelSchemaResponse Schema { get; set; }
        public int DaliOid { get; set; }
        public int ShortAddress { get; set; }
        public bool Reconciled { get; set; }
        public bool Unallocated { get; set; }
        public string Oid { get; set; }
        public DaliEcgResponse DaliEcg { get; set; }
        public DaliCatalogInstanceParams DbParams { get; set; }
    }
}
