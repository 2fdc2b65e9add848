namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using IxneNor.CBus.Models;

    /// <summary>
    /// Updates the firmware of one kind of device; BaseFirmwareUpdater holds the shared steps.
    /// </summary>
    public interface IFirmwareUpdater
    {
        FirmwareOperatingMode Mode { get; set; }

        FirmwareUpgradeResult UpgradeFirmware(IFirmwareUpgradeArgs upgradeArgs, IProgress<string> progress);
    }
}
