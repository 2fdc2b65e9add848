/*
 * Three nested summary shapes: a gateway summary holds an array of lines, and each line holds an
 * array of channel entries, all as plain settable values.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DaliNacSummaryResponse
    {
        public string GatewayName { get; set; }
        
        public string GatewayUnitOid { get; set; }
        
        public int GatewayUnitAddress { get; set; }
        
        public DaliNacLineSummary[] Lines { get; set; }
    }

    public class DaliNacLineSummary
    {
        public string LineName { get; set; }
        
        public DaliNacChannelSummary[] Channels { get; set; }
    }

    public class DaliNacChannelSummary
    {
        /// <summary>
        /// DaliOid is an int here, while the gateway types carry their Oid as a string.
        /// </summary>
        public int DaliOid { get; set; }
        
        public string EmergencyName { get; set; }
        
        public string NacGroupAddress { get; set; }
        
        public string NacMode { get; set; }
        
        public string NacLightSourceLife { get; set; }
    }
}
