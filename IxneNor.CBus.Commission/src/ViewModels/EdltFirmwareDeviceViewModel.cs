/*
 * Drives the firmware upgrade of one eDLT device on a serial port. It picks a firmware package,
 * identifies the device, and runs the upgrade through the external dfuprog process and serial
 * identify and NCC commands. UpgradeDeviceAsync runs DoFirmwareUpgrade on the thread pool, and
 * that method works in a fixed order: it checks the device, builds an EdltUpgradeArgs from device
 * identification and the package name, verifies the utilities' checksums, checks the package
 * version against the variant's supported list, extracts the package into the temp folder, writes
 * font data and firmware with dfuprog, and confirms the version over serial. EdltUpgradeArgs is
 * the shared state: GetUpgradeParameters fills it, UnzipPackage adds the extracted file paths, and
 * DeleteTemporaryFiles removes those files at the end. Progress text flows through an
 * IProgress<string> into ProgressText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Ionic.Zip;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// Supplies the eDLT-specific values the base upgradable-device view model asks for (identifiers,
/// title, product image, serial interface) and the upgrade sequence that UpgradeDeviceAsync runs.
/// </summary>
public class EdltFirmwareDeviceViewModel : BaseUpgradableFirmwareDeviceViewModel
{
    /// <summary>
    /// Comes from the Splat locator when none is passed in; ExecuteSelectFirmwarePackageAsync
    /// throws if it is still null.
    /// </summary>
    private readonly IDialogService dialogservice;
    /// <summary>
    /// Created once per view model and handed out by GetSerialInterface.
    /// </summary>
    private readonly IFirmwareSerialInterface serialinterface = new EdltFirmwareSerialInterface();
    /// <summary>
    /// Provides the ThreadPool scheduler that UpgradeDeviceAsync runs the upgrade on; it is
    /// resolved the same way as dialogservice.
    /// </summary>
    private readonly ISchedulerService schedulerservice;

    #region Constructors

    public EdltFirmwareDeviceViewModel(IDialogService? dialog = null, ISchedulerService? scheduler = null)
    {
        Log.Trace("Entered constructor");
        // Injected services take precedence, so callers can pass their own instances; otherwise
        // the app-wide Splat registrations are used.
        dialogservice = dialog ?? Locator.Current.GetService<IDialogService>();
        schedulerservice = scheduler ?? Locator.Current.GetService<ISchedulerService>();
        IsForceUpgradeOptionSupported = true;
        ForceUpgradeText = Firmware.Caption_ForceOption_Edlt;
        // Preselects the package returned by GetMostRecentFirmwarePackage, or an empty string when
        // the folder is missing or holds no package.
        FirmwarePackage = GetMostRecentFirmwarePackage();
        Log.Trace("Exited constructor");
    }

    /// <summary>
    /// The constructor above runs first, so the services and the newest package are set as there.
    /// </summary>
    public EdltFirmwareDeviceViewModel(string serialportid, string description) : this()
    {
        Log.Trace("Entered constructor(serialportid, description)");
        SerialPortId = serialportid;
        Description = description;
        Log.Trace("Entered constructor(serialportid, description)");
    }

    #endregion

    protected override bool ConfirmIdentificationDataForDevice(IDictionary<string, string>? actual)
    {
        // Any non-null dictionary passes, even an empty one; none of its entries are compared.
        if (actual is null)
        {
            Log.Error("Parameter actual is null");
            return false;
        }
        return true;
    }

    private void DeleteTemporaryFiles(EdltUpgradeArgs args)
    {
        if (args is null)
        {
            Log.Debug("args is null, exiting");
            return;
        }
        // Each file is checked and deleted on its own, and a failed delete is only logged, so one
        // locked file does not stop the remaining deletes or change the upgrade result.
        if (File.Exists(args.FontData))
            try
            {
                Log.Debug("Deleting " + args.FontData + "...");
                File.Delete(args.FontData);
            }
            catch (Exception ex)
            {
                Log.Error(ex.GetType().Name + ": " + ex.Message);
            }
        if (File.Exists(args.StellarisPCIFirmwareImage))
            try
            {
                Log.Debug("Deleting " + args.StellarisPCIFirmwareImage + "...");
                File.Delete(args.StellarisPCIFirmwareImage);
            }
            catch (Exception ex)
            {
                Log.Error(ex.GetType().Name + ": " + ex.Message);
            }

        if (File.Exists(args.TivaPCIFirmwareImage))
            try
            {
                Log.Debug("Deleting " + args.TivaPCIFirmwareImage + "...");
                File.Delete(args.TivaPCIFirmwareImage);
            }
            catch (Exception ex)
            {
                Log.Error(ex.GetType().Name + ": " + ex.Message);
            }

        if (File.Exists(args.TivaNCCFirmwareImage))
            try
            {
                Log.Debug("Deleting " + args.TivaNCCFirmwareImage + "...");
                File.Delete(args.TivaNCCFirmwareImage);
            }
            catch (Exception ex)
            {
                Log.Error(ex.GetType().Name + ": " + ex.Message);
            }
    }

    private async Task<FirmwareUpgradeResult> DoFirmwareUpgrade(IProgress<string> progress)
    {
        // This is the first gate: nothing is extracted or run unless the attached device matches
        // what the base class expects.
        if (!AttachedDeviceMatchesExpected())
            return new FirmwareUpgradeResult(UpgradeResult.IncompatibleDevice,
                Firmware.Error_Common_IncompatibleDevice);
        progress.Report(Firmware.Progress_Common_GatheringInfo);
        Log.Info(Firmware.Progress_Common_GatheringInfo);
        Log.Info("Gathering parameters for upgrade");
        // Throws FirmwareUpgradeException when identification data is missing or the variant is
        // unsupported; UpgradeDeviceAsync turns that into a Failed result carrying the message.
        var args = GetUpgradeParameters();
        Log.Debug("Upgrade parameters:");
        Log.Debug("DfuProgApplication = " + args.DfuProgApplication);
        Log.Debug("FirmwareAddress = " + args.FirmwareAddress);
        Log.Debug("FirmwareArchive = " + args.FirmwareArchive);
        Log.Debug("FirmwareImage = " + args.FirmwareImage);
        Log.Debug("FirmwareVersion = " + args.FirmwareVersion);
        Log.Debug("FontData = " + args.FontData);
        Log.Debug($"ForceFontDataUpgrade = {args.ForceFontDataUpgrade}");
        Log.Debug("HardwareVersion = " + args.HardwareVersion);
        Log.Debug("SerialPortId = " + args.SerialPortId);
        Log.Debug($"SkipFontDataUpgrade = {args.SkipFontDataUpgrade}");
        Log.Debug("StellarisPCIFirmwareImage = " + args.StellarisPCIFirmwareImage);
        Log.Debug("TivaPCIFirmwareImage = " + args.TivaPCIFirmwareImage);
        Log.Debug("TivaNCCFirmwareImage = " + args.TivaNCCFirmwareImage);
        Log.Debug("UpgradeFirmwareVersion = " + args.UpgradeFirmwareVersion);
        Log.Debug($"Variant = {args.Variant}");
        progress.Report(Firmware.Progress_Common_VerifyingUpdate);
        Log.Info(Firmware.Progress_Common_VerifyingUpdate);
        Log.Info("Verifying firmware utility integrity...");
        // The checksums of dfuprog and the other exe and dll files must match before any of them
        // is started.
        if (!VerifyUpgradeUtilities())
            return new FirmwareUpgradeResult(UpgradeResult.SignatureVerificationFailed,
                Firmware.Error_Common_SecurityVerificationFailure);
        Log.Info("Firmware utilities successfully verified");
        progress.Report(Firmware.Progress_Common_PreparingUpdate);
        Log.Info(Firmware.Progress_Common_PreparingUpdate);
        Log.Info("Preparing dfuprog process for communication with device...");
        // The process is only configured here, not started. The same object is reused for every
        // RunProcess call below, each call passing its own arguments. If dfuprog.exe is missing,
        // GetDfuProcess throws.
        var dfuprog = GetDfuProcess(args);
        if (dfuprog == null)
            return new FirmwareUpgradeResult(UpgradeResult.ExternalProcessFailed,
                Firmware.Error_Common_ExternalProcess);
        Log.Info("dfuprog process ready to communicate with device");
        var processsuccess = true;
        Log.Info("Checking if firmware package is compatible with device...");
        // && binds tighter than ||, so each pair of lines reads "this variant, and its list lacks
        // the package version". For a TivaPCI device, only TivaPciSupportedPackageVersions is
        // consulted. A variant outside the three never sets the flag.
        var packagenotsupported =
            args.Variant == EdltVariant.StellarisPCI &&
            !EdltFirmwareSerialInterface.StellarisPciSupportedPackageVersions.Contains(args.UpgradeFirmwareVersion) ||
            args.Variant == EdltVariant.TivaPCI &&
            !EdltFirmwareSerialInterface.TivaPciSupportedPackageVersions.Contains(args.UpgradeFirmwareVersion) ||
            args.Variant == EdltVariant.TivaNCC &&
            !EdltFirmwareSerialInterface.TivaNccSupportedPackageVersions.Contains(args.UpgradeFirmwareVersion);
        if (packagenotsupported)
            return new FirmwareUpgradeResult(UpgradeResult.IncompatibleFirmwarePackage,
                Firmware.Error_Common_IncompatiblePackage);
        Log.Info("Firmware package is compatible");
        Log.Info("Unpacking firmware package...");
        // Sets the variant image paths and FontData on args from the archive entries. It throws if
        // the archive name is empty, the file does not exist, or PFunc is missing.
        UnzipPackage(args);

        // The check fails when the archive lacked the image for this device's variant, or lacked
        // the font data; for example, a TivaNCC device with a package holding only hwv1 and font
        // entries. FontData is required even when the font step will be skipped.
        var badArchive = args.Variant == EdltVariant.StellarisPCI && string.IsNullOrWhiteSpace(args.StellarisPCIFirmwareImage) || args.Variant == EdltVariant.TivaPCI && string.IsNullOrWhiteSpace(args.TivaPCIFirmwareImage) || args.Variant == EdltVariant.TivaNCC && string.IsNullOrWhiteSpace(args.TivaNCCFirmwareImage) || string.IsNullOrWhiteSpace(args.FontData);
        if (badArchive)
            return new FirmwareUpgradeResult(UpgradeResult.CorruptFirmwarePackage,
                Firmware.Error_Common_CorruptPackage);
        Log.Info("Firmware package successfully unpacked");
        progress.Report(Firmware.Progress_Common_PreparingDevice);
        Log.Info(Firmware.Progress_Common_PreparingDevice);
        Log.Info("Putting device into dfu mode...");
        // Switches the device to dfu mode with -m before any write; when this fails, the tool's
        // exit code is carried in the result.
        processsuccess = RunProcess(dfuprog, "-m", string.Empty);
        if (!processsuccess)
            return new FirmwareUpgradeResult(UpgradeResult.DeviceConnection,
                Firmware.Error_Edlt_EnterDfuMode, dfuprog.ExitCode);
        Log.Info("Device successfully switched to dfu mode");
        Log.Info("Waiting for device");
        // The same 10000 pause follows every mode switch, firmware write and restart before the
        // next command reaches the device.
        WaitFor(10000);
        progress.Report(Firmware.Progress_Edlt_UpdatingFontData);
        Log.Info(Firmware.Progress_Edlt_UpdatingFontData);
        // The font step is skipped only when the package version is listed in FontData1Versions
        // and ForceUpgrade is off.
        if (!args.SkipFontDataUpgrade)
        {
            Log.Info("Clearing flash memory for font data update...");
            var fontdatainfo = new FileInfo(args.FontData);
            // The -l value is a multiple of 65536 derived from the font file length: a 100000-byte
            // font gives 100000 / 65537 = 1, plus 1 = 2, times 65536 = 131072.
            processsuccess = RunProcess(dfuprog, $"-z -c -l {(fontdatainfo.Length / 65537L + 1L) * 65536L}", string.Empty);
            if (!processsuccess)
                return new FirmwareUpgradeResult(UpgradeResult.MemoryEraseFailed,
                    Firmware.Error_Edlt_FontClearMemory, dfuprog.ExitCode);
            Log.Info("Successfully cleared flash memory for font data");
            Log.Info("Writing font data to the device...");
            // Adds -r to the font write only when FirmwareImage is empty; otherwise -r is passed
            // only on the firmware write below.
            var rparameter = args.FirmwareImage.Length > 0 ? "" : " -r";
            processsuccess = RunProcess(dfuprog, $"-z -b {rparameter} -a 0 -f \"{args.FontData}\"", string.Empty);
            if (!processsuccess)
                return new FirmwareUpgradeResult(UpgradeResult.WriteFileFailed,
                    Firmware.Error_Edlt_WriteFontData, dfuprog.ExitCode);
            Log.Info("Font data successfully written to device");
            Log.Info("Putting device into dfu mode...");
            // After the font write, the device is switched to dfu mode again and given the same
            // pause before the firmware write.
            processsuccess = RunProcess(dfuprog, "-m", string.Empty);
            if (!processsuccess)
                return new FirmwareUpgradeResult(UpgradeResult.DeviceConnection,
                    Firmware.Error_Edlt_EnterDfuMode, dfuprog.ExitCode);
            Log.Info("Device successfully switched to dfu mode");
            Log.Info("Waiting for device");
            WaitFor(10000);
        }
        else
        {
            Log.Info("Skipping font data upgrade");
        }

        progress.Report(Firmware.Progress_Common_WritingFirmware);
        Log.Info(Firmware.Progress_Common_WritingFirmware);
        // Writes FirmwareImage at the address chosen per variant in GetUpgradeParameters: 0x2000
        // for StellarisPCI and 0x4000 for both Tiva variants.
        processsuccess = RunProcess(dfuprog, $"-b -a {args.FirmwareAddress} -r -f \"{args.FirmwareImage}\"", string.Empty);
        if (!processsuccess)
            return new FirmwareUpgradeResult(UpgradeResult.WriteFileFailed,
                Firmware.Error_Common_WriteFirmware, dfuprog.ExitCode);
        Log.Info("New firmware successfully written to device");
        progress.Report(Firmware.Progress_Common_VerifyingUpdate);
        Log.Info(Firmware.Progress_Common_VerifyingUpdate);
        Log.Info("Waiting for device");
        WaitFor(10000);
        Log.Info("Querying device to confirm firmware version...");
        // The version is read back over serial rather than taken from dfuprog's exit status. A
        // write that reported success but left other firmware in place still ends as a mismatch.
        var results = SerialInterface.SendIdentifyCommand(args.SerialPortId);
        if (results is null)
            return new FirmwareUpgradeResult(UpgradeResult.IdentifyDeviceFailed,
                Firmware.Error_Common_IdentifyDevice);
        var firmwareversion = GetFirmwareVersionFromIdentificationData(results);
        Log.Info("Expected firmware version = " + args.UpgradeFirmwareVersion + ". Actual firmware version = " + firmwareversion);
        // This is a plain string comparison, so "1.2" and "1.2.0" count as a mismatch.
        if (firmwareversion != args.UpgradeFirmwareVersion)
            return new FirmwareUpgradeResult(UpgradeResult.ExpectedVersionMismatch,
                string.Format(Firmware.Error_Common_VerifyVersionMismatch, firmwareversion,
                    args.UpgradeFirmwareVersion));
        Log.Info("Firmware version confirmed");
        FirmwareUpgradeResult? result = null;
        // Only TivaNCC devices get the NCC stage. On other variants result stays null, which
        // yields Successful at the end.
        if (args.Variant == EdltVariant.TivaNCC)
        {
            progress.Report(Firmware.Progress_Edlt_FinalisingUpdate);
            Log.Info(Firmware.Progress_Edlt_FinalisingUpdate);
            Log.Info("Checking NCC version from device...");
            results = SerialInterface.SendNccIdentifyCommand(args.SerialPortId);
            if (results is null)
                return new FirmwareUpgradeResult(UpgradeResult.IdentifyNccFailed,
                    Firmware.Error_Common_IdentifyNccDevice);
            // new Version throws on a malformed string; that exception surfaces through
            // UpgradeDeviceAsync as a Failed result.
            Version? currentversion = results.ContainsKey("NCC current version") ? new Version(results["NCC current version"]) : null;
            Version? embeddedversion = results.ContainsKey("NCC embedded version") ? new Version(results["NCC embedded version"]) : null;
            Log.Info($"Current NCC version reported by device = {currentversion}");
            Log.Info($"Embedded NCC version reported by device = {embeddedversion}");
            // Updates when the current NCC version is missing, or when an embedded version exists
            // and is newer. Current 1.2 with embedded 1.3 updates; current 1.3 with embedded 1.2,
            // or with no embedded version, does not.
            var updatencc = currentversion is null || embeddedversion is not null && embeddedversion > currentversion;
            if (updatencc)
            {
                Log.Info("Sending NCC update command...");
                if (!SerialInterface.SendNccUpdateCommand(args.SerialPortId))
                    return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
                        Firmware.Error_Common_UpdateNccDevice);
                Log.Info("NCC update succeeded");
                Log.Info("Waiting for device");
                WaitFor(10000);
                Log.Info("Checking NCC version on device after update...");
                results = SerialInterface.SendNccIdentifyCommand(args.SerialPortId);
                if (results is null)
                    return new FirmwareUpgradeResult(UpgradeResult.IdentifyNccFailed,
                        Firmware.Error_Common_IdentifyNccDevice);
                currentversion = results.ContainsKey("NCC current version") ? new Version(results["NCC current version"]) : null;
                embeddedversion = results.ContainsKey("NCC embedded version") ? new Version(results["NCC embedded version"]) : null;
                Log.Info("Current NCC version reported by device = " + (currentversion == null ? "(null)" : currentversion.ToString()));
                Log.Info("Embedded NCC version reported by device = " + (embeddedversion == null ? "(null)" : embeddedversion.ToString()));
                // A current version of 0.0.0 after the update leads to a restart. If the device
                // then fails to identify, the result asks for a manual power cycle instead of
                // reporting a failure.
                if (currentversion == new Version("0.0.0"))
                {
                    progress.Report(Firmware.Progress_Common_RestartingDevice);
                    Log.Info(Firmware.Progress_Common_RestartingDevice);
                    SerialInterface.SendRestartCommand(args.SerialPortId);
                    Log.Info("Waiting for device");
                    WaitFor(10000);
                    Log.Info("Query device to check it came back online...");
                    results = SerialInterface.SendIdentifyCommand(args.SerialPortId);
                    if (results is null)
                    {
                        Log.Info("Device did not come back online");
                        result = new FirmwareUpgradeResult(UpgradeResult.SuccessfulManualRebootRequired,
                            Firmware.Progress_Common_PowerCycle);
                    }
                    else
                    {
                        Log.Info("Device came back online");
                    }
                }
            }
        }

        // Reached on every path that did not return a failure. results holds the last reply
        // received: the main identify, an NCC identify, or the post-restart identify, which is
        // null if the device did not answer. CurrentNccVersion changes only when that reply has an
        // "NCC Version" key.
        CurrentFirmwareVersion = firmwareversion;
        CurrentNccVersion = results is not null && results.ContainsKey("NCC Version") ? results["NCC Version"] : CurrentNccVersion;
        progress.Report(Firmware.Progress_Common_TidyingUp);
        Log.Info(Firmware.Progress_Common_TidyingUp);
        Log.Info("Disposing of dfu process...");
        dfuprog?.Dispose();
        Log.Info("dfu process disposed");
        Log.Info("Deleting temporary files...");
        // Removes the files extracted into the temp folder once the device has been updated.
        DeleteTemporaryFiles(args);
        Log.Info("Temporary files deleted");
        // A manual-reboot result set in the NCC stage overrides the default Successful.
        return result ?? new FirmwareUpgradeResult(UpgradeResult.Successful,
            Firmware.Progress_Common_SuccessfullyCompleted);
    }

    protected override async Task ExecuteSelectFirmwarePackageAsync()
    {
        // This check sits outside the try, so a missing service raises ArgumentException to the
        // caller instead of showing an error dialog.
        if (dialogservice is null)
        {
            Log.Debug("dialogservice is null");
            throw new ArgumentException("Dialog service reference is null");
        }

        try
        {
            IsSelected = true;
            // Opens in the current package's folder, or in the eDLT firmware folder when no
            // package is set. It falls back to C:\ if the chosen folder does not exist.
            var initialdir = string.IsNullOrWhiteSpace(FirmwarePackage) ? CommonData.EdltFirmwareDirectory : Path.GetDirectoryName(FirmwarePackage);
            if (!Directory.Exists(initialdir))
            {
                initialdir = "C:\\";
            }
            var options = new FileDialogOptions
            {
                FileName = FirmwarePackage,
                Filter = "Zip files (*.zip)|*.zip|All files (*.*)|*.*",
                FilterIndex = 1,
                InitialDirectory = initialdir,
                Multiselect = false,
                Title = string.IsNullOrWhiteSpace(Title) ? Firmware.Caption_FirmwarePackage_Select : string.Format(Firmware.Caption_FirmwarePackage_SelectWithDevice, Title)
            };
            // FirmwarePackage changes only when the dialog returns true; cancelling keeps the
            // previous package.
            if (dialogservice.ShowOpenFileDialog(options))
                FirmwarePackage = options.FileName;
        }
        catch (Exception ex)
        {
            // Any failure while building the options or showing the dialog is logged and shown in
            // an error dialog rather than thrown.
            Log.Error(ex.GetType().Name + ": " + ex.Message);
            await dialogservice.ShowErrorDialogAsync(Common.Error, Firmware.Error_FirmwarePackage_Select);
        }
    }

    protected override string GetDeviceTitle()
    {
        // SerialPortId fills the placeholder in the title resource.
        return string.Format(Firmware.Title_Edlt_Normal, SerialPortId);
    }

    private Process GetDfuProcess(EdltUpgradeArgs args)
    {
        if (args is null)
            throw new ArgumentNullException(nameof(args));
        Log.Debug("DfuProgApplication = " + args.DfuProgApplication);
        // A missing tool throws FirmwareUpgradeException; UpgradeDeviceAsync reports it as Failed
        // with this message.
        if (!File.Exists(args.DfuProgApplication))
            throw new FirmwareUpgradeException("The DFU application \"" + args.DfuProgApplication +
                                               "\" could not be found at the specified location");
        // Output and error are redirected, and no window or shell is used, so the tool runs
        // hidden.
        var startinfo = new ProcessStartInfo
        {
            CreateNoWindow = true,
            FileName = args.DfuProgApplication,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            UseShellExecute = false
        };
        var process = new Process
        {
            StartInfo = startinfo
        };
        return process;
    }

    private string GetFirmwareVersionFromIdentificationData(IDictionary<string, string>? data)
    {
        if (data is null)
        {
            Log.Debug("data is null");
            return string.Empty;
        }

        var firmwareversion = string.Empty;
        // "Version" is preferred over "FW Version". With neither key the result is an empty
        // string, which then differs from any non-empty package version in DoFirmwareUpgrade.
        if (data.ContainsKey("Version"))
        {
            firmwareversion = data["Version"];
        }
        else if (data.ContainsKey("FW Version"))
        {
            firmwareversion = data["FW Version"];
        }
        Log.Debug("firmwareversion = " + firmwareversion);
        return firmwareversion;
    }

    private string GetMostRecentFirmwarePackage()
    {
        try
        {
            var firmwarepath = CommonData.EdltFirmwareDirectory;
            Log.Debug("firmwarepath = " + firmwarepath);
            // A missing folder and an empty folder both throw and are caught below, so the method
            // itself never throws and returns an empty string instead.
            if (!Directory.Exists(firmwarepath))
                throw new Exception("Firmware path \"" + firmwarepath + "\" does not exist");
            // Only files named eDLTFirmware_*.zip count. After sorting with NaturalStringComparer,
            // the last entry is returned.
            var packages = Directory.GetFiles(firmwarepath, "eDLTFirmware_*.zip");
            if (packages.Length == 0)
                throw new Exception("No firmware packages found in " + firmwarepath);
            Array.Sort(packages, new NaturalStringComparer());
            Log.Debug("Return value = " + packages[packages.Length - 1]);
            return packages[packages.Length - 1];
        }
        catch (Exception ex)
        {
            Log.Error(ex.GetType().Name + ": " + ex.Message);
            return string.Empty;
        }
    }
    private string GetPackageVersionFromPackageName(string packagename)
    {
        // For "eDLTFirmware_1.2.3.zip" the name without extension is "eDLTFirmware_1.2.3"; the
        // first "_" is at index 12, so the text from index 13 on, "1.2.3", is returned. Without an
        // underscore, IndexOf gives -1, the start becomes 0, and the whole name is returned. An
        // empty package name yields an empty string.
        var filename = Path.GetFileNameWithoutExtension(packagename);
        var backup = filename;
        var index = filename.IndexOf("_") + 1;
        filename = backup[index..^0];
        Log.Debug("filename = " + filename);
        return filename;
    }

    protected override string GetPid()
    {
        return "0501";
    }

    protected override string GetProductImage()
    {
        return Path.Combine(CommonData.CBusDeviceGraphicsDirectory, "5085EDLB-OM.jpg");
    }

    protected override IFirmwareSerialInterface GetSerialInterface()
    {
        // Returns the single instance created with this view model.
        return serialinterface;
    }

    private EdltUpgradeArgs GetUpgradeParameters()
    {
        // Without identification data there is no hardware version to work from, so the upgrade
        // stops here.
        if (DeviceIdentification is null)
        {
            Log.Debug("DeviceIdentification is null");
            throw new FirmwareUpgradeException("Missing device identification information");
        }
        var hwversion = string.Empty;
        if (DeviceIdentification.ContainsKey("HW Version"))
        {
            hwversion = DeviceIdentification["HW Version"];
        }

        var packageversion = GetPackageVersionFromPackageName(FirmwarePackage);
        // A package version listed in FontData1Versions skips the font step while ForceUpgrade is
        // off; with ForceUpgrade on, the font is always written.
        var skipfontdataupgrade = Array.IndexOf(EdltFirmwareSerialInterface.FontData1Versions, packageversion) > -1 && !ForceUpgrade;
        // PFunc turns stored bytes into the zip password in three steps: the bytes are read as
        // UTF-8 text, that text is Base64-decoded, and the decoded bytes are read as UTF-8 again.
        // UnzipPackage calls it with bytedata.
        var args = new EdltUpgradeArgs
        {
            DfuProgApplication = Path.Combine(CommonData.EdltFirmwareDirectory, "dfuprog.exe"),
            FirmwareArchive = FirmwarePackage,
            FirmwareVersion = CurrentFirmwareVersion,
            ForceFontDataUpgrade = ForceUpgrade,
            HardwareVersion = hwversion,
            PFunc = p => Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(p))),
            SerialPortId = SerialPortId,
            SkipFontDataUpgrade = skipfontdataupgrade,
            UpgradeFirmwareVersion = packageversion
        };
        // StellarisPCI writes at 0x2000 and both Tiva variants at 0x4000. Any other variant throws
        // here, before dfuprog is created or the device is touched.
        args.FirmwareAddress = args.Variant switch
        {
            EdltVariant.StellarisPCI => "0x2000",
            EdltVariant.TivaPCI => "0x4000",
            EdltVariant.TivaNCC => "0x4000",
            _ => throw new FirmwareUpgradeException($"Device variant {args.Variant} is not supported"),
        };
        return args;
    }

    protected override string GetVid()
    {
        return "166A";
    }

    public override void ReadIdentificationFromDevice()
    {
        // A null reply returns early, leaving CurrentFirmwareVersion and CurrentNccVersion at
        // their previous values.
        deviceidentification = SerialInterface.SendIdentifyCommand(SerialPortId);
        if (deviceidentification is null)
        {
            Log.Debug("deviceidentification is null");
            return;
        }
        // Uses the same key order as GetFirmwareVersionFromIdentificationData, but shows "N/A"
        // instead of an empty string when neither key exists.
        if (deviceidentification.ContainsKey("Version"))
        {
            CurrentFirmwareVersion = deviceidentification["Version"];
        }
        else if (deviceidentification.ContainsKey("FW Version"))
        {
            CurrentFirmwareVersion = deviceidentification["FW Version"];
        }
        else
        {
            CurrentFirmwareVersion = "N/A";
        }
        CurrentNccVersion = deviceidentification.ContainsKey("NCC Version") ? deviceidentification["NCC Version"] : "N/A";
        Log.Debug("CurrentFirmwareVersion = " + CurrentFirmwareVersion);
        Log.Debug("CurrentNccVersion = " + CurrentNccVersion);
    }

    private void ReportProgress(string message)
    {
        // Progress<string> calls this on the synchronization context captured when it was created
        // in UpgradeDeviceAsync, when one was present, so ProgressText is not set from the
        // thread-pool thread.
        ProgressText = message;
    }

    private void UnzipPackage(EdltUpgradeArgs args)
    {
        if (args == null)
        {
            Log.Debug("args is null");
            throw new ArgumentNullException(nameof(args));
        }

        if (string.IsNullOrWhiteSpace(args.FirmwareArchive))
        {
            Log.Debug("FirmwareArchive is null");
            throw new FirmwareUpgradeException("Missing firmware package file name");
        }

        if (!File.Exists(args.FirmwareArchive))
        {
            Log.Debug("FirmwareArchive does not exist");
            throw new FirmwareUpgradeException("Firmware package " + args.FirmwareArchive + " was not found");
        }

        if (args.PFunc == null)
        {
            Log.Debug("PFunc is null");
            throw new NullReferenceException("PFunc is null");
        }

        // The temp path is normalised and given a trailing separator so the StartsWith check below
        // compares against the whole folder name. Without the separator, a sibling folder whose
        // name merely begins with the temp folder's name would pass.
        var temppath = Path.GetTempPath();
        temppath = Path.GetFullPath(temppath);
        if (!Path.EndsInDirectorySeparator(temppath))
            temppath += Path.DirectorySeparatorChar;
        
        // The password is assigned from PFunc before any entry is enumerated.
        using var z = new ZipFile(args.FirmwareArchive)
        {
            Password = args.PFunc(bytedata)
        };
        foreach (var entry in z)
        {
            // An entry name such as "../x.bin" resolves outside the temp folder and is skipped
            // without extraction.
            var extractedfilename = Path.GetFullPath(Path.Combine(temppath, entry.FileName));
            if (!extractedfilename.StartsWith(temppath, StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn("Found file " + entry.FileName + " outside the extraction folder in firmware package - skipped");
                continue;
            }
            // Order matters: the main-image checks come before the font check, so a name
            // containing "main", "hwv1" and "font" counts as the Stellaris image. A later entry of
            // the same kind replaces the earlier path. Entries that match none of the checks are
            // logged and not extracted.
            if (entry.FileName.Contains("main") && entry.FileName.Contains("hwv1"))
                args.StellarisPCIFirmwareImage = extractedfilename;
            else if (entry.FileName.Contains("main") && entry.FileName.Contains("hwv2"))
                args.TivaPCIFirmwareImage = extractedfilename;
            else if (entry.FileName.Contains("main") && entry.FileName.Contains("hwv3"))
                args.TivaNCCFirmwareImage = extractedfilename;
            else if (entry.FileName.Contains("font"))
                args.FontData = extractedfilename;
            else
            {
                Log.Warn("Found unexpected file " + entry.FileName + " in firmware package - skipped");
                continue;
            }

            // Extracts under temppath, keeping the entry's relative path so the file lands at
            // extractedfilename; an existing file there is overwritten.
            entry.Extract(temppath, ExtractExistingFileAction.OverwriteSilently);
            Log.Debug("Extracted " + extractedfilename);
        }
    }

    public override async Task UpgradeDeviceAsync()
    {
        try
        {
            // IsExecuting is cleared in the finally block whatever the outcome.
            IsExecuting = true;
            Log.Info("Starting upgrade process for " + Title + "...");
            Progress = 0;
            ProgressMinimum = 0;
            ProgressMaximum = 100;
            var progress = new Progress<string>(ReportProgress);
            Result = null;
            // DoFirmwareUpgrade runs on the scheduler's thread pool rather than the caller's
            // thread. Any exception it throws is turned into a Failed result carrying the
            // exception message.
            await Observable.Start(async () =>
            {
                try
                {
                    Result = await DoFirmwareUpgrade(progress);
                }
                catch (Exception ex)
                {
                    Result = new FirmwareUpgradeResult(UpgradeResult.Failed, ex.Message);
                }
            }, schedulerservice.ThreadPool);
            // Supplies a Failed result when none has been set by the time the wait above
            // completes.
            if (Result is null)
                Result = new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Result_Failed_Unexpected);
            // Only Successful, RestartFailed and SuccessfulManualRebootRequired are logged at
            // Info; every other outcome is logged at Error.
            var resultloglevel = Result.Result is UpgradeResult.Successful or UpgradeResult.RestartFailed or UpgradeResult.SuccessfulManualRebootRequired ? NLog.LogLevel.Info : NLog.LogLevel.Error;
            // For example, result text "Write failed" with exit code 3 is logged as "Write failed
            // (Exit code: 3)".
            var resulttext = !Result.ExitCode.HasValue ? Result.ResultText : $"{Result.ResultText} (Exit code: {Result.ExitCode.Value})";
            Log.Log(resultloglevel, resulttext);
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

    protected override bool VerifyUpgradeUtilities()
    {
        try
        {
            // The checksums listed for EDLT are compared with the exe and dll files actually
            // present in the eDLT firmware folder. A missing list, an unreadable folder, or any
            // exception counts as failed verification.
            var checksumdata = ReadFirmwareDataFile("EDLT");
            if (checksumdata is null)
                return false;
            Log.Debug($"Read {checksumdata.Count} entries from the data file");
            var actualdata =
                ReadFirmwareFiles(CommonData.EdltFirmwareDirectory, "exe", "dll");
            if (actualdata is null)
                return false;
            Log.Debug($"Read {actualdata.Count} entries from the eDLT firmware folder");
            return CompareChecksumData(checksumdata, actualdata);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return false;
        }
    }

    /// <summary>
    /// Encoded bytes passed to PFunc in UnzipPackage to produce the archive password.
    /// </summary>
    private static readonly byte[] bytedata = Encoding.UTF8.GetBytes("REPLACE_WITH_BASE64_PACKAGE_PASSWORD");
}
