using IxneNor.CBus.Core;
using IxneNor.CBus.Models;


using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// A device found in bootloader mode. It can be identified and shown, but it cannot be upgraded
    /// or given a package from here.
    /// </summary>
    public class BootLoaderFirmwareDeviceViewModel : BaseUpgradableFirmwareDeviceViewModel
    {
        protected override bool ConfirmIdentificationDataForDevice(IDictionary<string, string> actual)
        {
            // Any identification data is accepted, because there is nothing to compare it against
            // in this mode.
            return true;
        }

        protected override Task ExecuteSelectFirmwarePackageAsync()
        {
            // NOTE: This method will always fail for devices in bootloader mode
            throw new NotSupportedException("Firmware package selection is not supported for devices in bootloader mode.");
        }

        /// <summary>
        /// Fixed values, the same for every unit in this mode.
        /// </summary>
        protected override string GetPid()
        {
            return "0073";
        }

        protected override string GetProductImage()
        {
            return Path.Combine(CommonData.CBusDeviceGraphicsDirectory, "c-bus-logo.jpg");
        }

        protected override string GetVid()
        {
            return "15A2";
        }

        public override void ReadIdentificationFromDevice()
        {
            // No version can be read in this mode, so the versions are shown as "N/A".
            CurrentFirmwareVersion = "N/A";
            CurrentNccVersion = "N/A";
        }

        public override Task UpgradeDeviceAsync()
        {
            // NOTE: This method will always fail for devices in bootloader mode.
            //       Upgrading a device in bootloader mode has to be done using a common application.
            throw new NotSupportedException("Firmware upgrades for devices in bootloader mode are not supported.");
        }
    }
}
