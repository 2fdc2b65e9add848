namespace IxneNor.CBus.Models;

using System;
using System.Text.RegularExpressions;

/// <summary>
/// Defines the <see cref="UsbDeviceInfo"/>
/// </summary>
public class UsbDeviceInfo
{
    #region Fields

    /// <summary>
    /// Defines the pnpdeviceid
    /// </summary>
    private string pnpdeviceid = string.Empty;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="UsbDeviceInfo"/> class.
    /// </summary>
    public UsbDeviceInfo()
    {
        this.Description = string.Empty;
        this.Pid = string.Empty;
        this.PnpDeviceId = string.Empty;
        this.SerialPortId = string.Empty;
        this.Vid = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsbDeviceInfo"/> class.
    /// </summary>
    /// <param name="description">The description<see cref="string"/></param>
    /// <param name="serialportid">The serialportid<see cref="string"/></param>
    public UsbDeviceInfo(string description, string serialportid)
    {
        this.Description = description;
        this.Pid = string.Empty;
        this.PnpDeviceId = string.Empty;
        this.SerialPortId = serialportid;
        this.Vid = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsbDeviceInfo"/> class.
    /// </summary>
    /// <param name="description">The description<see cref="string"/></param>
    /// <param name="deviceid">The deviceid<see cref="string"/></param>
    /// <param name="serialportid">The serialportid<see cref="string"/></param>
    public UsbDeviceInfo(string description, string deviceid, string serialportid)
    {
        // Vid and Pid are cleared before PnpDeviceId is set because that setter fills them from a
        // USB device id. Clearing them afterwards would wipe the parsed values.
        this.Pid = string.Empty;
        this.Vid = string.Empty;

        this.Description = description;
        this.PnpDeviceId = deviceid;
        this.SerialPortId = serialportid;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the Description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the Pid
    /// </summary>
    public string Pid { get; set; }

    /// <summary>
    /// Gets or sets the PnpDeviceId
    /// </summary>
    public string PnpDeviceId
    {
        get => this.pnpdeviceid;

        set
        {
            // Parsing runs only when the id actually changes. An id without "USB\" leaves the
            // previous Vid and Pid as they were.
            if (value != this.pnpdeviceid)
            {
                this.pnpdeviceid = value;

                if (this.pnpdeviceid.Contains("USB\\"))
                {
                    GetVidAndPid(this.PnpDeviceId, out string vid, out string pid);

                    this.Vid = vid;
                    this.Pid = pid;
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the SerialPortId
    /// </summary>
    public string SerialPortId { get; set; }

    /// <summary>
    /// Gets or sets the Vid
    /// </summary>
    public string Vid { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// The GetVidAndPid
    /// </summary>
    /// <param name="source">The source<see cref="string"/></param>
    /// <param name="vid">The vid<see cref="string"/></param>
    /// <param name="pid">The pid<see cref="string"/></param>
    private static void GetVidAndPid(string source, out string vid, out string pid)
    {
        // Matching is case-sensitive and takes the four characters after the prefix.
        // "USB\VID_1A2B&PID_3C4D\5" gives Vid "1A2B" and Pid "3C4D", while a lowercase "vid_"
        // finds nothing.
        var re_pid = new Regex("PID_[0-9A-Z]{4}", RegexOptions.Compiled);
        var re_vid = new Regex("VID_[0-9A-Z]{4}", RegexOptions.Compiled);

        var matchVid = re_vid.Match(source);
        // The slice drops the four-character "VID_" prefix. No match gives an empty string.
        vid = matchVid.Success ? matchVid.Value[4..] : string.Empty;

        var matchPid = re_pid.Match(source);
        pid = matchPid.Success ? matchPid.Value[4..] : string.Empty;
    }

    /// <summary>
    /// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
    /// </summary>
    /// <returns>A <see cref="string"/> that represents the current <see cref="object"/>.</returns>
    public override string ToString() => $"{typeof(UsbDeviceInfo).Name}: SerialPortId = {this.SerialPortId}, Description = {this.Description}, Vid = {this.Vid}, Pid = {this.Pid}";

    #endregion
}
