/*
 * Wraps a BridgeDevice value and maps it to a localized display name, near and far device labels
 * and a catalogue number. Each property is a switch over the same three enum members. A value
 * outside those members has no matching arm, so reading any of these properties would throw.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    public class NetworkBridgeDevice
    {
        public BridgeDevice BridgeDeviceType { get; set; }

        public string DisplayName => BridgeDeviceType switch
        {
            BridgeDevice._5500NB => Language.Networks.Network_Add_5500NB,
            BridgeDevice._5100B => Language.Networks.Network_Add_5100B,
            BridgeDevice._SLC5500NB => Language.Networks.Network_Add_SLC5500NB
        };

        /// <summary>
        /// 5500NB and SLC5500NB share the same far label. 5100B has its own.
        /// </summary>
        public string FarDevice => BridgeDeviceType switch
        {
            BridgeDevice._5500NB => "BRIDGE2F",
            BridgeDevice._5100B => "BRIDGE1F",
            BridgeDevice._SLC5500NB => "BRIDGE2F"
        };

        /// <summary>
        /// As with FarDevice, 5500NB and SLC5500NB share one near label.
        /// </summary>
        public string NearDevice => BridgeDeviceType switch
        {
            BridgeDevice._5500NB => "BRIDGE2N",
            BridgeDevice._5100B => "BRIDGE1N",
            BridgeDevice._SLC5500NB => "BRIDGE2N"
        };

        public string CatalogNumber => BridgeDeviceType switch
        {
            BridgeDevice._5500NB => "5500NB",
            BridgeDevice._5100B => "5100B",
            BridgeDevice._SLC5500NB => "SLC5500NB"
        };

        /// <summary>
        /// Only the enum is stored. Every other property is recomputed from it on each read.
        /// </summary>
        public NetworkBridgeDevice(BridgeDevice bridgeDevice)
        {
            BridgeDeviceType = bridgeDevice;
        }
    }
}
