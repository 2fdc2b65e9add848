namespace IxneNor.CBus.Models;

using System;

/// <summary>
/// Defines the <see cref="KeyInputUpgradeArgs"/>
/// </summary>
public class KeyInputUpgradeArgs : IFirmwareUpgradeArgs
{
    #region Properties

    /// <summary>
    /// Gets or sets the BlHostApplication
    /// </summary>
    public string BlHostApplication { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the FirmwarePackage
    /// </summary>
    public string FirmwarePackage { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the FirmwarePackageVersion
    /// </summary>
    public string FirmwarePackageVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the FirmwareVersion
    /// </summary>
    public string FirmwareVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the SerialPortId
    /// </summary>
    public string SerialPortId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UpgradeVersion
    /// </summary>
    public string UpgradeVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the firmware image to be used for upgrade.
    /// </summary>
    public FirmwareImage Firmware { get; set; }

    /// <summary>
    /// Gets or sets the PFunc
    /// </summary>
    public Func<byte[], string> PFunc { get; set; }

    #endregion
}
