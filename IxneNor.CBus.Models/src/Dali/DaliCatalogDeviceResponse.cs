/*
 * Describes a catalog device with schema, line id, channels and DbParams; ChannelCount is a
 * separate property, not computed from Channels.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DaliCatalogDeviceResponse
    {
        public DaliCatalogDeviceSchemaResponse Schema { get; set; }
        public int LineId { get; set; }
        public string Oid { get; set; }
        public int ChannelCount { get; set; }
        public DaliCatalogChannelResponse[] Channels { get; set; }
        public DaliCatalogInstanceParams DbParams { get; set; }
    }
}
