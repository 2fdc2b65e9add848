/*
 * Keeps a live list of USB-attached C-Bus devices whose firmware can be upgraded, holding them in
 * a DynamicData cache keyed by device instance id that callers read through Devices. Entries come
 * from a full rescan or from single hot-plug events. A rescan clears the cache and asks WMI for
 * serial ports, matched by caption, and for USB PnP entities, matched by VID/PID. A hot-plug event
 * goes through AddDevice or RemoveDevice with a PnP id whose VID and PID ExtractVidAndPid parses
 * out. A set of Is...Connected and Get...SerialPortId helpers answer presence and COM-port
 * questions with WMI queries for fixed VID/PID pairs. Selected devices are upgraded one after
 * another, and while any device reports it is executing, the service refuses project closing
 * through the ProjectIsClosing interaction.
 */
namespace IxneNor.CBus.Commission.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Management;
    using DynamicData;
    using ReactiveUI;
    using Splat;
    using IxneNor.CBus.Core.Classes;
    using IxneNor.CBus.Commission.ViewModels;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Services;
    using static IxneNor.CBus.Core.Interactions;
    public class FirmwareService : BaseService, IFirmwareService
    {
        #region Fields
        /// <summary>
        /// Keyed by DeviceInstanceId, so AddOrUpdate with an id already present replaces that entry
        /// instead of adding a second one. All writes go through this field, while outside code
        /// sees only the read-only Devices view.
        /// </summary>
        private readonly SourceCache<IUpgradableFirmwareDevice, string> devices;
        /// <summary>
        /// The dialog and scheduler services are handed only to eDLT view models built during a
        /// rescan. Every other view model here is created with nulls.
        /// </summary>
        private readonly IDialogService dialogservice;
        private readonly ISchedulerService schedulerservice;
        #endregion
        #region Constructors and Destructors
        public FirmwareService()
        {
            Log.Trace("Entered constructor");
            // Resolved from the Splat locator at construction, so the registrations must exist
            // first. Splat returns null for an unregistered type, and nothing here checks for
            // that.
            this.schedulerservice = Locator.Current.GetService<ISchedulerService>();
            this.dialogservice = Locator.Current.GetService<IDialogService>();
            this.devices = new SourceCache<IUpgradableFirmwareDevice, string>(device => device.DeviceInstanceId);
            this.Devices = this.devices.AsObservableCache();

            // Stays registered for the life of the service. Each close request runs
            // HandleProjectIsClosing, which can refuse it while an upgrade is running.
            ProjectIsClosing.RegisterHandler(interaction => this.HandleProjectIsClosing(interaction));
            Log.Trace("Exited constructor");
        }
        #endregion
        #region Public Properties
        public IObservableCache<IUpgradableFirmwareDevice, string> Devices { get; }
        /// <summary>
        /// Computed from the live cache on every read, so it reflects devices added or removed
        /// since the last check. An empty cache gives false.
        /// </summary>
        public bool IsUpgrading
        {
            get
            {
                return this.Devices.Items.Any(x => x.IsExecuting);
            }
        }
        #endregion
        #region Public Methods and Operators
        /// <summary>
        /// Adds or refreshes one device after a hot-plug, using the PnP id and the VID/PID parsed
        /// from it. deviceid is not checked and becomes the cache key, while vid and pid must be
        /// non-blank. A pair outside the eDLT and gateway sets that has no cached entry adds
        /// nothing.
        /// </summary>
        public void AddDevice(string deviceid, string vid, string pid)
        {
            this.Log.Trace("Entered AddDevice");
            if (string.IsNullOrWhiteSpace(vid))
            {
                throw new ArgumentNullException(nameof(vid));
            }
            if (string.IsNullOrWhiteSpace(pid))
            {
                throw new ArgumentNullException(nameof(pid));
            }
            // Looks up by exact id first, then falls back to any cached entry of the matching
            // type. A device that re-enumerates under a new id therefore reuses its earlier entry.
            IUpgradableFirmwareDevice device = this.FindExistingDevice(deviceid, vid, pid);
            if (device == null)
            {
                if (IsEdltDevice(vid, pid))
                {
                    // Throws when WMI lists no serial port with exactly this vid and pid. The
                    // exception leaves AddDevice with the cache unchanged.
                    device = this.GetEdltDevice(deviceid, vid, pid);
                }
                else if (IsDali2GatewayDevice(vid, pid))
                {
                    // These pairs are the gateway's HID modes, which no serial port reports.
                    var mode = this.GetDali2GatewayModeFromVidAndPid(vid, pid);
                    // Only 1FC9/0135 and 15A2/0073 pass IsDali2GatewayDevice, so mode is
                    // BootLoader or FlashLoader here. For example, 1FC9/0135 passes bootloader
                    // true and flashloader false.
                    device = this.GetDali2GatewayDevice(deviceid, vid, pid, mode == FirmwareOperatingMode.BootLoader, mode == FirmwareOperatingMode.FlashLoader);
                }
            }
            else
            {
                // The existing entry is kept, and only a gateway entry's mode is moved to match the
                // pair the device now reports. An NCC bootloader entry for 15A2/0073 stays as it is.
                if (IsDali2GatewayDevice(vid, pid))
                {
                    (device as Dali2GatewayFirmwareDeviceViewModel)?.UpdateMode(vid, pid);
                }
            }
            // A reused entry keeps its own DeviceInstanceId, so AddOrUpdate replaces it under that
            // earlier key rather than under deviceid.
            if (device != null)
            {
                // Identification is read before AddOrUpdate, and this also happens for an entry
                // that was already cached.
                device.ReadIdentificationFromDevice();
                this.devices.AddOrUpdate(device);
            }
            this.Log.Trace("Exited AddDevice");
        }
        /// <summary>
        /// Pulls the four characters after "VID_" and "PID_" out of a PnP id. For example,
        /// "USB\VID_166A&amp;PID_0306\5&amp;1A2B" gives vid "166A" and pid "0306". A missing tag
        /// yields an empty string. The character classes allow only digits and upper-case letters,
        /// so a lower-case id such as "vid_166a" does not match.
        /// </summary>
        public void ExtractVidAndPid(string deviceid, out string vid, out string pid)
        {
            this.Log.Debug("deviceid = " + deviceid);
            var pidRegEx = new Regex(@"PID_[0-9A-Z]{4}", RegexOptions.Compiled);
            var vidRegEx = new Regex(@"VID_[0-9A-Z]{4}", RegexOptions.Compiled);
            var vidMatch = vidRegEx.Match(deviceid);
            // Substring(4, Length - 4) drops the four-character "VID_" prefix and leaves the four
            // matched characters. The pid line below does the same.
            vid = vidMatch.Success ? vidMatch.Value.Substring(4, vidMatch.Value.Length - 4) : string.Empty;
            this.Log.Debug("vid = " + vid);
            var pidMatch = pidRegEx.Match(deviceid);
            pid = pidMatch.Success ? pidMatch.Value.Substring(4, pidMatch.Value.Length - 4) : string.Empty;
            this.Log.Debug("pid = " + pid);
        }
        /// <summary>
        /// Builds entries for PnP entities whose VID/PID is a loader pair. These entries carry no
        /// serial port, so SerialPortId is empty and their identification is not read during the
        /// scan.
        /// </summary>
        private IList<IUpgradableFirmwareDevice> FindAttachedHidDevices()
        {
            this.Log.Info("Searching for attached HID devices...");
            const string query = "SELECT * FROM Win32_PnPEntity WHERE Description LIKE 'USB%'";
            var searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            try
            {
                var results = searcher.Get().Cast<ManagementObject>().ToList();
                var devicelist = new List<IUpgradableFirmwareDevice>();
                foreach (var device in results)
                {
                    var vid = string.Empty;
                    var pid = string.Empty;
                    this.ExtractVidAndPid((string)device.GetPropertyValue("DeviceID"), out vid, out pid);
                    // The NCC test runs first, and 15A2/0073 also passes IsDali2GatewayDevice.
                    // That pair therefore always becomes a bootloader entry here, and the gateway
                    // branch only takes 1FC9/0135.
                    if (IsNccBootloaderDevice(vid, pid))
                    {
                        var bootloader = new BootLoaderFirmwareDeviceViewModel
                        {
                            DeviceInstanceId = (string)device.GetPropertyValue("DeviceID"),
                            OperatingMode = FirmwareOperatingMode.BootLoader,
                            SerialPortId = string.Empty,
                        };
                        devicelist.Add(bootloader);
                        this.Log.Info("Found NCC bootloader device " + bootloader.DeviceInstanceId);
                    }
                    else if (IsDali2GatewayDevice(vid, pid))
                    {
                        // The only pair reaching this branch is 1FC9/0135, which
                        // GetDali2GatewayModeFromVidAndPid maps to BootLoader.
                        var gateway = new Dali2GatewayFirmwareDeviceViewModel(null, null, null)
                        {
                            DeviceInstanceId = (string)device.GetPropertyValue("DeviceID"),
                            OperatingMode = this.GetDali2GatewayModeFromVidAndPid(vid, pid),
                            SerialPortId = string.Empty,
                        };
                        devicelist.Add(gateway);
                        this.Log.Info("Found device " + gateway.DeviceInstanceId);
                    }
                }
                this.Log.Info("Search complete");
                return devicelist;
            }
            finally
            {
                // Disposes the searcher even when the query or a cast throws. The exception still
                // propagates to RefreshAttachedDevices.
                searcher?.Dispose();
            }
        }
        /// <summary>
        /// Matches each WMI serial port by its caption, ignoring case, and the first matching
        /// branch wins. Ports with other captions are skipped. Each built entry has its
        /// identification read as it is listed, so a scan talks to every recognised device.
        /// </summary>
        private IList<IUpgradableFirmwareDevice> FindAttachedSerialDevices()
        {
            this.Log.Info("Searching for attached serial port devices...");
            var attached = GetRawSerialDeviceList();
            var devicelist = new List<IUpgradableFirmwareDevice>();
            foreach (UsbDeviceInfo usbdev in attached)
            {
                IUpgradableFirmwareDevice device = null;
                if (usbdev.Description.Contains("eDLT Diagnostic Interface", StringComparison.OrdinalIgnoreCase))
                {
                    device = new EdltFirmwareDeviceViewModel(this.dialogservice, this.schedulerservice)
                    {
                        Description = usbdev.Description,
                        DeviceInstanceId = usbdev.PnpDeviceId,
                        OperatingMode = FirmwareOperatingMode.Normal,
                        SerialPortId = usbdev.SerialPortId,
                    };
                }
                else if (usbdev.Description.Contains("C-Bus DALI-2 Gateway Diagnostic Interface", StringComparison.OrdinalIgnoreCase))
                {
                    device = new Dali2GatewayFirmwareDeviceViewModel(null, null, null)
                    {
                        Description = usbdev.Description,
                        DeviceInstanceId = usbdev.PnpDeviceId,
                        OperatingMode = FirmwareOperatingMode.Normal,
                        SerialPortId = usbdev.SerialPortId,
                    };
                }
                else if (usbdev.Description.Contains("C-Bus DIN Output Unit Diagnostic Interface", StringComparison.OrdinalIgnoreCase))
                {
                    // The DIN output unit caption covers both dimmers and relays, so the port is
                    // asked to identify itself. It is checked first as a dimmer and, only if that
                    // fails, again as a relay. A port that answers neither, or does not answer, is
                    // left out of the list.
                    if (this.IsSerialDeviceADigitalDimmer(usbdev.SerialPortId))
                    {
                        device = new DigitalDimmerFirmwareDeviceViewModel(null, null, null)
                        {
                            Description = usbdev.Description,
                            DeviceInstanceId = usbdev.PnpDeviceId,
                            OperatingMode = FirmwareOperatingMode.Normal,
                            SerialPortId = usbdev.SerialPortId,
                        };
                    }
                    else if (this.IsSerialDeviceARelay(usbdev.SerialPortId))
                    {
                        device = new RelayFirmwareDeviceViewModel(null, null, null)
                        {
                            Description = usbdev.Description,
                            DeviceInstanceId = usbdev.PnpDeviceId,
                            OperatingMode = FirmwareOperatingMode.Normal,
                            SerialPortId = usbdev.SerialPortId,
                        };
                    }
                }
                else if (usbdev.Description.Contains("C-Bus Key Unit Diagnostic Interface", StringComparison.OrdinalIgnoreCase))
                {
                    device = new KeyInputFirmwareDeviceViewModel(null, null, null)
                    {
                        Description = usbdev.Description,
                        DeviceInstanceId = usbdev.PnpDeviceId,
                        OperatingMode = FirmwareOperatingMode.Normal,
                        SerialPortId = usbdev.SerialPortId,
                    };
                }
                if (device != null)
                {
                    devicelist.Add(device);
                    device.ReadIdentificationFromDevice();
                    this.Log.Info("Found device " + device.DeviceInstanceId + " on " + device.SerialPortId);
                }
            }
            this.Log.Info("Search complete");
            return devicelist;
        }
        /// <summary>
        /// An exact id match wins. Otherwise the VID/PID decides which view-model type to look for,
        /// and the first cached entry of that type is returned, so with two devices of one type the
        /// first in the cache is chosen. The tests run in order, so 15A2/0073 is settled by the
        /// gateway test, which returns its result even when that is null.
        /// </summary>
        private IUpgradableFirmwareDevice FindExistingDevice(string deviceid, string vid, string pid)
        {
            var lookup = this.devices.Lookup(deviceid);
            if (lookup.HasValue)
            {
                return lookup.Value;
            }

            if (IsEdltDevice(vid, pid))
            {
                return this.devices.Items.FirstOrDefault(x => x is EdltFirmwareDeviceViewModel);
            }

            if (IsDali2GatewayDevice(vid, pid))
            {
                return this.devices.Items.FirstOrDefault(x => x is Dali2GatewayFirmwareDeviceViewModel);
            }

            if (IsDinOutputControlDevice(vid, pid))
            {
                return this.devices.Items.FirstOrDefault(
                    x => x is DigitalDimmerFirmwareDeviceViewModel || x is RelayFirmwareDeviceViewModel);
            }

            if (IsKeyInputDevice(vid, pid))
            {
                return this.devices.Items.FirstOrDefault(x => x is KeyInputFirmwareDeviceViewModel);
            }

            return null;
        }
        /// <summary>
        /// Returns one UsbDeviceInfo per Win32_SerialPort, built from Caption, PNPDeviceID and
        /// DeviceID (the COM port name, such as "COM3"). The order is whatever WMI returns.
        /// </summary>
        private static IList<UsbDeviceInfo> GetRawSerialDeviceList()
        {
            const string query = "SELECT * FROM Win32_SerialPort";
            var searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            try
            {
                var portlist = searcher.Get().Cast<ManagementObject>()
                    .Select(port => new UsbDeviceInfo((string)port["Caption"], (string)port["PNPDeviceID"], (string)port["DeviceID"])).ToList();
                return portlist;
            }
            finally
            {
                searcher?.Dispose();
            }
        }
        /// <summary>
        /// Maps a gateway VID/PID to its mode by exact, case-sensitive comparison, unlike the
        /// Contains-based Is... checks. For example, "166a"/"0306" passes no test and throws
        /// ArgumentException, while blank input throws ArgumentNullException.
        /// </summary>
        private FirmwareOperatingMode GetDali2GatewayModeFromVidAndPid(string vid, string pid)
        {
            if (string.IsNullOrWhiteSpace(vid))
            {
                this.Log.Debug("vid is null");
                throw new ArgumentNullException(nameof(vid));
            }
            if (string.IsNullOrWhiteSpace(pid))
            {
                this.Log.Debug("pid is null");
                throw new ArgumentNullException(nameof(pid));
            }
            if (vid == "166A" && pid == "0306")
            {
                this.Log.Debug($"Detected DALI-2 Gateway in {FirmwareOperatingMode.Normal} mode");
                return FirmwareOperatingMode.Normal;
            }
            if (vid == "1FC9" && pid == "0135")
            {
                this.Log.Debug($"Detected DALI-2 Gateway in {FirmwareOperatingMode.BootLoader} mode");
                return FirmwareOperatingMode.BootLoader;
            }
            if (vid == "15A2" && pid == "0073")
            {
                this.Log.Debug($"Detected DALI-2 Gateway in {FirmwareOperatingMode.FlashLoader} mode");
                return FirmwareOperatingMode.FlashLoader;
            }
            throw new ArgumentException($"VID {vid} and PID {pid} is not a recognised DALI-2 Gateway mode");
        }
        /// <summary>
        /// Uses the same exact-match pattern as the gateway mapping. Here 15A2/0073 means
        /// BootLoader, while the gateway mapping reads the same pair as FlashLoader.
        /// </summary>
        private FirmwareOperatingMode GetDinOutputControlModeFromVidAndPid(string vid, string pid)
        {
            if (string.IsNullOrWhiteSpace(vid))
            {
                this.Log.Debug("vid is null");
                throw new ArgumentNullException(nameof(vid));
            }
            if (string.IsNullOrWhiteSpace(pid))
            {
                this.Log.Debug("pid is null");
                throw new ArgumentNullException(nameof(pid));
            }
            if (vid == "166A" && pid == "0402")
            {
                this.Log.Debug($"Detected DIN output control device in {FirmwareOperatingMode.Normal} mode");
                return FirmwareOperatingMode.Normal;
            }
            if (vid == "15A2" && pid == "0073")
            {
                this.Log.Debug($"Detected DIN output control device in {FirmwareOperatingMode.BootLoader} mode");
                return FirmwareOperatingMode.BootLoader;
            }
            throw new ArgumentException($"VID {vid} and PID {pid} is not a recognised DIN output control mode");
        }
        /// <summary>
        /// Key input units use 166A/0502 in Normal mode and share the 15A2/0073 pair as their
        /// bootloader.
        /// </summary>
        private FirmwareOperatingMode GetKeyInputModeFromVidAndPid(string vid, string pid)
        {
            if (string.IsNullOrWhiteSpace(vid))
            {
                this.Log.Debug("vid is null");
                throw new ArgumentNullException(nameof(vid));
            }
            if (string.IsNullOrWhiteSpace(pid))
            {
                this.Log.Debug("pid is null");
                throw new ArgumentNullException(nameof(pid));
            }
            if (vid == "166A" && pid == "0502")
            {
                this.Log.Debug($"Detected key input device in {FirmwareOperatingMode.Normal} mode");
                return FirmwareOperatingMode.Normal;
            }
            if (vid == "15A2" && pid == "0073")
            {
                this.Log.Debug($"Detected key input device in {FirmwareOperatingMode.BootLoader} mode");
                return FirmwareOperatingMode.BootLoader;
            }
            throw new ArgumentException($"VID {vid} and PID {pid} is not a recognised key input mode");
        }
        /// <summary>
        /// Sets a refusing notification only while an upgrade is running. Otherwise it leaves the
        /// output unset, so this handler gives no answer to the request.
        /// </summary>
        private void HandleProjectIsClosing(IInteractionContext<Unit, ProjectClosingNotification> interaction)
        {
            this.Log.Info("Checking for active firmware updates in response to application close request");
            if (this.IsUpgrading)
            {
                this.Log.Warn("Active firmware updates found - denying close request");
                // The false flag refuses the close, and ProjectComponents.FirmwareUpdate names
                // this component as the one refusing it.
                interaction.SetOutput(new ProjectClosingNotification(false, ProjectComponents.FirmwareUpdate));
            }
            else
            {
                this.Log.Info("No active firmware updates found");
            }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads (1FC9 and 0135) or (15A2 and 0073).
        /// Contains with OrdinalIgnoreCase ignores case, and for the four-character values from
        /// ExtractVidAndPid it acts as equality.
        /// </summary>
        private static bool IsDali2GatewayDevice(string vid, string pid)
        {
            return vid.Contains("1FC9", StringComparison.OrdinalIgnoreCase) && pid.Contains("0135", StringComparison.OrdinalIgnoreCase) || vid.Contains("15A2", StringComparison.OrdinalIgnoreCase) && pid.Contains("0073", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// This check, the key input check and the NCC bootloader check all test the same 15A2/0073
        /// pair, as does the gateway check. A device in that state passes all four, and callers
        /// decide by the order in which they test.
        /// </summary>
        private static bool IsDinOutputControlDevice(string vid, string pid)
        {
            return vid.Contains("15A2", StringComparison.OrdinalIgnoreCase) && pid.Contains("0073", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Accepts the two eDLT pairs, 166A/0501 and 166A/0504. The second matches the NXP getters
        /// below.
        /// </summary>
        private static bool IsEdltDevice(string vid, string pid)
        {
            return (vid.Contains("166A", StringComparison.OrdinalIgnoreCase) && pid.Contains("0501", StringComparison.OrdinalIgnoreCase)) || (vid.Contains("166A", StringComparison.OrdinalIgnoreCase) && pid.Contains("0504", StringComparison.OrdinalIgnoreCase));
        }
        private static bool IsKeyInputDevice(string vid, string pid)
        {
            return vid.Contains("15A2", StringComparison.OrdinalIgnoreCase) && pid.Contains("0073", StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsNccBootloaderDevice(string vid, string pid)
        {
            return vid.Contains("15A2", StringComparison.OrdinalIgnoreCase) && pid.Contains("0073", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Opens a new DinOutputControlSerialInterface on each call and sends an identify command
        /// on the port. The reply is read as key/value pairs, and the "Built for" value must
        /// contain "Dimmer", ignoring case. A null reply or a missing key gives false.
        /// </summary>
        public bool IsSerialDeviceADigitalDimmer(string serialPortId)
        {
            var firmwareOps = new DinOutputControlSerialInterface();
            var result = firmwareOps.SendIdentifyCommand(serialPortId);
            return result != null && result.ContainsKey("Built for") && result["Built for"].Contains("Dimmer", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Uses the same identify exchange as the dimmer check but looks for "Relay".
        /// FindAttachedSerialDevices calls it only after the dimmer check fails, so such a port is
        /// queried twice.
        /// </summary>
        public bool IsSerialDeviceARelay(string serialPortId)
        {
            var firmwareOps = new DinOutputControlSerialInterface();
            var result = firmwareOps.SendIdentifyCommand(serialPortId);
            return result != null && result.ContainsKey("Built for") && result["Built for"].Contains("Relay", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Chooses the mode from the flags, and bootloader wins when both are set. WMI is consulted
        /// for a serial port only when both flags are false, and that path needs an exact vid/pid
        /// match.
        /// </summary>
        private IUpgradableFirmwareDevice GetDali2GatewayDevice(string deviceid, string vid, string pid, bool bootloader = false, bool flashloader = false)
        {
            this.Log.Debug($"{nameof(bootloader)} = {bootloader}");
            this.Log.Debug($"{nameof(flashloader)} = {flashloader}");
            if (bootloader)
            {
                return new Dali2GatewayFirmwareDeviceViewModel(null, null, null)
                {
                    DeviceInstanceId = deviceid,
                    OperatingMode = FirmwareOperatingMode.BootLoader,
                };
            }

            if (flashloader)
            {
                this.Log.Debug("flashloader = true");
                return new Dali2GatewayFirmwareDeviceViewModel(null, null, null)
                {
                    DeviceInstanceId = deviceid,
                    OperatingMode = FirmwareOperatingMode.FlashLoader,
                };
            }

            // Throws when no serial port reports this vid and pid.
            var gdata = this.GetSerialDeviceInfoFromWMI(vid, pid) ?? throw new Exception("Could not locate C-Bus DALI-2 Gateway device");

            this.Log.Debug(gdata.ToString());
            var opmode = FirmwareOperatingMode.Normal;
            this.Log.Debug($"OperatingMode = {opmode}");
            return new Dali2GatewayFirmwareDeviceViewModel(null, null, null)
            {
                Description = gdata.Description,
                DeviceInstanceId = deviceid,
                OperatingMode = opmode,
                SerialPortId = gdata.SerialPortId,
            };
        }
        /// <summary>
        /// Returns the COM port of the first serial device matching 166A/0306, or an empty string
        /// if none is found. The Line A and Line B variants use the same pair, so all three return
        /// the same port.
        /// </summary>
        public string GetDali2GatewaySerialPortId()
        {
            this.IsSerialDeviceConnected("166A", "0306", out var portid);
            return portid;
        }
        public string GetDali2GatewayLineASerialPortId()
        {
            this.IsSerialDeviceConnected("166A", "0306", out var portid);
            return portid;
        }
        public string GetDali2GatewayLineBSerialPortId()
        {
            this.IsSerialDeviceConnected("166A", "0306", out var portid);
            return portid;
        }

        /// <summary>
        /// Returns an empty string when no DIN output control device (166A/0402) is attached.
        /// </summary>
        public string GetDinOutputControlSerialPortId()
        {
            this.IsSerialDeviceConnected("166A", "0402", out var portid);
            return portid;
        }
        /// <summary>
        /// Throws when WMI lists no serial port with exactly this vid and pid. The view model gets
        /// null dialog and scheduler services, unlike eDLT entries made by a rescan.
        /// </summary>
        private IUpgradableFirmwareDevice GetEdltDevice(string deviceid, string vid, string pid)
        {
            var edlt = this.GetSerialDeviceInfoFromWMI(vid, pid) ?? throw new Exception("Could not locate eDLT device");
            this.Log.Debug(edlt.ToString());
            return new EdltFirmwareDeviceViewModel(dialog: null, scheduler: null)
            {
                DeviceInstanceId = deviceid,
                Description = edlt.Description,
                OperatingMode = FirmwareOperatingMode.Normal,
                SerialPortId = edlt.SerialPortId,
            };
        }

        /// <summary>
        /// 166A/0501 is the eDLT pair and 166A/0504 the NXP variant below. Both getters return an
        /// empty string when the device is absent.
        /// </summary>
        public string GetEdltSerialPortId()
        {
            this.IsSerialDeviceConnected("166A", "0501", out var portid);
            return portid;
        }

        public string GetEdltNxpSerialPortId()
        {
            this.IsSerialDeviceConnected("166A", "0504", out var portid);
            return portid;
        }
        public string GetKeyInputSerialPortId()
        {
            this.IsSerialDeviceConnected("166A", "0502", out var portid);
            return portid;
        }
        /// <summary>
        /// Occupancy sensors use 166A/0503. No scan or AddDevice path here recognises that pair.
        /// </summary>
        public string GetOccupancySensorSerialPortId()
        {
            this.IsSerialDeviceConnected("166A", "0503", out var portid);
            return portid;
        }
        /// <summary>
        /// Runs the Win32_SerialPort query on a new thread after a 500 ms pause, and the caller
        /// blocks on Join. Each call therefore takes at least half a second. Join also makes the
        /// list assigned inside the thread visible here. Unlike IsSerialDeviceConnected, the match
        /// is exact and case-sensitive, and the first match or null is returned.
        /// </summary>
        private UsbDeviceInfo GetSerialDeviceInfoFromWMI(string vid, string pid)
        {
            this.Log.Debug("vid = " + vid);
            this.Log.Debug("pid = " + pid);
            var devicelist = new List<UsbDeviceInfo>();
            var thread = new Thread(() =>
            {
                Thread.Sleep(500);
                const string query = "SELECT * FROM Win32_SerialPort";
                using var searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
                devicelist = searcher.Get().Cast<ManagementObject>().Select(port => new UsbDeviceInfo((string)port["Caption"], (string)port["PNPDeviceID"], (string)port["DeviceID"])).ToList();
            });
            thread.Start();
            thread.Join();
            return devicelist.FirstOrDefault(x => x.Vid == vid && x.Pid == pid);
        }
        /// <summary>
        /// 1FC9/0135 is the gateway bootloader pair. This looks for a USB PnP entity, not a serial
        /// port.
        /// </summary>
        public bool IsDali2GatewayBootLoaderDeviceConnected()
        {
            return IsHIDDeviceConnected("1FC9", "0135");
        }
        public bool IsDali2GatewayFlashLoaderDeviceConnected()
        {
            // Queries the same 15A2/0073 pair as IsNccBootloaderDeviceConnected, so both methods
            // give the same answer.
            return IsHIDDeviceConnected("15A2", "0073");
        }
        /// <summary>
        /// The Line A, Line B and plain gateway checks all test 166A/0306, so their results always
        /// agree.
        /// </summary>
        public bool IsDali2GatewayLineASerialDeviceConnected()
        {
            return this.IsSerialDeviceConnected("166A", "0306", out var _);
        }
        public bool IsDali2GatewayLineBSerialDeviceConnected()
        {
            return this.IsSerialDeviceConnected("166A", "0306", out var _);
        }
        public bool IsDali2GatewaySerialDeviceConnected()
        {
            return this.IsSerialDeviceConnected("166A", "0306", out var _);
        }
        public bool IsDinOutputControlDeviceConnected()
        {
            return this.IsSerialDeviceConnected("166A", "0402", out var _);
        }
        public bool IsEdltDeviceConnnected()
        {
            return this.IsSerialDeviceConnected("166A", "0501", out var _);
        }
        public bool IsEdltNxpDeviceConnected()
        {
            return this.IsSerialDeviceConnected("166A", "0504", out var _);
        }
        /// <summary>
        /// Builds a WQL query with % wildcards. Any PnP entity whose description starts with USB
        /// and whose DeviceID contains both strings anywhere counts. For example, vid "15A2" and
        /// pid "0073" match "USB\VID_15A2&amp;PID_0073\...". Only presence is checked.
        /// </summary>
        private static bool IsHIDDeviceConnected(string vid, string pid)
        {
            var query = $"SELECT * FROM Win32_PnPEntity WHERE Description LIKE 'USB%' AND DeviceID LIKE '%{vid}%' AND DeviceID LIKE'%{pid}%'";
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            var results = searcher.Get().Cast<ManagementObject>().ToList();
            return results.Any();
        }
        public bool IsKeyInputSerialDeviceConnected()
        {
            return this.IsSerialDeviceConnected("166A", "0502", out var _);
        }
        public bool IsNccBootloaderDeviceConnected()
        {
            return IsHIDDeviceConnected("15A2", "0073");
        }
        /// <summary>
        /// serialportid is set to empty first, so every false result leaves it empty. Matching is
        /// by substring and ignores case, so "166a" finds a port whose Vid is "166A". When several
        /// devices share a pair, the first in WMI order wins.
        /// </summary>
        private bool IsSerialDeviceConnected(string vid, string pid, out string serialportid)
        {
            serialportid = string.Empty;
            var list = GetRawSerialDeviceList();
            if (list == null)
            {
                return false;
            }
            var device = list.FirstOrDefault(x => x.Vid.Contains(vid, StringComparison.OrdinalIgnoreCase) && x.Pid.Contains(pid, StringComparison.OrdinalIgnoreCase));
            if (device == null)
            {
                this.Log.Debug("Could not find serial device with VID " + vid + " and PID " + pid);
                return false;
            }
            this.Log.Debug($"Found serial device with VID {vid} and PID {pid} on {device.SerialPortId}");
            serialportid = device.SerialPortId;
            return true;
        }
        /// <summary>
        /// Clears the cache before rescanning, so entries for unplugged devices vanish. Subscribers
        /// see the clear and each batch of adds as separate changes. Serial results go in first,
        /// then HID results, so an HID entry with the same id would replace a serial one. If a scan
        /// throws, the cache stays cleared or half filled.
        /// </summary>
        public void RefreshAttachedDevices()
        {
            this.Log.Info("Refreshing list of attached devices...");
            this.devices.Clear();
            var foundDevices = this.FindAttachedSerialDevices();
            if (foundDevices != null)
            {
                this.devices.AddOrUpdate(foundDevices);
            }
            foundDevices = this.FindAttachedHidDevices();
            if (foundDevices != null)
            {
                this.devices.AddOrUpdate(foundDevices);
            }
            this.Log.Info("Refresh completed");
        }
        /// <summary>
        /// Finds the entry by a linear search over Items. An unknown id is logged and ignored
        /// rather than thrown.
        /// </summary>
        public void RemoveDevice(string deviceid)
        {
            this.Log.Debug("deviceid = " + deviceid);
            var device = this.devices.Items.FirstOrDefault(x => x.DeviceInstanceId == deviceid);
            if (device == null)
            {
                this.Log.Warn("No device with ID " + deviceid + " was found in the attached devices list");
                return;
            }
            this.devices.Remove(device);
            this.Log.Info("Removed device with ID " + deviceid + " from the attached devices list");
        }
        /// <summary>
        /// Upgrades run one after another, each awaited before the next starts. selected is a
        /// deferred query, so Count() and the loop each evaluate it. An exception from one upgrade
        /// ends the loop and skips the remaining devices.
        /// </summary>
        public async Task UpgradeSelectedDevicesAsync()
        {
            this.Log.Info("Upgrading firmware for selected devices...");
            var selected = this.Devices.Items.Where(x => x.IsSelected);
            this.Log.Info($"{selected.Count()} devices selected for upgrade");
            foreach (var device in selected)
            {
                this.Log.Info("Upgrading " + device.Title);
                await device.UpgradeDeviceAsync();
                this.Log.Info("Upgrade for " + device.Title + " finished");
            }
            this.Log.Info("Firmware upgrade completed");
        }
        #endregion
    }
}
