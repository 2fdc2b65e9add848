/*
 * Drives a firmware upgrade for a key input device that appears either as a serial device in
 * normal mode or as a bootloader device. UpgradeDeviceAsync runs DoFirmwareUpgrade on the thread
 * pool. DoFirmwareUpgrade finds the device and its mode, builds KeyInputUpgradeArgs, checks the
 * local utilities and unpacks the selected password-protected zip into the temp folder. It then
 * verifies the image signature, flashes it through an external blhost process and polls for the
 * device to come back in normal mode. OperatingMode is shared state, rewritten at each mode
 * change, and GetVid, GetPid and GetDeviceTitle all read it. Failures surface as
 * FirmwareUpgradeResult values, with FirmwareUpgradeException used internally to carry a result
 * code and exit code.
 */
using static Splat.DependencyResolverMixins;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Ionic.Zip;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using NLog;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// View model for a single key input device in the firmware upgrade screen; it fills the
    /// abstract hooks of BaseUpgradableFirmwareDeviceViewModel with key-input-specific identifiers,
    /// package handling and the blhost flashing sequence.
    /// </summary>
    public class KeyInputFirmwareDeviceViewModel : BaseUpgradableFirmwareDeviceViewModel
    {
        private readonly IDialogService dialogservice;
        private readonly IFirmwareService firmwareservice;
        /// <summary>
        /// Created per instance and never replaced; DoFirmwareUpgrade sends its identify and status
        /// commands through it, and GetSerialInterface hands the same object to the base class.
        /// </summary>
        private readonly IFirmwareSerialInterface serialinterface = new KeyInputFirmwareSerialInterface();
        private readonly ISchedulerService schedulerservice;

        /// <summary>
        /// Each service parameter is optional and falls back to the Splat locator, so tests can
        /// inject fakes while normal construction resolves the registered services. FirmwarePackage
        /// is preset to the newest package on disk, or to an empty string when none is found.
        /// </summary>
        public KeyInputFirmwareDeviceViewModel(IDialogService dialog = null, IFirmwareService firmware = null,
            ISchedulerService scheduler = null)
        {
            dialogservice = dialog ?? Splat.Locator.Current.GetService<IDialogService>();
            firmwareservice = firmware ?? Splat.Locator.Current.GetService<IFirmwareService>();
            schedulerservice = scheduler ?? Splat.Locator.Current.GetService<ISchedulerService>();
            IsForceUpgradeOptionSupported = false;
            FirmwarePackage = GetMostRecentFirmwarePackage();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so services and the default
        /// FirmwarePackage are set before the port and description are stored.
        /// </summary>
        public KeyInputFirmwareDeviceViewModel(string serialportid, string description) : this()
        {
            SerialPortId = serialportid;
            Description = description;
        }

        /// <summary>
        /// Returns false only for a null dictionary; any non-null identification result is
        /// accepted, so device matching for this type relies on the other checks in
        /// DoFirmwareUpgrade.
        /// </summary>
        protected override bool ConfirmIdentificationDataForDevice(IDictionary<string, string> actual)
        {
            if (actual == null)
            {
                Log.Error("Parameter actual is null");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the five files that UnzipPackage extracted to the temp folder. A null path gives
        /// false from File.Exists, so it is skipped. All deletes share one try block, so an
        /// exception on one file leaves the later files in place and is only logged.
        /// </summary>
        private void DeleteTemporaryFiles(KeyInputUpgradeArgs args)
        {
            if (args == null)
            {
                Log.Debug("args is null, exiting");
                return;
            }

            if (args.Firmware == null)
            {
                Log.Debug("Firmware is null, exiting");
                return;
            }

            try
            {
                if (File.Exists(args.Firmware.Firmware))
                {
                    Log.Debug("Deleting temporary file " + args.Firmware.Firmware);
                    File.Delete(args.Firmware.Firmware);
                }

                if (File.Exists(args.Firmware.FirmwareSignature))
                {
                    Log.Debug("Deleting temporary file " + args.Firmware.FirmwareSignature);
                    File.Delete(args.Firmware.FirmwareSignature);
                }

                if (File.Exists(args.Firmware.Certificate))
                {
                    Log.Debug("Deleting temporary file " + args.Firmware.Certificate);
                    File.Delete(args.Firmware.Certificate);
                }

                if (File.Exists(args.Firmware.Updater))
                {
                    Log.Debug("Deleting temporary file " + args.Firmware.Updater);
                    File.Delete(args.Firmware.Updater);
                }

                if (File.Exists(args.Firmware.UpdaterSignature))
                {
                    Log.Debug("Deleting temporary file " + args.Firmware.UpdaterSignature);
                    File.Delete(args.Firmware.UpdaterSignature);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs the whole upgrade as a sequence of gates, each returning a FirmwareUpgradeResult on
        /// failure. The steps are mode detection, device match, utility check, unpack, blhost
        /// setup, signature check, flashing and re-identification. Only FirmwareUpgradeException
        /// from the write step is caught here. Exceptions from GetUpgradeParameters or UnzipPackage
        /// propagate to UpgradeDeviceAsync, which turns them into a DeviceConnection result with
        /// the exception message.
        /// </summary>
        private async Task<FirmwareUpgradeResult> DoFirmwareUpgrade(IProgress<string> progress)
        {
            progress.Report(Language.Firmware.Progress_Common_CheckingDevice);
            Log.Info(Language.Firmware.Progress_Common_CheckingDevice);

            // Normal mode is tested before bootloader mode, so a device visible in both ways is
            // treated as Normal. It only counts as Normal if it answers the identify command.
            if (firmwareservice.IsKeyInputSerialDeviceConnected())
            {
                // The port is looked up once and stored in SerialPortId; later steps, including
                // args.SerialPortId, reuse this value.
                if (string.IsNullOrWhiteSpace(SerialPortId))
                {
                    Log.Info("Determining serial port number for device");
                    SerialPortId = firmwareservice.GetKeyInputSerialPortId();
                    Log.Info("The serial port number is " + SerialPortId);
                }

                Log.Info("Determining current device mode...");
                var identifyresults = serialinterface.SendIdentifyCommand(SerialPortId);
                if (identifyresults == null)
                {
                    Log.Error("The device did not respond to the identify command");
                    return new FirmwareUpgradeResult(UpgradeResult.DeviceConnection,
                        Language.Firmware.Error_Common_DeviceConnection);
                }

                OperatingMode = FirmwareOperatingMode.Normal;
            }
            else if (firmwareservice.IsNccBootloaderDeviceConnected())
            {
                OperatingMode = FirmwareOperatingMode.BootLoader;
            }
            else
            {
                return new FirmwareUpgradeResult(UpgradeResult.DeviceConnection,
                    Language.Firmware.Error_Common_DeviceConnection);
            }

            Log.Info("Found a key input device attached in " + OperatingMode.ToString().ToUpper() + " mode");
            if (!AttachedDeviceMatchesExpected())
            {
                return new FirmwareUpgradeResult(UpgradeResult.IncompatibleDevice,
                    Language.Firmware.Error_Common_IncompatibleDevice);
            }

            progress.Report(Language.Firmware.Progress_Common_GatheringInfo);
            Log.Info(Language.Firmware.Progress_Common_GatheringInfo);
            Log.Info("Getting parameters for update");
            // Throws FirmwareUpgradeException when FirmwarePackage has no three-part
            // dash-separated name, for example when no package was found at construction.
            var args = GetUpgradeParameters();
            Log.Debug("Upgrade Parameters:");
            Log.Debug("BlHostApplication = " + args.BlHostApplication);
            Log.Debug("FirmwarePackage = " + args.FirmwarePackage);
            Log.Debug("FirmwarePackageVersion = " + args.FirmwarePackageVersion);
            Log.Debug("FirmwareVersion = " + args.FirmwareVersion);
            Log.Debug("SerialPortId = " + args.SerialPortId);
            Log.Debug("UpgradeVersion = " + args.UpgradeVersion);

            progress.Report(Language.Firmware.Progress_Common_VerifyingUpdate);
            Log.Info(Language.Firmware.Progress_Common_VerifyingUpdate);

            Log.Info("Verifying firmware utility integrity...");
            if (!VerifyUpgradeUtilities())
            {
                return new FirmwareUpgradeResult(UpgradeResult.SignatureVerificationFailed,
                    Language.Firmware.Error_Common_SecurityVerificationFailure);
            }

            Log.Info("Firmware utilities successfully verified");

            progress.Report(Language.Firmware.Progress_Common_PreparingUpdate);
            Log.Info(Language.Firmware.Progress_Common_PreparingUpdate);

            Log.Info("Unpacking firmware package...");
            UnzipPackage(args);
            // UnzipPackage leaves a field empty when the zip has no entry of that kind, so an
            // empty firmware, updater or signature path means the package is incomplete.
            // Certificate is not checked here; VerifyFirmwareSignature fails later if it is
            // missing.
            var packageok = args.Firmware != null &&
                            !string.IsNullOrWhiteSpace(args.Firmware.Firmware) &&
                            !string.IsNullOrWhiteSpace(args.Firmware.FirmwareSignature) &&
                            !string.IsNullOrWhiteSpace(args.Firmware.Updater) &&
                            !string.IsNullOrWhiteSpace(args.Firmware.UpdaterSignature);

            if (!packageok)
            {
                return new FirmwareUpgradeResult(UpgradeResult.CorruptFirmwarePackage,
                    Language.Firmware.Error_Common_CorruptPackage);
            }

            Log.Info("Firmware package successfully unpacked");

            Log.Debug("Firmware image details:");
            Log.Debug("Filename = " + args.Firmware.Firmware);
            Log.Debug($"Version = {args.Firmware.FirmwareVersion}");
            Log.Debug("Signature = " + args.Firmware.FirmwareSignature);
            Log.Debug("Updater = " + args.Firmware.Updater);
            Log.Debug($"UpdaterNccVersion = {args.Firmware.UpdaterNccVersion}");
            Log.Debug("UpdaterSignature = " + args.Firmware.UpdaterSignature);

            Log.Info("Preparing blhost process for communication with device...");
            // The process is only configured here, not started; a null return means blhost.exe is
            // missing from the key input firmware directory.
            var blhost = GetBlProcess(args);
            if (blhost == null)
            {
                return new FirmwareUpgradeResult(UpgradeResult.ExternalProcessFailed,
                    Language.Firmware.Error_Common_ExternalProcess);
            }

            Log.Info("blhost process ready to communicate with device");

            progress.Report(Language.Firmware.Progress_Common_VerifyingUpdate);
            Log.Info(Language.Firmware.Progress_Common_VerifyingUpdate);
            Log.Info("Verifying firmware signature...");
            if (!VerifyFirmwareSignature(args.Firmware))
            {
                return new FirmwareUpgradeResult(UpgradeResult.IncompatibleFirmwarePackage,
                    Language.Firmware.Error_Common_SignatureVerificationFailure);
            }

            Log.Info("Firmware signature successfully verified");

            progress.Report(Language.Firmware.Progress_NCC_Check);
            Log.Info("NCC version reported by device = " + CurrentNccVersion);
            Log.Info($"NCC version reported by updater = {args.Firmware.UpdaterNccVersion}");
            // A device NCC string that does not parse, such as the "N/A" placeholder, counts as
            // older. Version compares unset components as -1, so a device reporting "1.2" is below
            // an updater version of 1.2.0 and still takes the first branch. The outcome only
            // selects which progress message is reported.
            if (!Version.TryParse(CurrentNccVersion, out var currentnccversion) ||
                currentnccversion.CompareTo(args.Firmware.UpdaterNccVersion) < 0)
            {
                progress.Report(Language.Firmware.Progress_Common_WritingUpdater);
                Log.Info(Language.Firmware.Progress_Common_WritingUpdater);
            }
            else
            {
                Log.Info("NCC update is NOT required as the version on the device is the same or newer");
            }

            progress.Report(Language.Firmware.Progress_Common_WritingFirmware);
            Log.Info(Language.Firmware.Progress_Common_WritingFirmware);

            try
            {
                // This call switches the device to bootloader, erases, writes, restarts it and
                // waits for normal mode. Its FirmwareUpgradeException carries the UpgradeResult as
                // an int plus the blhost exit code, and both are copied into the returned result.
                WriteFirmwareImageToDevice(blhost, args.Firmware.Firmware);
            }
            catch (FirmwareUpgradeException ex)
            {
                return new FirmwareUpgradeResult((UpgradeResult)ex.Result, ex.Message, ex.ExitCode);
            }

            Log.Info("New firmware successfully written to device");
            Log.Info("Checking for re-connected serial device");
            if (!firmwareservice.IsKeyInputSerialDeviceConnected())
            {
                return new FirmwareUpgradeResult(UpgradeResult.SwitchModeFailed,
                    Language.Firmware.Error_Common_EnterNormalMode);
            }

            Log.Info("Found serial device connected to the system");
            Log.Info("Querying device to confirm firmware version...");
            OperatingMode = FirmwareOperatingMode.Normal;
            // Uses the port captured in args before flashing. A missing reply is logged but does
            // not fail the upgrade, and the version properties keep their earlier values.
            var identifyresults2 = serialinterface.SendIdentifyCommand(args.SerialPortId);
            if (identifyresults2 != null)
            {
                CurrentFirmwareVersion =
                    identifyresults2.ContainsKey("Firmware") ? identifyresults2["Firmware"] : "N/A";
                CurrentNccVersion = identifyresults2.ContainsKey("NCC") ? identifyresults2["NCC"] : "N/A";
                Log.Info("Firmware version reported by device = " + CurrentFirmwareVersion);
                Log.Info("NCC version reported by device = " + CurrentNccVersion);
                Log.Info("Device successfully queried");
            }
            else
            {
                Log.Error("Device failed to respond to identify query");
            }

            Log.Info("Querying device to check for configuration mismatch...");
            var configmismatch = false;
            var status = serialinterface.SendDeviceStatusCommand(args.SerialPortId);
            if (status != null)
            {
                // A mismatch is only reported when the status has this key with the value "Y" in
                // any case. A missing key, a missing reply or any other value counts as no
                // mismatch.
                configmismatch =
                    status.ContainsKey("EEPROM Version Mismatch") &&
                    status["EEPROM Version Mismatch"].Equals("Y", StringComparison.OrdinalIgnoreCase);
                Log.Info($"Configuration mismatch reported by device = {configmismatch}");
                Log.Info("Device successfully queried");
            }
            else
            {
                Log.Error("Device failed to respond to status query");
            }

            progress.Report(Language.Firmware.Progress_Common_TidyingUp);
            Log.Info(Language.Firmware.Progress_Common_TidyingUp);
            Log.Info("Disposing of blhost process");
            blhost?.Dispose();
            Log.Info("blhost process disposed");

            Log.Info("Deleting temporary files...");
            DeleteTemporaryFiles(args);
            Log.Info("Temporary files deleted");

            // Both outcomes are Successful; the mismatch case only swaps the message so the user
            // is told a configuration update is needed.
            if (configmismatch)
            {
                return new FirmwareUpgradeResult(UpgradeResult.Successful,
                    Language.Firmware.Progress_Common_ConfigUpdate);
            }

            return new FirmwareUpgradeResult(UpgradeResult.Successful,
                Language.Firmware.Progress_Common_SuccessfullyCompleted);
        }

        /// <summary>
        /// Opens a file dialog to choose a zip package and stores the choice in FirmwarePackage
        /// only when the dialog returns true, so cancelling keeps the previous path. A null dialog
        /// service throws before the try block and is not turned into an error dialog.
        /// </summary>
        protected override async Task ExecuteSelectFirmwarePackageAsync()
        {
            if (dialogservice == null)
            {
                Log.Debug("dialogservice is null");
                throw new ArgumentException("Dialog service reference is null");
            }

            try
            {
                IsSelected = true;
                // Starts in the folder of the current package when one is set, otherwise in the
                // key input firmware folder. If that folder does not exist, including a null
                // directory name, it falls back to the root of C.
                var initialdir = string.IsNullOrWhiteSpace(FirmwarePackage)
                    ? CommonData.KeyInputFirmwareDirectory
                    : Path.GetDirectoryName(FirmwarePackage);
                if (!Directory.Exists(initialdir))
                {
                    initialdir = "C:\\";
                }

                var options = new FileDialogOptions
                {
                    FileName = FirmwarePackage,
                    Filter = "Firmware packages (*.zip)|*.zip|All files (*.*)|*.*",
                    FilterIndex = 1,
                    InitialDirectory = initialdir,
                    Multiselect = false,
                    Title = string.IsNullOrWhiteSpace(Title)
                        ? Language.Firmware.Caption_FirmwarePackage_Select
                        : string.Format(Language.Firmware.Caption_FirmwarePackage_SelectWithDevice, Title)
                };
                if (dialogservice.ShowOpenFileDialog(options))
                {
                    FirmwarePackage = options.FileName;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                await dialogservice.ShowErrorDialogAsync(Language.Common.Error,
                    Language.Firmware.Error_FirmwarePackage_Select);
            }
        }

        /// <summary>
        /// Builds a hidden blhost Process with redirected input and output and no shell, since
        /// redirection needs UseShellExecute off. The arguments are not set here because RunProcess
        /// receives them per command. Returns null when args is null or the executable file is
        /// absent.
        /// </summary>
        private Process GetBlProcess(KeyInputUpgradeArgs args)
        {
            if (args == null)
            {
                Log.Error("args object is null");
                return null;
            }

            Log.Debug("BlHostApplication = " + args.BlHostApplication);
            if (!File.Exists(args.BlHostApplication))
            {
                Log.Error("The application \"" + args.BlHostApplication + "\" could not be found");
                return null;
            }

            var startinfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = args.BlHostApplication,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            var blhost = new Process
            {
                StartInfo = startinfo
            };

            return blhost;
        }

        /// <summary>
        /// Only Normal mode includes the serial port in the title; bootloader and any other mode
        /// use fixed captions.
        /// </summary>
        protected override string GetDeviceTitle()
        {
            return OperatingMode switch
            {
                FirmwareOperatingMode.Normal => string.Format(Language.Firmware.Title_KeyInput_Normal, SerialPortId),
                FirmwareOperatingMode.BootLoader => Language.Firmware.Title_KeyInput_BootLoader,
                _ => Language.Firmware.Title_KeyInput_Unknown
            };
        }

        /// <summary>
        /// Takes the last dash-separated part of the file name without extension as the version.
        /// For example "KEY-A-1.4.0.bin" gives "1.4.0". Names with no dash throw, and a last part
        /// that Version cannot parse throws from the Version constructor.
        /// </summary>
        private Version GetImageVersionFromFilename(string filename)
        {
            var file = Path.GetFileNameWithoutExtension(filename);
            var s = file.Split("-");
            if (s.Length < 2)
            {
                throw new FirmwareUpgradeException("Unable to determine version from filename");
            }

            Log.Debug("Return value = " + s[^1]);
            return new Version(s[^1]);
        }

        /// <summary>
        /// Lists packages matching the "KEYx-Firmware-*.zip" pattern, sorts them with
        /// NaturalStringComparer and returns the last. Any failure, including a missing folder or
        /// no matches, is logged and gives an empty string, so construction never throws here.
        /// </summary>
        private string GetMostRecentFirmwarePackage()
        {
            try
            {
                var firmwarepath = CommonData.KeyInputFirmwareDirectory;
                Log.Debug("firmwarepath = " + firmwarepath);
                if (!Directory.Exists(firmwarepath))
                {
                    throw new FirmwareUpgradeException("Firmware path \"" + firmwarepath + "\" does not exist");
                }

                var files = Directory.GetFiles(firmwarepath, "KEYx-Firmware-*.zip");
                if (files.Length == 0)
                {
                    throw new FirmwareUpgradeException("No firmware packages found in \"" + firmwarepath + "\"");
                }

                Array.Sort(files, new NaturalStringComparer());
                Log.Debug("Return value = " + files[^1]);
                return files[^1];
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Needs at least three dash-separated parts in the name without extension and parses the
        /// last one. For example "Key-Updater-2.1.bin" splits into "Key", "Updater" and "2.1" and
        /// gives version 2.1. The result becomes UpdaterNccVersion, which DoFirmwareUpgrade
        /// compares with the device's NCC version.
        /// </summary>
        private Version GetNccVersionFromUpdaterFilename(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new FirmwareUpgradeException("Invalid updater image name \"" + Path.GetFileName(filename) +
                                                   "\"");
            }

            var file = Path.GetFileNameWithoutExtension(filename);
            var s = file.Split("-");
            if (s.Length < 3)
            {
                throw new FirmwareUpgradeException("Invalid updater image name \"" + Path.GetFileName(filename) +
                                                   "\"");
            }

            Log.Debug("Return value = " + s[^1]);
            return new Version(s[^1]);
        }

        /// <summary>
        /// Requires exactly three dash-separated parts, matching the search pattern used by
        /// GetMostRecentFirmwarePackage. For example "KEYx-Firmware-1.2.3.zip" loses only its last
        /// extension, splits into "KEYx", "Firmware" and "1.2.3", and returns "1.2.3" as a string.
        /// A fourth dash anywhere in the name makes it throw.
        /// </summary>
        private string GetPackageVersionFromPackageName(string packagename)
        {
            if (string.IsNullOrWhiteSpace(packagename))
            {
                throw new FirmwareUpgradeException("Invalid firmware package name \"" +
                                                   Path.GetFileName(packagename) +
                                                   "\"");
            }

            var file = Path.GetFileNameWithoutExtension(packagename);
            var s = file.Split('-');
            if (s.Length != 3)
            {
                throw new FirmwareUpgradeException("Invalid firmware package name \""
                                                   + Path.GetFileName(file) + "\"");
            }

            Log.Debug("Return value = " + s[^1]);
            return s[^1];
        }

        /// <summary>
        /// Returns the identifier paired with the current OperatingMode. Any other mode throws, so
        /// OperatingMode must be set first, as DoFirmwareUpgrade and UpdateMode do. The bootloader
        /// pair here is the same one passed to blhost with -u in WriteFirmwareImageToDevice.
        /// </summary>
        protected override string GetPid()
        {
            Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");
            return OperatingMode switch
            {
                FirmwareOperatingMode.Normal => "0502",
                FirmwareOperatingMode.BootLoader => "0073",
                _ => throw new FirmwareUpgradeException($"Invalid device operating mode ({OperatingMode})")
            };
        }

        protected override string GetProductImage()
        {
            return Path.Combine(CommonData.CBusDeviceGraphicsDirectory, "5086NL-680.png");
        }

        protected override IFirmwareSerialInterface GetSerialInterface()
        {
            return serialinterface;
        }

        /// <summary>
        /// Throws for a blank name; any other name gives version 0.0.0.0.
        /// </summary>
        private static Version GetUpdaterVersionFromFilename(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new FirmwareUpgradeException("Invalid updater image name \"" + Path.GetFileName(filename) +
                                                   "\"");
            }

            var updaterversion = new Version(0, 0, 0, 0);
            return updaterversion;
        }

        /// <summary>
        /// Collects the values used by the rest of the upgrade. The blhost path is fixed to the key
        /// input firmware folder. PFunc turns bytes into a UTF-8 string, Base64-decodes that string
        /// and reads the result back as UTF-8. UnzipPackage applies PFunc to bytedata to get the
        /// zip password.
        /// </summary>
        private KeyInputUpgradeArgs GetUpgradeParameters()
        {
            var upgradeversion = GetPackageVersionFromPackageName(FirmwarePackage);
            var args = new KeyInputUpgradeArgs
            {
                BlHostApplication = Path.Combine(CommonData.KeyInputFirmwareDirectory, "blhost.exe"),
                FirmwarePackage = FirmwarePackage,
                FirmwarePackageVersion = GetPackageVersionFromPackageName(FirmwarePackage),
                FirmwareVersion = CurrentFirmwareVersion,
                PFunc = p => Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(p))),
                SerialPortId = SerialPortId,
                UpgradeVersion = upgradeversion
            };
            return args;
        }

        /// <summary>
        /// Same mode mapping and failure rule as GetPid, returning the other half of each
        /// identifier pair.
        /// </summary>
        protected override string GetVid()
        {
            Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");
            return OperatingMode switch
            {
                FirmwareOperatingMode.Normal => "166A",
                FirmwareOperatingMode.BootLoader => "15A2",
                _ => throw new FirmwareUpgradeException($"Invalid device operating mode ({OperatingMode})")
            };
        }

        /// <summary>
        /// Stores the identify reply in the base deviceidentification field. Missing keys fall back
        /// to "N/A". On a null reply it returns early and leaves the current version properties as
        /// they were.
        /// </summary>
        public override void ReadIdentificationFromDevice()
        {
            Log.Info("Querying device for identification");
            deviceidentification = SerialInterface.SendIdentifyCommand(SerialPortId);
            if (deviceidentification == null)
            {
                Log.Error("Device identification returned no results");
                return;
            }

            Log.Info("Device responded to identification request");
            CurrentFirmwareVersion = deviceidentification.ContainsKey("Firmware")
                ? deviceidentification["Firmware"]
                : "N/A";
            CurrentNccVersion = deviceidentification.ContainsKey("NCC")
                ? deviceidentification["NCC"]
                : "N/A";
            Log.Debug("CurrentFirmwareVersion = " + CurrentFirmwareVersion);
            Log.Debug("CurrentNccVersion = " + CurrentNccVersion);
        }

        /// <summary>
        /// Callback for the Progress&lt;string&gt; made in UpgradeDeviceAsync. Progress&lt;T&gt;
        /// captures the synchronization context present when it is constructed, so reports from the
        /// thread pool are posted back to that context before ProgressText is set.
        /// </summary>
        private void ReportProgress(string message)
        {
            ProgressText = message;
        }

        /// <summary>
        /// Input for args.PFunc in UnzipPackage; the returned string is set as the zip Password, so
        /// both this array and PFunc must match what the package was encrypted with.
        /// </summary>
        private static readonly byte[] bytedata =
        {
            (byte)'U', (byte)'E', (byte)'x', (byte)'B', (byte)'Q', (byte)'0', (byte)'V', (byte)'I',
            (byte)'T', (byte)'0', (byte)'x', (byte)'E', (byte)'R', (byte)'V', (byte)'I', (byte)'='
        };

        /// <summary>
        /// Sets OperatingMode from identifiers using substring checks, so longer strings that
        /// contain the values still match. A blank argument returns early. A pair matching neither
        /// mode, for example "166A" with "0073", leaves OperatingMode unchanged.
        /// </summary>
        public void UpdateMode(string vid, string pid)
        {
            if (string.IsNullOrWhiteSpace(vid))
            {
                Log.Debug("Parameter vid was null");
                return;
            }

            if (string.IsNullOrWhiteSpace(pid))
            {
                Log.Debug("Parameter pid was null");
                return;
            }

            Log.Debug("vid = " + vid);
            Log.Debug("pid = " + pid);

            if (vid.Contains("166A") && pid.Contains("0502"))
            {
                OperatingMode = FirmwareOperatingMode.Normal;
            }
            else if (vid.Contains("15A2") && pid.Contains("0073"))
            {
                OperatingMode = FirmwareOperatingMode.BootLoader;
            }

            Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");
        }

        /// <summary>
        /// Checks args, the package path, file existence and PFunc, then opens the zip with the
        /// derived password. It records each recognised entry's temp path in args.Firmware and
        /// extracts only those entries, overwriting earlier copies. If several entries fall in the
        /// same category, the last one wins.
        /// </summary>
        private void UnzipPackage(KeyInputUpgradeArgs args)
        {
            if (args == null)
            {
                Log.Debug("args is null");
                throw new ArgumentNullException(nameof(args));
            }

            if (string.IsNullOrWhiteSpace(args.FirmwarePackage))
            {
                Log.Debug("FirmwarePackage is null");
                throw new FirmwareUpgradeException(Language.Common.File_NotFound_Generic);
            }

            if (!File.Exists(args.FirmwarePackage))
            {
                Log.Debug("FirmwarePackage does not exist");
                throw new FirmwareUpgradeException(
                    string.Format(Language.Common.File_NotFound_Specific, args.FirmwarePackage),
                    (int)UpgradeResult.FileNotFound);
            }

            if (args.PFunc == null)
            {
                Log.Debug("PFunc is null");
                throw new FirmwareUpgradeException("Firmware package password issue");
            }

            // Keeps an existing FirmwareImage, so the fields it already has stay unless an entry
            // of the same kind replaces them.
            args.Firmware ??= new FirmwareImage();
            var temppath = Path.GetTempPath();
            temppath = Path.GetFullPath(temppath);
            var n = 0;
            using var package = new ZipFile(args.FirmwarePackage)
            {
                Password = args.PFunc(bytedata)
            };
            foreach (var entry in package)
            {
                // Built the same way Extract lays out the entry under temppath, so the recorded
                // path points at the extracted file.
                var destinationFile = Path.Combine(temppath, entry.FileName);
                // Branch order matters because the first match wins: any extension containing
                // "cer" is taken as the certificate before the name tests. "Key-Updater" entries
                // are tested before the case-sensitive "KEY" tests. Extension tests are substring
                // checks, so ".bin" and ".sig" both match.
                if (Path.GetExtension(entry.FileName).Contains("cer", StringComparison.OrdinalIgnoreCase))
                {
                    args.Firmware.Certificate = destinationFile;
                }
                else if (entry.FileName.Contains("Key-Updater") && Path.GetExtension(entry.FileName).Contains("bin"))
                {
                    args.Firmware.Updater = destinationFile;
                    args.Firmware.UpdaterVersion = GetUpdaterVersionFromFilename(entry.FileName);
                    args.Firmware.UpdaterNccVersion = GetNccVersionFromUpdaterFilename(entry.FileName);
                }
                else if (entry.FileName.Contains("Key-Updater") && Path.GetExtension(entry.FileName).Contains("sig"))
                {
                    args.Firmware.UpdaterSignature = destinationFile;
                }
                else if (entry.FileName.Contains("KEY") && Path.GetExtension(entry.FileName).Contains("bin"))
                {
                    args.Firmware.Firmware = destinationFile;
                    // Parsed from the full temp path; GetImageVersionFromFilename strips the
                    // folder, so only the entry name matters. A bad name throws and stops the
                    // unpacking partway through.
                    args.Firmware.FirmwareVersion = GetImageVersionFromFilename(destinationFile);
                }
                else if (entry.FileName.Contains("KEY") && Path.GetExtension(entry.FileName).Contains("sig"))
                {
                    args.Firmware.FirmwareSignature = destinationFile;
                }
                else
                {
                    Log.Warn("Found unexpected file \"" + entry.FileName + "\" in firmware package - skipped");
                    // Skips extraction and the count for entries outside the five recognised
                    // kinds.
                    continue;
                }

                entry.Extract(temppath, ExtractExistingFileAction.OverwriteSilently);
                Log.Debug("Extracted " + destinationFile);
                n++;
            }

            Log.Info($"Extracted {n} file{(n == 1 ? "" : "s")} from firmware package");
        }

        /// <summary>
        /// Runs DoFirmwareUpgrade on the scheduler service's thread pool and stores its outcome in
        /// Result. Any exception from it becomes a DeviceConnection result carrying the exception
        /// message. IsExecuting is reset in finally whatever happens.
        /// </summary>
        public override async Task UpgradeDeviceAsync()
        {
            try
            {
                IsExecuting = true;
                Log.Info("Starting upgrade process for " + Title + "...");
                Progress = 0;
                ProgressMinimum = 0;
                ProgressMaximum = 100;
                // Created here, before the work moves off this thread, so ReportProgress runs in
                // this method's synchronization context.
                var progress = new Progress<string>(ReportProgress);
                Result = null;
                await Observable.Start(async () =>
                {
                    try
                    {
                        Result = await DoFirmwareUpgrade(progress);
                    }
                    catch (Exception ex)
                    {
                        Result = new FirmwareUpgradeResult(UpgradeResult.DeviceConnection, ex.Message);
                    }
                }, schedulerservice.ThreadPool);
                // If Result is still null after the await, it is set to a generic failed result so
                // the logging below always has a value.
                Result ??= new FirmwareUpgradeResult(UpgradeResult.DeviceConnection,
                    Language.Firmware.Result_Failed_Unexpected);
                // Successful outcomes are logged at Info, and anything else at Error. The exit
                // code is appended when present, for example "text (Exit code: 3)".
                Log.Log(Result.Result == UpgradeResult.Successful ||
                        Result.Result == UpgradeResult.SuccessfulManualRebootRequired ||
                        Result.Result == UpgradeResult.Successful
                        ? LogLevel.Info
                        : LogLevel.Error, Result.ExitCode.HasValue ? $"{Result.ResultText} (Exit code: {Result.ExitCode.Value})" : Result.ResultText);
                Log.Info("Finished upgrade process for " + Title);
            }
            catch (Exception ex)
            {
                Log.Error("Firmware update failed for " + Title + ". Reason: " + ex.Message);
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Requires all five extracted files to exist, then loads the certificate's ECDSA public
        /// key. It checks the firmware image bytes against the firmware signature with SHA-256.
        /// GetECDsaPublicKey returns null when the certificate key is not ECDSA, which is reported
        /// as a missing key. The updater files are only checked for existence.
        /// </summary>
        protected override bool VerifyFirmwareSignature(FirmwareImage firmware)
        {
            if (firmware == null)
            {
                Log.Error("firmware object is null");
                return false;
            }

            if (!File.Exists(firmware.Firmware))
            {
                Log.Error("Firmware file \"" + firmware.Firmware + "\" not found");
                return false;
            }

            if (!File.Exists(firmware.FirmwareSignature))
            {
                Log.Error("Firmware signature file \"" + firmware.FirmwareSignature + "\" not found");
                return false;
            }

            if (!File.Exists(firmware.Updater))
            {
                Log.Error("Updater file \"" + firmware.Updater + "\" not found");
                return false;
            }

            if (!File.Exists(firmware.UpdaterSignature))
            {
                Log.Error("Updater signature file \"" + firmware.UpdaterSignature + "\" not found");
                return false;
            }

            if (!File.Exists(firmware.Certificate))
            {
                Log.Error("Certificate file \"" + firmware.Certificate + "\" not found");
                return false;
            }

            Log.Info("Reading public key...");
            Log.Debug("Certificate = " + firmware.Certificate);
            var certificate = new X509Certificate2(firmware.Certificate);
            using var publickey = certificate.GetECDsaPublicKey();
            if (publickey == null)
            {
                Log.Error("Certificate does not contain a public key");
                return false;
            }

            Log.Info("Public key successfully read");

            Log.Info("Verifying firmware image signature...");
            Log.Debug("Reading firmware image \"" + firmware.Firmware + "\"");
            var firmwareimage = File.ReadAllBytes(firmware.Firmware);
            Log.Debug("Reading firmware signature \"" + firmware.FirmwareSignature + "\"");
            var signaturebytes = File.ReadAllBytes(firmware.FirmwareSignature);

            Log.Debug("Attempting to verify signature as DER format");
            // The signature file may hold either encoding, so DER is tried first and the
            // fixed-length r||s format is tried only when DER fails.
            var result = publickey.VerifyData(firmwareimage, signaturebytes,
                HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
            if (!result)
            {
                Log.Debug("DER verification failed, attempting to verify signature as RAW format");
                result = publickey.VerifyData(firmwareimage, signaturebytes,
                    HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
            }

            if (!result)
            {
                Log.Error("Firmware image failed signature verification");
                return false;
            }

            Log.Info("Firmware image successfully verified");
            return true;
        }

        /// <summary>
        /// Reads the "KEY" entries of the firmware data file and the exe, dll and bin files in the
        /// key input firmware folder, then lets CompareChecksumData decide the result. A null from
        /// either read or any exception gives false, so the upgrade stops with
        /// SignatureVerificationFailed.
        /// </summary>
        protected override bool VerifyUpgradeUtilities()
        {
            try
            {
                var actual = ReadFirmwareDataFile("KEY");
                if (actual == null)
                {
                    return false;
                }

                Log.Debug($"Read {actual.Count} {(actual.Count == 1 ? "entry" : "entries")} from the data file");
                var expected = ReadFirmwareFiles(CommonData.KeyInputFirmwareDirectory,
                    new[] {"exe", "dll", "bin"});
                if (expected == null)
                {
                    return false;
                }

                Log.Debug($"Read {expected.Count} {(expected.Count == 1 ? "entry" : "entries")} from the key input firmware folder");
                return CompareChecksumData(actual, expected);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Flashes the image and leaves OperatingMode set to Normal on success. Every failure
        /// throws FirmwareUpgradeException with an UpgradeResult code, and blhost steps also carry
        /// blhost.ExitCode. The file must exist and be non-empty before the device is touched.
        /// </summary>
        private void WriteFirmwareImageToDevice(Process blhost, string filename)
        {
            if (!File.Exists(filename))
            {
                Log.Error("File \"" + filename + "\" not found");
                throw new FirmwareUpgradeException(string.Format(Language.Common.File_NotFound_Specific, filename),
                    (int)UpgradeResult.FileNotFound);
            }

            var fi = new FileInfo(filename);
            if (fi.Length == 0)
            {
                Log.Error("File \"" + filename + "\" is zero bytes in size");
                throw new FirmwareUpgradeException(string.Format(Language.Common.File_ZeroSize_Specific, filename),
                    (int)UpgradeResult.FileZeroBytes);
            }

            // The bootloader command is only sent when the device is still in serial mode. An
            // IOException is logged and not rethrown, so the polling below decides whether the
            // switch worked.
            if (firmwareservice.IsKeyInputSerialDeviceConnected())
            {
                Log.Info("Putting device into bootloader mode");
                try
                {
                    SerialInterface.SendBootLoaderCommand(SerialPortId);
                    WaitFor(2000);
                }
                catch (IOException ex)
                {
                    Log.Error(ex.GetType().Name + " - " + ex.Message);
                }
            }

            Log.Info("Looking for device in bootloader mode");
            var bootloader = firmwareservice.IsNccBootloaderDeviceConnected();
            var n = 0;
            // Polls until the bootloader device appears. n runs from 0 to 10, so there are at most
            // 11 WaitFor(2000) calls after the first check.
            while (!bootloader && n <= 10)
            {
                WaitFor(2000);
                n++;
                bootloader = firmwareservice.IsNccBootloaderDeviceConnected();
            }

            if (!bootloader)
            {
                Log.Error("Could not find device in bootloader mode");
                throw new FirmwareUpgradeException(Language.Firmware.Error_Common_EnterBootloaderMode,
                    (int)UpgradeResult.SwitchModeFailed);
            }

            Log.Info("Found device in bootloader mode");
            OperatingMode = FirmwareOperatingMode.BootLoader;
            Log.Info("Erasing flash memory");
            // Each blhost command is run through RunProcess with "success" as its third argument.
            // A false return aborts the sequence, so erase, write and execute always run in that
            // order and stop at the first failure. The -u values match the bootloader-mode GetVid
            // and GetPid pair.
            var result = RunProcess(blhost,
                "-t 30000 -u 0x15a2,0x0073 -- flash-erase-all-unsecure", "success");
            if (!result)
            {
                Log.Error("Flash memory erasure failed");
                throw new FirmwareUpgradeException(Language.Firmware.Error_Common_MemoryErase,
                    (int)UpgradeResult.MemoryEraseFailed, blhost.ExitCode);
            }

            Log.Info("Writing file \"" + filename + "\" to device");
            result = RunProcess(blhost,
                "-t 15000 -u 0x15a2,0x0073 -- write-memory 0x00000000 \"" +
                filename + "\"", "success");
            if (!result)
            {
                Log.Error("Write to device of file failed");
                throw new FirmwareUpgradeException(Language.Firmware.Error_Common_WriteFirmware,
                    (int)UpgradeResult.WriteFileFailed, blhost.ExitCode);
            }

            Log.Info("Restarting device with new image");
            result = RunProcess(blhost,
                "-t 15000 -u 0x15a2,0x0073 -- execute 0x00000481 0 0x20005ffc", "success");
            if (!result)
            {
                Log.Error("Execute of image on device failed");
                throw new FirmwareUpgradeException(Language.Firmware.Error_Common_RestartDevice,
                    (int)UpgradeResult.ExternalProcessFailed, blhost.ExitCode);
            }

            Log.Info("Looking for device in normal mode");
            // Waits for the restarted device to return as a serial device, with up to 31
            // WaitFor(2000) calls (n from 0 to 30) after the first check.
            var serial = firmwareservice.IsKeyInputSerialDeviceConnected();
            n = 0;
            while (!serial && n <= 30)
            {
                WaitFor(2000);
                n++;
                serial = firmwareservice.IsKeyInputSerialDeviceConnected();
            }

            if (!serial)
            {
                Log.Error("Could not find device in serial mode");
                throw new FirmwareUpgradeException(Language.Firmware.Error_Common_EnterNormalMode,
                    (int)UpgradeResult.SwitchModeFailed);
            }

            Log.Info("Found device in normal mode");
            OperatingMode = FirmwareOperatingMode.Normal;
        }
    }
}
