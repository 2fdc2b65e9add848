/*
 * Declares firmware upgrade support for attached devices: a device cache keyed by string id,
 * adding and removing devices by id, looking up serial port ids, connection checks for each device
 * kind, and an async upgrade of selected devices with an upgrading flag.
 */
using DynamicData;
using IxneNor.CBus.Models;
using System.Threading.Tasks;

namespace IxneNor.CBus.Services
{
    public interface IFirmwareService
    {
        IObservableCache<IUpgradableFirmwareDevice, string> Devices { get; }

        bool IsUpgrading { get; }

        void AddDevice(string deviceid, string vid, string pid);

        /// <summary>
        /// Returns both parts through out parameters instead of a tuple or result type.
        /// </summary>
        void ExtractVidAndPid(string deviceid, out string vid, out string pid);

        string GetDali2GatewaySerialPortId();

        string GetDali2GatewayLineASerialPortId();

        string GetDali2GatewayLineBSerialPortId();

        string GetDinOutputControlSerialPortId();

        string GetEdltSerialPortId();

        string GetEdltNxpSerialPortId();

        string GetKeyInputSerialPortId();

        string GetOccupancySensorSerialPortId();

        bool IsDali2GatewayBootLoaderDeviceConnected();

        bool IsDali2GatewayFlashLoaderDeviceConnected();

        bool IsDali2GatewayLineASerialDeviceConnected();

        bool IsDali2GatewayLineBSerialDeviceConnected();

        bool IsDali2GatewaySerialDeviceConnected();

        bool IsDinOutputControlDeviceConnected();

        bool IsEdltDeviceConnnected();

        bool IsEdltNxpDeviceConnected();

        bool IsKeyInputSerialDeviceConnected();

        bool IsNccBootloaderDeviceConnected();

        /// <summary>
        /// Takes a serial port id string, such as one returned by the getters above.
        /// </summary>
        bool IsSerialDeviceADigitalDimmer(string serialPortId);

        bool IsSerialDeviceARelay(string serialPortId);

        void RefreshAttachedDevices();

        void RemoveDevice(string deviceid);

        Task UpgradeSelectedDevicesAsync();
    }
}
