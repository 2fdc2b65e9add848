/*
 * Gateway description. Modified is nullable, so an absent value stays null rather than becoming
 * zero, and Lines holds an array of strings.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DaliGatewayResponse
    {
        public string Name { get; set; }
        public string Oid { get; set; }
        public int UnitAddress { get; set; }
        public int NetworkNumber { get; set; }
        public double? Modified { get; set; }
        public bool HasSession { get; set; }
        
        public string[] Lines { get; set; }
    }
}
