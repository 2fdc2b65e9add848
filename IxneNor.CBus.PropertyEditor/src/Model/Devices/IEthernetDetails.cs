/*
 * Holds the IP, USB IP and MAC addresses as plain settable strings, with no parsed address types.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface IEthernetDetails
    {
        string IpAddress { get; set; }

        string UsbIpAddress { get; set; }

        string MacAddress { get; set; }
    }
}
