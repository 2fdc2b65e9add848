/*
 * Maps the Calculator XML element to three integer limits: maximum supply current, minimum
 * impedance and maximum impedance.
 */
using System.Xml.Serialization;

namespace IxneNor.CBus.Models
{
    [XmlRoot(ElementName = "Calculator")]
    public class Calculator
    {
        [XmlElement(ElementName = "MaxSupplyCurrent")]
        public int MaxSupplyCurrent;
        
        [XmlElement(ElementName = "MinImpedance")]
        public int MinImpedance;
        
        [XmlElement(ElementName = "MaxImpedance")]
        public int MaxImpedance;
    }
}
