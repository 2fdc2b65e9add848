namespace IxneNor.CBus.Models;

using System;
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="RelayUpgradeArgs"/>
/// </summary>
public class RelayUpgradeArgs : IFirmwareUpgradeArgs
{
    #region Fields

    /// <summary>
    /// Defines the firmwareimages
    /// </summary>
    private readonly IDictionary<RelayChannelCount, FirmwareImage> firmwareimages;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="RelayUpgradeArgs"/> class.
    /// </summary>
    public RelayUpgradeArgs()
    {
        // The dictionary is created once and never replaced. FirmwareImages hands out this same
        // instance, so callers add images to it directly and it is never null. It holds at most
        // one image per channel count, and assigning the same count again replaces the earlier
        // image.
        this.firmwareimages = new Dictionary<RelayChannelCount, FirmwareImage>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the FirmwareImages
    /// Gets the firmware images that are associated with each channel count (4, 8 and 16 channel).
    /// </summary>
    public IDictionary<RelayChannelCount, FirmwareImage> FirmwareImages => this.firmwareimages;

    /// <summary>
    /// Gets or sets the BlHostApplication
    /// </summary>
    public string BlHostApplication { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the number of channels of the device.
    /// </summary>
    public RelayChannelCount ChannelCount { get; set; }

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
    /// Gets or sets the NccVersion
    /// </summary>
    public string NccVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the SerialPortId
    /// </summary>
    public string SerialPortId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UpgradeNccVersion
    /// </summary>
    public string UpgradeNccVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UpgradeVersion
    /// </summary>
    public string UpgradeVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the PFunc
    /// </summary>
    public Func<byte[], string> PFunc { get; set; }

    #endregion
}
