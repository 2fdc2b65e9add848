/*
 * Pairs a serial and a GTIN, both stored as 64-bit long values.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DALIGtinSerialResponse
    {
        public long Serial { get; set; }
        public long Gtin { get; set; }
    }
}
