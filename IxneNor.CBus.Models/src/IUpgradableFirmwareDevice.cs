/*
 * Contract for a device whose firmware can be upgraded, combining ReactiveUI change notification
 * with Splat logging. It carries identification, the serial port and interface, progress bounds
 * and text, force-upgrade options and the upgrade result. It also has methods to read
 * identification, check the attached device and run the upgrade asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;

namespace IxneNor.CBus.Models
{
    public interface IUpgradableFirmwareDevice : IReactiveObject, IEnableLogger
    {
        string CurrentFirmwareVersion { get; set; }
        string CurrentNccVersion { get; set; }
        string Description { get; set; }
        IDictionary<string, string> DeviceIdentification { get; }
        string DeviceInstanceId { get; set; }
        string FirmwarePackage { get; set; }
        bool ForceUpgrade { get; set; }
        string ForceUpgradeText { get; set; }
        bool IsExecuting { get; set; }
        bool IsForceUpgradeOptionSupported { get; set; }
        bool IsSelected { get; set; }
        FirmwareOperatingMode OperatingMode { get; set; }
        string Pid { get; }
        string ProductImage { get; }
        int Progress { get; set; }
        int ProgressMaximum { get; set; }
        int ProgressMinimum { get; set; }
        string ProgressText { get; set; }
        /// <summary>
        /// The command takes and returns Unit, so it carries no input or output value.
        /// </summary>
        ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SelectFirmwarePackage { get; set; }
        IFirmwareSerialInterface SerialInterface { get; }
        string SerialPortId { get; set; }
        string Title { get; }
        FirmwareUpgradeResult Result { get; set; }
        string Vid { get; }
        bool AttachedDeviceMatchesExpected();
        void ReadIdentificationFromDevice();
        Task UpgradeDeviceAsync();
    }
}
