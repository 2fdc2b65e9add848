/*
 * Provides the shared view-model state and helpers for a device whose firmware can be upgraded
 * over a serial port. Subclasses supply the device identity, package selection, identification
 * reading and the upgrade itself. Bindable properties raise change notifications for the UI, while
 * Title, Pid, Vid and ProductImage are computed by overridable methods on each read.
 * AttachedDeviceMatchesExpected queries the device through the subclass's serial interface, keeps
 * the reply in deviceidentification and lets the subclass judge it. Helpers turn the firmware data
 * file and the package files into lowercase key/value dictionaries that CompareChecksumData can
 * check against each other, and RunProcess and WaitFor support running external tools and pausing
 * between steps.
 */
using ReactiveUI;

using IxneNor.CBus.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseUpgradableFirmwareDeviceViewModel : BaseViewModel, IUpgradableFirmwareDevice
    {
        /// <summary>
        /// Holds the last identification reply from the device. It is null until
        /// AttachedDeviceMatchesExpected runs, and null again if the device gives no reply.
        /// </summary>
        protected IDictionary<string, string> deviceidentification;

        private string serialportid = string.Empty;
        private string currentfirmwareversion = string.Empty;
        private string currentnccversion = string.Empty;
        private string description = string.Empty;
        private string deviceinstanceid = string.Empty;
        private string firmwarepackage = string.Empty;
        private bool forceupgrade = false;
        /// <summary>
        /// This caption is replaced in the constructor with the localized generic caption.
        /// </summary>
        private string forceupgradetext = "Force Upgrade:";
        private bool isexecuting = false;
        private bool isforceupgradeoptionsupported = false;
        private bool isselected = false;
        private FirmwareOperatingMode operatingmode = FirmwareOperatingMode.Normal;
        private int progress = 0;
        private int progressmaximum = 0;
        private int progressminimum = 0;
        private string progresstext = string.Empty;
        private FirmwareUpgradeResult result = null;
        /// <summary>
        /// Created on first use by WaitFor and reset after each wait, so every wait measures from
        /// zero.
        /// </summary>
        private System.Diagnostics.Stopwatch watch;

        public BaseUpgradableFirmwareDeviceViewModel()
        {
            Log.Trace("Entered constructor");

            this.ForceUpgradeText = Language.Firmware.Caption_ForceOption_Generic;

            // The select command is enabled only while nothing is executing, and changes to
            // IsExecuting re-evaluate it.
            IObservable<bool> canselectfirmwarepackage = this.WhenAnyValue(x => x.IsExecuting).Select(executing => !executing);
            SelectFirmwarePackage = ReactiveUI.ReactiveCommand.CreateFromTask(ExecuteSelectFirmwarePackageAsync, canselectfirmwarepackage);

            Log.Trace("Exited constructor");
        }

        #region Properties
        public string CurrentFirmwareVersion
        {
            get => this.currentfirmwareversion;
            set => this.RaiseAndSetIfChanged(ref this.currentfirmwareversion, value);
        }

        public string CurrentNccVersion
        {
            get => this.currentnccversion;
            set => this.RaiseAndSetIfChanged(ref this.currentnccversion, value);
        }

        public string Description
        {
            get => this.description;
            set => this.RaiseAndSetIfChanged(ref this.description, value);
        }

        public IDictionary<string, string> DeviceIdentification
        {
            get => this.deviceidentification;
        }

        public string DeviceInstanceId
        {
            get => this.deviceinstanceid;
            set => this.RaiseAndSetIfChanged(ref this.deviceinstanceid, value);
        }

        public string FirmwarePackage
        {
            get => this.firmwarepackage;
            set => this.RaiseAndSetIfChanged(ref this.firmwarepackage, value);
        }

        public bool ForceUpgrade
        {
            get => this.forceupgrade;
            set => this.RaiseAndSetIfChanged(ref this.forceupgrade, value);
        }

        public string ForceUpgradeText
        {
            get => this.forceupgradetext;
            set => this.RaiseAndSetIfChanged(ref this.forceupgradetext, value);
        }

        public bool IsExecuting
        {
            get => this.isexecuting;
            set => this.RaiseAndSetIfChanged(ref this.isexecuting, value);
        }

        public bool IsForceUpgradeOptionSupported
        {
            get => this.isforceupgradeoptionsupported;
            set => this.RaiseAndSetIfChanged(ref this.isforceupgradeoptionsupported, value);
        }

        public bool IsSelected
        {
            get => this.isselected;
            set => this.RaiseAndSetIfChanged(ref this.isselected, value);
        }

        public FirmwareOperatingMode OperatingMode
        {
            get => this.operatingmode;
            set
            {
                this.RaiseAndSetIfChanged(ref this.operatingmode, value);
                // Title is computed rather than stored, so a change here must raise its
                // notification by hand or bound titles would keep the old text.
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Computed from the subclass on every read; Pid, Vid and ProductImage raise no change
        /// notification.
        /// </summary>
        public string Pid
        {
            get => GetPid();
        }

        public string ProductImage
        {
            get => GetProductImage();
        }

        public int Progress
        {
            get => this.progress;
            set => this.RaiseAndSetIfChanged(ref this.progress, value);
        }

        public int ProgressMaximum
        {
            get => this.progressmaximum;
            set => this.RaiseAndSetIfChanged(ref this.progressmaximum, value);
        }

        public int ProgressMinimum
        {
            get => this.progressminimum;
            set => this.RaiseAndSetIfChanged(ref this.progressminimum, value);
        }

        public string ProgressText
        {
            get => this.progresstext;
            set => this.RaiseAndSetIfChanged(ref this.progresstext, value);
        }

        /// <summary>
        /// The base GetSerialInterface returns null, so a subclass that talks to a device must
        /// override it.
        /// </summary>
        public IFirmwareSerialInterface SerialInterface
        {
            get => GetSerialInterface();
        }

        public string SerialPortId
        {
            get => this.serialportid;
            set
            {
                this.RaiseAndSetIfChanged(ref this.serialportid, value);
                // The default Title text includes the serial port id, so Title is re-raised
                // whenever the port changes.
                this.RaisePropertyChanged(nameof(this.Title));
            }
        }

        public string Title
        {
            get => GetDeviceTitle();
        }

        public FirmwareUpgradeResult Result
        {
            get => this.result;
            set => this.RaiseAndSetIfChanged(ref this.result, value);
        }

        public string Vid
        {
            get => GetVid();
        }
        #endregion Properties

        public bool AttachedDeviceMatchesExpected()
        {
            try
            {
                Log.Info($"Querying device for identification");
                // With the base GetSerialInterface this call dereferences null; the exception is
                // caught below and the method returns false.
                this.deviceidentification = SerialInterface.SendIdentifyCommand(SerialPortId);
                if (this.deviceidentification == null)
                {
                    Log.Error("Device either failed to respond to the identification request or returned no results");
                    return false;
                }

                Log.Info("Comparing device identification with expected");
                // The subclass decides what counts as a match. The reply stays in
                // deviceidentification and is exposed through DeviceIdentification either way.
                bool matches = ConfirmIdentificationDataForDevice(this.deviceidentification);
                Log.Info($"Attached device matches = {matches}");

                return matches;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing serial interface or a port error, is logged and
                // reported as a mismatch rather than thrown.
                Log.Error(e, "An exception occurred when confirming the attached device");
                return false;
            }
        }

        protected abstract bool ConfirmIdentificationDataForDevice(IDictionary<string, string> actual);

        /// <summary>
        /// Checks that every key in actual exists in expected with a value that is equal ignoring
        /// case. Keys found only in expected are not checked, and an empty actual returns true.
        /// Example: with expected {a:1F, b:2}, an actual of {a:1f} gives true, while {c:0} gives
        /// false because c is missing.
        /// </summary>
        protected bool CompareChecksumData(IDictionary<string, string> expected, IDictionary<string, string> actual)
        {
            if (expected == null)
            {
                Log.Debug("Parameter expected was null");
                return false;
            }

            if (actual == null)
            {
                Log.Debug("Parameter actual was null");
                return false;
            }

            // Ordering by key only fixes which mismatch is hit first; the result does not depend
            // on it.
            foreach (KeyValuePair<string, string> kvp in actual.OrderBy(kvp => kvp.Key))
            {
                string expectedvalue;
                bool valuefound = expected.TryGetValue(kvp.Key, out expectedvalue);
                if (!valuefound)
                {
                    return false;
                }

                bool valuesmatch = kvp.Value.Equals(expectedvalue, StringComparison.OrdinalIgnoreCase);
                if (!valuesmatch)
                {
                    return false;
                }
            }

            return true;
        }

        protected virtual string GetDeviceTitle()
        {
            // The localized format string receives SerialPortId as its single argument.
            return string.Format(Language.Firmware.Caption_ConnectedDevice_Unknown, SerialPortId);
        }

        protected abstract string GetPid();

        protected abstract string GetProductImage();

        protected virtual IFirmwareSerialInterface GetSerialInterface()
        {
            return null;
        }

        protected abstract string GetVid();

        /// <summary>
        /// Reads firmware.dat from the firmware directory, where each line is key|value, and keeps
        /// lines whose key starts with prefix, or every line when prefix is blank. Keys and values
        /// are lowercased, so the line "Hub/App.bin|AB12" with prefix "hub" yields {"hub/app.bin":
        /// "ab12"}. Returns null if the file is missing or on any exception.
        /// </summary>
        protected IDictionary<string, string> ReadFirmwareDataFile(string prefix)
        {
            try
            {
                string datapath = Path.Combine(Core.CommonData.FirmwareDirectory, "firmware.dat");
                if (!File.Exists(datapath))
                {
                    Log.Error($"Data file \"{datapath}\" does not exist");
                    return null;
                }

                Dictionary<string, string> data = new Dictionary<string, string>();
                foreach (string line in File.ReadLines(datapath))
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    // Splits at the first bar only, so later bars stay in the value. A non-blank
                    // line with no bar makes IndexOf return -1, the range throws, and the whole
                    // read returns null.
                    int keyindex = line.IndexOf('|');
                    string key = line[0..keyindex];
                    string value = line[(keyindex + 1)..(line.Length)];

                    bool isprefixrequired = !string.IsNullOrWhiteSpace(prefix);
                    bool matchesprefix = (!isprefixrequired || key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

                    if (matchesprefix)
                    {
                        // Add throws on a key that repeats after lowercasing, which also makes the
                        // method return null.
                        data.Add(key.ToLowerInvariant(), value.ToLowerInvariant());
                    }
                }

                return data;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Hashes each file directly in firmwarepath, without subfolders, using SHA-512. Each entry
        /// is keyed by the file's lowercase path relative to the firmware directory and holds
        /// lowercase hex, the same shape ReadFirmwareDataFile returns, so CompareChecksumData can
        /// compare the two. Returns null on any error.
        /// </summary>
        protected IDictionary<string, string> ReadFirmwareFiles(string firmwarepath, params string[] extensionfilter)
        {
            try
            {
                EnumerationOptions enumerationoptions = new EnumerationOptions
                {
                    IgnoreInaccessible = false,
                    MatchCasing = MatchCasing.CaseInsensitive,
                    MatchType = MatchType.Win32,
                    RecurseSubdirectories = false,
                    ReturnSpecialDirectories = false,
                };

                string[] files = Directory.GetFiles(firmwarepath, "*.*", enumerationoptions);

                Dictionary<string, string> filedictionary = new Dictionary<string, string>();
                foreach (string file in files)
                {
                    // NOTE: Directory.GetFiles() automatically derives and applies a pattern to the second parameter to perform
                    //       the filtering, however it does not accept multiple extensions, so we manually filter using LINQ.

                    string extension = Path.GetExtension(file);
                    // Drops the leading dot so the extension compares with filter entries such as
                    // "bin"; a file without an extension yields an empty string.
                    string withoutdot = extension.Length > 0 ? extension[1..extension.Length] : extension;

                    // An empty filter accepts every file. Otherwise matching ignores case, so
                    // "BIN" matches a.bin.
                    bool isfilterrequired = extensionfilter.Any();
                    bool extensionmatchesfilter = (isfilterrequired == false || extensionfilter.Contains(withoutdot, StringComparer.OrdinalIgnoreCase));

                    if (extensionmatchesfilter)
                    {
                        extension = file;

                        // firmwarepath must lie under the firmware directory. With root C:\fw and
                        // file C:\fw\pkg\a.bin, the slice gives \pkg\a.bin and trimming the
                        // separator gives pkg\a.bin.
                        int rootlength = Core.CommonData.FirmwareDirectory.Length;
                        string relativefilename = extension[rootlength..extension.Length].TrimStart(Path.DirectorySeparatorChar).ToLowerInvariant();

                        byte[] filehash = Classes.HashUtilities.GetSha512HashCodeForFile(file);
                        string filehashasstring = Classes.HashUtilities.ByteArrayToHexString(filehash).ToLowerInvariant();

                        filedictionary.Add(relativefilename, filehashasstring);
                    }
                }

                return filedictionary;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Runs a configured process with the given arguments and logs its standard output. It
        /// returns true only if the exit code is 0 and, when successtext is not blank, some output
        /// line contains successtext ignoring case. StartInfo must redirect standard output,
        /// because it is read here.
        /// </summary>
        protected bool RunProcess(System.Diagnostics.Process process, string arguments, string successtext)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            Log.Info("Executing " + Path.GetFileName(process.StartInfo.FileName));
            
            process.StartInfo.Arguments = arguments;
            Log.Debug("Command line = " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);
            
            // found is true while the success text is still awaited. It starts false when no
            // success text is required, which leaves only the exit code to decide.
            bool found = !string.IsNullOrWhiteSpace(successtext);
            string lastline = string.Empty;
            
            process.Start();
            while (!process.StandardOutput.EndOfStream)
            {
                string line = process.StandardOutput.ReadLine();
                
                // Consecutive lines that are identical ignoring case are logged only once.
                if (line.Equals(lastline, StringComparison.OrdinalIgnoreCase) == false)
                {
                    Log.Info(line);
                    lastline = line;
                }
                
                if (!string.IsNullOrWhiteSpace(successtext))
                {
                    if (line.Contains(successtext, StringComparison.OrdinalIgnoreCase))
                    {
                        found = false;
                    }
                }
            }

            // Output is drained first, and waiting here makes sure the process has ended before
            // ExitCode is read.
            process.WaitForExit();
            
            return (process.ExitCode == 0) && (found == false);
        }

        protected abstract Task ExecuteSelectFirmwarePackageAsync();

        /// <summary>
        /// Both base checks return true; subclasses override them to check their tools and image
        /// signatures.
        /// </summary>
        protected virtual bool VerifyUpgradeUtilities()
        {
            return true;
        }

        protected virtual bool VerifyFirmwareSignature(FirmwareImage firmware)
        {
            return true;
        }

        /// <summary>
        /// Blocks the calling thread by spinning on a stopwatch until the given number of
        /// milliseconds has passed. Zero or negative values return at once.
        /// </summary>
        protected void WaitFor(int milliseconds)
        {
            if (this.watch == null) this.watch = new System.Diagnostics.Stopwatch();
            Log.Debug($"Waiting for {milliseconds} milliseconds");
            Log.Debug($"Milliseconds before wait = {this.watch.ElapsedMilliseconds}");
            this.watch.Start();
            while (this.watch.ElapsedMilliseconds < milliseconds)
            {
            }
            Log.Debug($"Milliseconds after wait = {this.watch.ElapsedMilliseconds}");
            // Reset stops and zeroes the stopwatch so the next wait starts from zero.
            this.watch.Reset();
        }

        public abstract void ReadIdentificationFromDevice();

        /// <summary>
        /// Built in the constructor with the IsExecuting guard; assigning a new command replaces
        /// that guard.
        /// </summary>
        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SelectFirmwarePackage { get; set; }

        public abstract Task UpgradeDeviceAsync();
    }
}
