/*
 * Serial-port contract for talking to firmware devices. The port settings use System.IO.Ports
 * types, and every command takes the port id as a string. Query commands return string-to-string
 * dictionaries, the controlled-item update returns a DeviceResponse, and the NCC update returns a
 * bool, with an overload that also takes an interval.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace IxneNor.CBus.Models
{
    public interface IFirmwareSerialInterface
    {
        int BaudRate { get; set; }
        int ControlledItemCount { get; set; }
        int DataBits { get; set; }
        Handshake Handshake { get; set; }
        Parity Parity { get; set; }
        StopBits StopBits { get; set; }
        void SendBootLoaderCommand(string portid);
        DeviceResponse SendControlledItemUpdateCommand(string portid, int channelid);
        IDictionary<string, string> SendControlledItemInformationCommand(string portid, int itemid);
        IDictionary<string, string> SendDeviceStatusCommand(string portid);
        IDictionary<string, string> SendIdentifyCommand(string portid);
        IDictionary<string, string> SendNccIdentifyCommand(string portid);
        bool SendNccUpdateCommand(string portid);
        bool SendNccUpdateCommand(string portid, int interval);
        void SendRestartCommand(string portid);
    }
}
