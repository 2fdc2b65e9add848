/*
 * Upgrades the firmware of a four- or eight-channel digital dimmer attached over USB, and
 * identifies the dimmer for the UI. UpgradeDeviceAsync runs DoFirmwareUpgrade on the scheduler's
 * thread pool, and that method works through a fixed sequence. It detects the device mode, checks
 * the helper utilities against stored checksums and unpacks the password-protected package into
 * the temp folder. It then picks an image by channel count and checks its ECDSA signatures. It
 * writes the updater with blhost, updates the NCC and each channel over serial, writes the
 * firmware and re-queries the device. OperatingMode, SerialPortId, ChannelCount and the serial
 * interface's ControlledItemCount are shared state that these steps read and overwrite as the
 * device reboots between modes. ReadIdentificationFromDevice must fill deviceidentification and
 * ChannelCount before ConfirmIdentificationDataForDevice or an upgrade can match the right image.
 */
using static Splat.DependencyResolverMixins;
using System.ComponentModel;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using IxneNor.CBus.Commission.Classes;
using Ionic.Zip;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public class DigitalDimmerFirmwareDeviceViewModel : BaseUpgradableFirmwareDeviceViewModel
{
    /// <summary>
    /// Backing field for ChannelCount. It stays Unknown until identify results are parsed, and it
    /// decides which firmware image is picked, the ControlledItemCount and the product picture.
    /// </summary>
    private DigitalDimmerChannelCount channelcount;
    /// <summary>
    /// One serial interface instance is used for every identify, status, NCC and channel command in
    /// this class, and GetSerialInterface hands out this same object.
    /// </summary>
    private readonly DigitalDimmerFirmwareSerialInterface serialinterface = new();
    /// <summary>
    /// The three services are resolved from the Splat locator when not passed in. The firmware and
    /// scheduler services are later dereferenced with the null-forgiving operator, so they must
    /// resolve before an upgrade runs.
    /// </summary>
    private readonly IDialogService? dialogservice;
    private readonly IFirmwareService? firmwareservice;
    private readonly ISchedulerService? schedulerservice;

    /// <summary>
    /// These bytes go through PFunc in UnzipPackage to become the zip password. PFunc reads them as
    /// UTF-8 text holding Base64, decodes that, and reads the result as UTF-8 again.
    /// </summary>
    private static readonly byte[] bytedata = Encoding.UTF8.GetBytes("PLACEHOLDER_BASE64_PASSWORD");

    /// <summary>
    /// An explicit argument takes precedence, and a null argument falls back to the Splat locator.
    /// The package is preselected as the newest one in the firmware folder, or an empty string when
    /// none is found.
    /// </summary>
    public DigitalDimmerFirmwareDeviceViewModel(IDialogService? dialog = null, IFirmwareService? firmware = null, ISchedulerService? scheduler = null)
    {
        Log.Trace("Entered constructor");

        dialogservice = dialog ?? Splat.Locator.Current.GetService<IDialogService>();
        firmwareservice = firmware ?? Splat.Locator.Current.GetService<IFirmwareService>();
        schedulerservice = scheduler ?? Splat.Locator.Current.GetService<ISchedulerService>();

        // A forced upgrade is not offered for this device type.
        IsForceUpgradeOptionSupported = false;

        FirmwarePackage = GetMostRecentFirmwarePackage();

        Log.Trace("Exited constructor");
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so services and the default package are in
    /// place before the port and description are stored.
    /// </summary>
    public DigitalDimmerFirmwareDeviceViewModel(string serialportid, string description) : this()
    {
        Log.Trace("Entered constructor(serialportid, description)");

        SerialPortId = serialportid;
        Description = description;

        Log.Trace("Exited constructor(serialportid, description)");
    }

    /// <summary>
    /// Setting a new count also raises Title so that bindings re-read the title whenever the
    /// channel count changes.
    /// </summary>
    public DigitalDimmerChannelCount ChannelCount
    {
        get => channelcount;
        set
        {
            this.RaiseAndSetIfChanged(ref channelcount, value);
            this.RaisePropertyChanged("Title");
        }
    }

    /// <summary>
    /// The decision comes from the stored deviceidentification that ReadIdentificationFromDevice
    /// filled, and actual is only checked for null. A "Built for" value needs at least three
    /// space-separated tokens, and its first token picks the count. For example, a value starting
    /// with "8" followed by two more tokens matches only when ChannelCount is EightChannel.
    /// </summary>
    protected override bool ConfirmIdentificationDataForDevice(IDictionary<string, string>? actual)
    {
        if (actual == null)
        {
            Log.Error("Parameter actual is null");

            return false;
        }

        if (deviceidentification.ContainsKey("Built for"))
        {
            string[] parts = deviceidentification["Built for"].Split(" ");

            if (parts.Length >= 3)
            {
                switch (parts[0])
                {
                    case "4":
                    {
                        Log.Debug("Attached device identified as a four channel dimmer");

                        return ChannelCount == DigitalDimmerChannelCount.FourChannel;
                    }

                    case "8":
                    {
                        Log.Debug("Attached device identified as an eight channel dimmer");

                        return ChannelCount == DigitalDimmerChannelCount.EightChannel;
                    }

                    default:
                    {
                        Log.Error("Channel count of the attached device could not be determined");

                        return false;
                    }
                }
            }
        }

        // Reached when there is no "Built for" key, as in updater mode, or when the value has
        // fewer than three tokens. The device is then treated as not matching.
        return false;
    }

    /// <summary>
    /// Removes every extracted file recorded for each channel entry. The certificate and updater
    /// files are shared by both entries, so the second pass finds them already gone and File.Exists
    /// skips them. A failure on one entry is logged and does not stop the other entry.
    /// </summary>
    private void DeleteTemporaryFiles(DigitalDimmerUpgradeArgs? args)
    {
        if (args == null)
        {
            Log.Debug("args is null, exiting");

            return;
        }

        if (args.FirmwareImages == null)
        {
            Log.Debug("FirmwareImages is null, exiting");

            return;
        }

        var channelcounts = args.FirmwareImages.Keys;

        foreach (var channelcount in channelcounts)
        {
            try
            {
                FirmwareImage firmwareimage = args.FirmwareImages[channelcount];

                if (File.Exists(firmwareimage.Firmware))
                {
                    Log.Debug($"Deleting temporary file {firmwareimage.Firmware}");

                    File.Delete(firmwareimage.Firmware);
                }

                if (File.Exists(firmwareimage.FirmwareSignature))
                {
                    Log.Debug($"Deleting temporary file {firmwareimage.FirmwareSignature}");

                    File.Delete(firmwareimage.FirmwareSignature);
                }

                if (File.Exists(firmwareimage.Updater))
                {
                    Log.Debug($"Deleting temporary file {firmwareimage.Updater}");

                    File.Delete(firmwareimage.Updater);
                }

                if (File.Exists(firmwareimage.UpdaterSignature))
                {
                    Log.Debug($"Deleting temporary file {firmwareimage.UpdaterSignature}");

                    File.Delete(firmwareimage.UpdaterSignature);
                }

                if (File.Exists(firmwareimage.Certificate))
                {
                    Log.Debug($"Deleting temporary file {firmwareimage.Certificate}");

                    File.Delete(firmwareimage.Certificate);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Expected failures come back as a FirmwareUpgradeResult. Exceptions from unpacking, name
    /// parsing or Version parsing propagate to UpgradeDeviceAsync, which turns them into a Failed
    /// result. Progress text is reported at each stage, and the device moves from its starting mode
    /// through bootloader and updater to normal.
    /// </summary>
    private async Task<FirmwareUpgradeResult> DoFirmwareUpgrade(IProgress<string> progress)
    {
        // STEP 1 - Check device connection and mode

        progress.Report(Firmware.Progress_Common_CheckingDevice);
        Log.Info(Firmware.Progress_Common_CheckingDevice);

        // A present serial device means normal or updater mode, told apart by the identify reply.
        // A present NCC bootloader device means bootloader mode. If neither is present there is
        // nothing to upgrade.
        if (firmwareservice!.IsDinOutputControlDeviceConnected())
        {
            if (string.IsNullOrWhiteSpace(SerialPortId))
            {
                Log.Info("Determining serial port number for device");

                // The port is looked up only when the view model was not created with one.
                SerialPortId = firmwareservice.GetDinOutputControlSerialPortId();

                Log.Info($"The serial port number is {SerialPortId}");
            }

            Log.Info("Determining current device mode...");

            var identifyresults = serialinterface!.SendIdentifyCommand(SerialPortId);

            if (identifyresults == null)
            {
                Log.Error("The device did not respond to the identify command");

                return new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Error_Common_DeviceConnection);
            }

            // Only the updater answers identify with a "Target Detected" key, so that key marks
            // updater mode.
            OperatingMode = identifyresults.ContainsKey("Target Detected") ? FirmwareOperatingMode.Updater : FirmwareOperatingMode.Normal;
        }
        else if (firmwareservice.IsNccBootloaderDeviceConnected())
        {
            OperatingMode = FirmwareOperatingMode.BootLoader;
        }
        else
        {
            return new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Error_Common_DeviceConnection);
        }

        Log.Info($"Found a dimmer device attached in {OperatingMode.ToString().ToUpper()} mode");

        // When the attached device fails the expected-device check, the method stops before
        // anything is unpacked or written.
        if (!AttachedDeviceMatchesExpected())
        {
            return new FirmwareUpgradeResult(UpgradeResult.IncompatibleDevice, Firmware.Error_Common_IncompatibleDevice);
        }

        // STEP 2 - Parameter determination, extraction and verification

        progress.Report(Firmware.Progress_Common_GatheringInfo);
        Log.Info(Firmware.Progress_Common_GatheringInfo);

        Log.Info("Getting parameters for update");

        // This throws FirmwareUpgradeException when the package file name does not split into
        // exactly three dash-separated parts.
        var args = GetUpgradeParameters();

        Log.Debug("Upgrade Parameters:");
        Log.Debug($"BlHostApplication = {args.BlHostApplication}");
        Log.Debug($"ChannelCount = {args.ChannelCount}");
        Log.Debug($"FirmwarePackage = {args.FirmwarePackage}");
        Log.Debug($"FirmwarePackageVersion = {args.FirmwarePackageVersion}");
        Log.Debug($"FirmwareVersion = {args.FirmwareVersion}");
        Log.Debug($"SerialPortId = {args.SerialPortId}");
        Log.Debug($"UpgradeVersion = {args.UpgradeVersion}");

        Log.Info("Setting controlled item count in serial interface");

        // The serial interface needs the item count before any channel command. An Unknown count
        // gives 0 here and may be replaced after the recheck further down.
        switch (ChannelCount)
        {
            case DigitalDimmerChannelCount.FourChannel:
                serialinterface!.ControlledItemCount = 4;
                break;

            case DigitalDimmerChannelCount.EightChannel:
                serialinterface!.ControlledItemCount = 8;
                break;

            default:
                serialinterface!.ControlledItemCount = 0;
                break;
        }

        Log.Debug($"{nameof(serialinterface.ControlledItemCount)} = {serialinterface.ControlledItemCount}");

        progress.Report(Firmware.Progress_Common_VerifyingUpdate);
        Log.Info(Firmware.Progress_Common_VerifyingUpdate);

        Log.Info("Verifying firmware utility integrity...");

        // The blhost tool and the other helper files are checked against stored checksums before
        // any of them is run or any package content is trusted.
        if (!VerifyUpgradeUtilities())
        {
            return new FirmwareUpgradeResult(UpgradeResult.ExternalProcessSecurityFailure, Firmware.Error_Common_SecurityVerificationFailure);
        }

        Log.Info("Firmware utilities successfully verified");

        progress.Report(Firmware.Progress_Common_PreparingUpdate);
        Log.Info(Firmware.Progress_Common_PreparingUpdate);
        Log.Info("Unpacking firmware package...");

        UnzipPackage(args);

        // Both the four- and eight-channel images must be complete even though only one is
        // flashed, because the channel count may be unknown until the updater is running. The
        // certificate is checked later in VerifyFirmwareSignature.
        bool packageok = args is { FirmwareImages: not null } &&
                         args.FirmwareImages.ContainsKey(DigitalDimmerChannelCount.FourChannel) &&
                         !string.IsNullOrEmpty(args.FirmwareImages[DigitalDimmerChannelCount.FourChannel].Firmware) &&
                         !string.IsNullOrEmpty(args.FirmwareImages[DigitalDimmerChannelCount.FourChannel].FirmwareSignature) &&
                         !string.IsNullOrEmpty(args.FirmwareImages[DigitalDimmerChannelCount.FourChannel].Updater) &&
                         !string.IsNullOrEmpty(args.FirmwareImages[DigitalDimmerChannelCount.FourChannel].UpdaterSignature) &&
                         args.FirmwareImages.ContainsKey(DigitalDimmerChannelCount.EightChannel) &&
                         !string.IsNullOrEmpty(args.FirmwareImages[DigitalDimmerChannelCount.EightChannel].Firmware) &&
                         !string.IsNullOrEmpty(args.FirmwareImages[DigitalDimmerChannelCount.EightChannel].FirmwareSignature) &&
                         !string.IsNullOrEmpty(args.FirmwareImages[DigitalDimmerChannelCount.EightChannel].Updater) &&
                         !string.IsNullOrEmpty(args.FirmwareImages[DigitalDimmerChannelCount.EightChannel].UpdaterSignature);

        if (!packageok)
        {
            return new FirmwareUpgradeResult(UpgradeResult.IncompatibleFirmwarePackage, Firmware.Error_Common_CorruptPackage);
        }

        Log.Info("Firmware package successfully unpacked");
        Log.Info("Selecting firmware image to apply...");

        bool recheckchannelcount = false;

        FirmwareImage? firmware;

        // The bootloader gives no identify reply, so the four-channel image is a provisional
        // choice. The count is re-read once the updater is running.
        if (OperatingMode == FirmwareOperatingMode.BootLoader)
        {
            Log.Info("Channel count of device is unknown due to starting in bootloader mode, defaulting to four channel");

            firmware = args.FirmwareImages[DigitalDimmerChannelCount.FourChannel];

            recheckchannelcount = true;
        }
        else
        {
            // This reads the channel count captured in args by GetUpgradeParameters, not the live
            // property.
            switch (args.ChannelCount)
            {
                case DigitalDimmerChannelCount.FourChannel:
                {
                    Log.Info("Selected four channel firmware image for device");

                    firmware = args.FirmwareImages[DigitalDimmerChannelCount.FourChannel];
                    break;
                }

                case DigitalDimmerChannelCount.EightChannel:
                {
                    Log.Info("Selected eight channel firmware image for device");

                    firmware = args.FirmwareImages[DigitalDimmerChannelCount.EightChannel];
                    break;
                }

                default:
                {
                    Log.Info("Unknown channel count for device, defaulting to four channel firmware image");

                    firmware = args.FirmwareImages[DigitalDimmerChannelCount.FourChannel];

                    recheckchannelcount = true;
                    break;
                }
            }
        }
        

        if (firmware == null)
        {
            Log.Error("No firmware package was selected");

            return new FirmwareUpgradeResult(UpgradeResult.IncompatibleFirmwarePackage, Firmware.Error_Common_CorruptPackage);
        }

        Log.Debug("Firmware image details:");
        Log.Debug($"Filename = {firmware.Firmware}");
        Log.Debug($"Version = {firmware.FirmwareVersion}");
        Log.Debug($"Updater = {firmware.Updater}");
        Log.Debug($"UpdaterVersion = {firmware.UpdaterVersion}");
        Log.Debug($"Signature = {firmware.FirmwareSignature}");

        Log.Info("Firmware image successfully selected");
        Log.Info("Preparing blhost process for communication with device...");

        // The process is only configured here and not started. RunProcess launches it once for
        // each blhost command, and it is disposed near the end.
        var blhost = GetBlProcess(args);

        if (blhost == null)
        {
            return new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Error_Common_ExternalProcess);
        }

        Log.Info("blhost process ready to communicate with device");

        // STEP 3 - Verify the update signature

        progress.Report(Firmware.Progress_Common_VerifyingUpdate);
        Log.Info(Firmware.Progress_Common_VerifyingUpdate);
        Log.Info("Verifying firmware signature...");

        // The firmware and the updater must both verify before anything is written, so a bad
        // package never reaches the device.
        if (!VerifyFirmwareSignature(firmware))
        {
            return new FirmwareUpgradeResult(UpgradeResult.ExpectedVersionMismatch, Firmware.Error_Common_SignatureVerificationFailure);
        }

        Log.Info("Firmware signature successfully verified");

        // STEP 4 - Write the updater to the device

        progress.Report(Firmware.Progress_Common_WritingUpdater);
        Log.Info(Firmware.Progress_Common_WritingUpdater);

        try
        {
            // The updater is flashed first, and the channel and NCC updates below talk to it.
            WriteFirmwareImageToDevice(blhost, firmware.Updater);
        }
        catch (FirmwareUpgradeException ex)
        {
            return new FirmwareUpgradeResult((UpgradeResult)ex.Result, ex.Message, ex.ExitCode);
        }

        Log.Info("Firmware updater successfully written to device");

        // The updater image is now running. Updater mode is recorded here, replacing the Normal
        // mode set at the end of WriteFirmwareImageToDevice.
        OperatingMode = FirmwareOperatingMode.Updater;

        Log.Info("Checking for re-connected serial device");

        if (!firmwareservice.IsDinOutputControlDeviceConnected())
        {
            return new FirmwareUpgradeResult(UpgradeResult.DeviceConnection, Firmware.Error_Common_EnterNormalMode);
        }

        Log.Info("Found serial device connected to the system");

        // Only runs when the image choice was provisional. The port may be new after the reboot,
        // and the updater now reports the true channel count.
        if (recheckchannelcount)
        {
            Log.Info("Device started in bootloader mode, determining serial port number for device...");

            SerialPortId = firmwareservice.GetDinOutputControlSerialPortId();

            args.SerialPortId = SerialPortId;

            Log.Info($"The serial port number is {SerialPortId}");

            Log.Info("Device started in bootloader mode, determining the number of channels on the device...");

            var identifyresults = serialinterface.SendIdentifyCommand(args.SerialPortId);

            if (identifyresults == null)
            {
                Log.Error("Failed to determine the number of channels on the device");

                return new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Result_Failed_NoCommandResponse);
            }

            if (identifyresults.ContainsKey("Target Detected"))
            {
                // The value is trimmed before splitting because its first token is the channel
                // count. Any token other than "4" or "8" clears the selection, and the upgrade
                // fails at the next check.
                string[] values = identifyresults["Target Detected"].TrimStart().Split(" ");

                switch (values[0])
                {
                    case "4":
                    {
                        Log.Info($"Detected four channel dimmer, using four channel firmware image for device");

                        firmware = args.FirmwareImages[DigitalDimmerChannelCount.FourChannel];

                        ChannelCount = DigitalDimmerChannelCount.FourChannel;

                        serialinterface.ControlledItemCount = 4;
                        break;
                    }

                    case "8":
                    {
                        Log.Info($"Detected eight channel dimmer, using eight channel firmware image for device");

                        firmware = args.FirmwareImages[DigitalDimmerChannelCount.EightChannel];

                        ChannelCount = DigitalDimmerChannelCount.EightChannel;

                        serialinterface.ControlledItemCount = 8;
                        break;
                    }

                    default:
                    {
                        firmware = null;
                        break;
                    }
                }
            }
        }

        if (firmware == null)
        {
            Log.Error("An appropriate firmware image for upload to the device was not selected");

            return new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Result_Failed_NoCommandResponse);
        }

        progress.Report(Firmware.Progress_NCC_Check);
        Log.Info($"Reading NCC version from device...");

        // This one status reply supplies both the NCC version and the per-channel versions used
        // below.
        var status = serialinterface.SendDeviceStatusCommand(args.SerialPortId);

        if (status == null)
        {
            Log.Error("Failed to read channel status information from device");

            return new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Result_Failed_NoCommandResponse);
        }

        Log.Info("NCC version successfully read from device");
        Log.Info("Checking NCC version from device...");

        if (status.ContainsKey("NCC"))
        {
            string statusversion = status["NCC"];

            // A leading "v" in either case is dropped, so "v1.2.3" becomes "1.2.3". A value with a
            // single component such as "1" makes the Version constructor throw, which aborts the
            // upgrade.
            var currentnccversion = new Version(statusversion.StartsWith("v", StringComparison.OrdinalIgnoreCase) ? statusversion[1..] : statusversion);

            Log.Info($"NCC version reported by device = {currentnccversion}");
            Log.Info($"NCC version reported by updater = {firmware.UpdaterNccVersion}");

            // For example, a device reporting 1.2 against an updater built with 1.3 gives a
            // negative comparison, so an NCC update is sent. A failed NCC update is only logged,
            // and the upgrade carries on.
            if (currentnccversion.CompareTo(firmware.UpdaterNccVersion) < 0)
            {
                progress.Report(Firmware.Progress_NCC_Update);
                Log.Info(Firmware.Progress_NCC_Update);

                bool nccok = serialinterface.SendNccUpdateCommand(args.SerialPortId);

                if (!nccok)
                {
                    Log.Error("NCC update failed");
                }
                else
                {
                    Log.Info("NCC update succeeded");
                }
            }
            else
            {
                Log.Info("NCC update is NOT required as the version on the device is the same or newer");
            }
        }
        else
        {
            Log.Info("Unable to determine NCC version on device");
        }

        // CHECK EACH CHANNEL FOR OLDER VERSIONS

        progress.Report(Firmware.Progress_Dimmer_UpdateChannels);
        Log.Info(Firmware.Progress_Dimmer_UpdateChannels);

        // Any value other than FourChannel, including Unknown, gives eight channels. Channels that
        // are absent from the status reply are skipped with a warning below.
        int channelsupperbound = args.ChannelCount == DigitalDimmerChannelCount.FourChannel ? 4 : 8;

        for (int i = 1; i <= channelsupperbound; i++)
        {
            // Channel keys in the status reply take the form "Ch 1" to "Ch 8", numbered from 1.
            string key = $"Ch {i}";

            if (!status.ContainsKey($"Ch {i}"))
            {
                Log.Warn($"Channel {i} version not found - CHANNEL UPDATE SKIPPED");

                continue;
            }

            progress.Report(string.Format(Firmware.Progress_Dimmer_UpdateChannel, i));
            Log.Info(string.Format(Firmware.Progress_Dimmer_UpdateChannel, i));

            string statusversion = status[key];

            if (statusversion.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                statusversion = statusversion[1..];
            }

            Log.Debug($"statusversion = {statusversion}");

            var channelversion = new Version(statusversion);

            Log.Info($"Dimmer core version reported by channel = {channelversion}");
            Log.Info($"Dimmer core version reported by updater = {firmware.UpdaterVersion}");

            // A channel is updated only when its core version is older than the updater's. Every
            // outcome of the command is just logged, and the loop always moves on to the next
            // channel. A 3000 ms pause follows each attempted update so the device can settle.
            if (channelversion.CompareTo(firmware.UpdaterVersion) < 0)
            {
                var response = serialinterface.SendControlledItemUpdateCommand(SerialPortId, i);

                switch (response)
                {
                    case DeviceResponse.Success:
                    {
                        Log.Info($"Channel {i} update succeeded");
                        break;
                    }

                    case DeviceResponse.TimedOut:
                    {
                        Log.Error($"Channel {i} update timed out waiting for a response");
                        break;
                    }

                    case DeviceResponse.SerialPortNotFound:
                    {
                        Log.Error($"Channel {i} update failed due to the serial port not being available");
                        break;
                    }

                    default:
                    {
                        Log.Error($"Channel {i} update failed");
                        break;
                    }
                }

                Log.Info("Waiting for device");

                WaitFor(3000);
            }
            else
            {
                Log.Info($"Channel {i} update is NOT required as the version on the device is the same or newer");
            }
        }

        // STEP 5 - Write the firmware to the device

        progress.Report(Firmware.Progress_Common_WritingFirmware);
        Log.Info(Firmware.Progress_Common_WritingFirmware);

        try
        {
            // The main firmware replaces the updater. WriteFirmwareImageToDevice again goes
            // through the bootloader and waits for the device to come back in normal mode.
            WriteFirmwareImageToDevice(blhost, firmware.Firmware);
        }
        catch (FirmwareUpgradeException ex)
        {
            return new FirmwareUpgradeResult((UpgradeResult)ex.Result, ex.Message, ex.ExitCode);
        }

        Log.Info("New firmware successfully written to device");
        Log.Info("Checking for re-connected serial device");

        if (!firmwareservice.IsDinOutputControlDeviceConnected())
        {
            return new FirmwareUpgradeResult(UpgradeResult.DeviceConnection, Firmware.Error_Common_EnterNormalMode);
        }

        Log.Info("Found serial device connected to the system");
        Log.Info("Querying device to confirm firmware version...");

        // The new firmware is running, so normal mode is recorded before the device is queried.
        OperatingMode = FirmwareOperatingMode.Normal;

        var identifyresults2 = serialinterface.SendIdentifyCommand(args.SerialPortId);

        if (identifyresults2 != null)
        {
            // A missing key is shown as "N/A" rather than failing an upgrade that has already been
            // written.
            CurrentFirmwareVersion = identifyresults2.ContainsKey("Firmware") ? identifyresults2["Firmware"] : "N/A";

            CurrentNccVersion = identifyresults2.ContainsKey("NCC") ? identifyresults2["NCC"] : "N/A";

            Log.Info($"Firmware version reported by device = {CurrentFirmwareVersion}");
            Log.Info($"NCC version reported by device = {CurrentNccVersion}");
            Log.Info("Device successfully queried");
        }
        else
        {
            Log.Error("Device failed to respond to identify query");
        }

        Log.Info("Querying device to check for configuration mismatch...");

        bool configmismatch = false;

        var status2 = serialinterface.SendDeviceStatusCommand(args.SerialPortId);

        if (status2 != null)
        {
            // A "Y" in either case for the EEPROM mismatch key means the stored configuration no
            // longer matches the new firmware. A missing key or a failed query leaves this false.
            configmismatch = status2.ContainsKey("EEPROM Version Mismatch") && status2["EEPROM Version Mismatch"].Equals("Y", StringComparison.OrdinalIgnoreCase);

            Log.Info($"Configuration mismatch reported by device = {configmismatch}");
            Log.Info("Device successfully queried");
        }
        else
        {
            Log.Error("Device failed to respond to status query");
        }

        // STEP 6 - Clean up temporary files

        progress.Report(Firmware.Progress_Common_TidyingUp);
        Log.Info(Firmware.Progress_Common_TidyingUp);
        Log.Info("Disposing of blhost process");

        blhost?.Dispose();

        Log.Info("blhost process disposed");
        Log.Info("Deleting temporary files...");

        DeleteTemporaryFiles(args);

        Log.Info("Temporary files deleted");

        // Both paths report Successful. Only the text differs, asking for a configuration update
        // when a mismatch was reported.
        if (configmismatch)
        {
            Log.Debug($"Returning success result {UpgradeResult.Successful}");

            return new FirmwareUpgradeResult(UpgradeResult.Successful, Firmware.Progress_Common_ConfigUpdate);
        }

        Log.Debug($"Returning success result {UpgradeResult.Successful}");

        return new FirmwareUpgradeResult(UpgradeResult.Successful, Firmware.Progress_Common_SuccessfullyCompleted);
    }

    /// <summary>
    /// Throws ArgumentException outside the try block when no dialog service is available. Any
    /// failure inside the try is shown to the user as an error dialog instead of being thrown.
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

            // The dialog opens in the folder of the current package, or in the default dimmer
            // firmware folder when no package is chosen. It falls back to the drive root when that
            // folder is missing.
            string initialdir = string.IsNullOrWhiteSpace(FirmwarePackage) ? CommonData.DigitalDimmerFirmwareDirectory : Path.GetDirectoryName(FirmwarePackage)!;

            if (!Directory.Exists(initialdir))
            {
                initialdir = "C:\\";
            }

            FileDialogOptions options = new()
            {
                FileName = FirmwarePackage,
                Filter = @"Firmware packages (*.zip)|*.zip|All files (*.*)|*.*",
                FilterIndex = 1,
                InitialDirectory = initialdir,
                Multiselect = false,
                Title = string.IsNullOrWhiteSpace(Title) ? Firmware.Caption_FirmwarePackage_Select : string.Format(Firmware.Caption_FirmwarePackage_SelectWithDevice, Title)
            };

            // FirmwarePackage changes only when the user confirms the dialog, and cancelling keeps
            // the previous package.
            if (dialogservice.ShowOpenFileDialog(options))
            {
                FirmwarePackage = options.FileName;
            }
        }
        catch (Exception ex)
        {
            Log.Error($"{ex.GetType().Name}: {ex.Message}");

            await dialogservice.ShowErrorDialogAsync(Common.Error, Firmware.Error_FirmwarePackage_Select, null);
        }
    }

    /// <summary>
    /// Returns a configured but unstarted blhost process with hidden window and redirected standard
    /// input and output. It returns null when args is null or the executable is missing, and the
    /// caller owns and disposes the process.
    /// </summary>
    private Process? GetBlProcess(DigitalDimmerUpgradeArgs? args)
    {
        if (args == null)
        {
            Log.Error("args object is null");

            return null;
        }

        Log.Debug($"BlHostApplication = {args.BlHostApplication}");

        if (!File.Exists(args.BlHostApplication))
        {
            Log.Error($"The application \"{args.BlHostApplication}\" could not be found");

            return null;
        }

        ProcessStartInfo psi = new()
        {
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = args.BlHostApplication,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
        };

        Process process = new()
        {
            StartInfo = psi
        };

        return process;
    }

    /// <summary>
    /// In updater mode the port is prefixed as "COM3 - " when it is known and left out otherwise.
    /// Normal mode always includes the port.
    /// </summary>
    protected override string GetDeviceTitle()
    {
        return OperatingMode switch
        {
            FirmwareOperatingMode.Normal => string.Format(Firmware.Title_DigitalDimmer_Normal, SerialPortId),
            FirmwareOperatingMode.BootLoader => Firmware.Title_DigitalDimmer_BootLoader,
            FirmwareOperatingMode.Updater => string.Format(Firmware.Title_DigitalDimmer_Updater, string.IsNullOrWhiteSpace(SerialPortId) ? string.Empty : $"{SerialPortId} - "),
            _ => Firmware.Title_DigitalDimmer_Unknown,
        };
    }

    /// <summary>
    /// The version is the last dash-separated part of the name without its final extension. For
    /// example, "A-B-1.2.3.bin" becomes "A-B-1.2.3", which yields 1.2.3. A name without a dash
    /// throws FirmwareUpgradeException.
    /// </summary>
    private Version GetImageVersionFromFilename(string filename)
    {
        string fname = Path.GetFileNameWithoutExtension(filename);

        string[] parts = fname.Split("-");

        if (parts.Length < 2)
        {
            throw new FirmwareUpgradeException("Unable to determine version from filename");
        }

        Log.Debug($"Return value = {parts[^1]}");

        return new Version(parts[^1]);
    }

    /// <summary>
    /// Picks the last package after a natural sort, so "…-10.zip" sorts after "…-9.zip" and counts
    /// as newer. A missing folder, no matching files or any other error is logged and gives an
    /// empty string.
    /// </summary>
    private string GetMostRecentFirmwarePackage()
    {
        try
        {
            string firmwarepath = CommonData.DigitalDimmerFirmwareDirectory;

            Log.Debug($"firmwarepath = {firmwarepath}");

            if (!Directory.Exists(firmwarepath))
            {
                throw new Exception($"Firmware path \"{firmwarepath}\" does not exist");
            }

            var files = Directory.GetFiles(firmwarepath, "DIMDDx-Firmware-*.zip");

            if (files.Length == 0)
            {
                throw new Exception($"No firmware packages found in \"{firmwarepath}\"");
            }

            // A plain ordinal sort would put "10" before "9", so the natural comparer is needed to
            // find the newest version.
            Array.Sort(files, new Core.Classes.NaturalStringComparer());

            Log.Debug($"Return value = {files[^1]}");

            return files[^1];
        }
        catch (Exception ex)
        {
            Log.Error($"{ex.GetType().Name}: {ex.Message}");

            return string.Empty;
        }
    }

    /// <summary>
    /// The NCC version is the second-to-last dash part of an updater name with at least four parts.
    /// For example, "P-Q-1.0-2.3.bin" gives NCC 1.0, while GetUpdaterVersionFromFilename takes 2.3
    /// from the same name.
    /// </summary>
    private Version GetNccVersionFromUpdaterFilename(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            throw new FirmwareUpgradeException($"Invalid updater image name \"{Path.GetFileName(filename)}\"");
        }

        string fname = Path.GetFileNameWithoutExtension(filename);

        string[] parts = fname.Split("-");

        if (parts.Length < 4)
        {
            throw new FirmwareUpgradeException($"Invalid updater image name \"{Path.GetFileName(filename)}\"");
        }

        Log.Debug($"Return value = {parts[^2]}");

        return new Version(parts[^2]);
    }

    /// <summary>
    /// The name must split into exactly three dash parts, and the third is returned as text. For
    /// example, "DIMDDx-Firmware-1.4.0.zip" gives "1.4.0". A version that itself contains a dash
    /// fails this check.
    /// </summary>
    private string GetPackageVersionFromPackageName(string packagename)
    {
        if (string.IsNullOrWhiteSpace(packagename))
        {
            throw new FirmwareUpgradeException($"Invalid firmware package name \"{Path.GetFileName(packagename)}\"");
        }

        string fname = Path.GetFileNameWithoutExtension(packagename);

        string[] parts = fname.Split('-');

        if (parts.Length != 3)
        {
            throw new FirmwareUpgradeException($"Invalid firmware package name \"{Path.GetFileName(fname)}\"");
        }

        Log.Debug($"Return value = {parts[^1]}");

        return parts[^1];
    }

    /// <summary>
    /// Only normal and bootloader modes have a product id. Updater or unknown mode throws, so
    /// callers must have set OperatingMode first.
    /// </summary>
    protected override string GetPid()
    {
        Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");

        return OperatingMode switch
        {
            FirmwareOperatingMode.Normal => "0402",
            FirmwareOperatingMode.BootLoader => "0073",
            _ => throw new Exception($"Invalid operating mode ({OperatingMode})"),
        };
    }

    /// <summary>
    /// Only a confirmed four-channel device gets the four-channel picture. Eight-channel and
    /// Unknown both get the other picture.
    /// </summary>
    protected override string GetProductImage()
    {
        if (ChannelCount == DigitalDimmerChannelCount.FourChannel)
        {
            return Path.Combine(CommonData.CBusDeviceGraphicsDirectory, "5504D2D.png");
        }

        return Path.Combine(CommonData.CBusDeviceGraphicsDirectory, "5508D1D.png");
    }

    protected override IFirmwareSerialInterface GetSerialInterface()
    {
        return serialinterface!;
    }

    /// <summary>
    /// The updater version is the last dash part of a name with at least four parts. An empty name,
    /// or a name with fewer parts, throws FirmwareUpgradeException.
    /// </summary>
    private Version GetUpdaterVersionFromFilename(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            throw new FirmwareUpgradeException($"Invalid updater image name \"{Path.GetFileName(filename)}\"");
        }

        string fname = Path.GetFileNameWithoutExtension(filename);

        string[] parts = fname.Split("-");

        if (parts.Length < 4)
        {
            throw new FirmwareUpgradeException($"Invalid updater image name \"{Path.GetFileName(filename)}\"");
        }

        Log.Debug($"Return value = {parts[^1]}");

        return new Version(parts[^1]);
    }

    /// <summary>
    /// Captures the current view model state so that later steps work from one snapshot.
    /// UpgradeVersion and FirmwarePackageVersion both come from the package name. PFunc turns the
    /// stored password bytes into the zip password for UnzipPackage.
    /// </summary>
    private DigitalDimmerUpgradeArgs GetUpgradeParameters()
    {
        string packageversion = GetPackageVersionFromPackageName(FirmwarePackage);

        DigitalDimmerUpgradeArgs result = new()
        {
            BlHostApplication = Path.Combine(CommonData.DigitalDimmerFirmwareDirectory, "blhost.exe"),
            ChannelCount = ChannelCount,
            FirmwarePackage = FirmwarePackage,
            FirmwarePackageVersion = GetPackageVersionFromPackageName(FirmwarePackage),
            FirmwareVersion = CurrentFirmwareVersion,
            PFunc = p => Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(p))),
            SerialPortId = SerialPortId,
            UpgradeVersion = packageversion
        };

        return result;
    }

    /// <summary>
    /// Pairs with GetPid, and the bootloader pair matches the USB id that the blhost commands use.
    /// </summary>
    protected override string GetVid()
    {
        Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");

        return OperatingMode switch
        {
            FirmwareOperatingMode.Normal => "166A",
            FirmwareOperatingMode.BootLoader => "15A2",
            _ => throw new Exception($"Invalid operating mode ({OperatingMode})"),
        };
    }

    /// <summary>
    /// Fills deviceidentification, the version properties, the mode and the channel count from one
    /// identify reply. When there is no reply, all of them are left unchanged.
    /// </summary>
    public override void ReadIdentificationFromDevice()
    {
        Log.Info("Querying device for identification");

        deviceidentification = SerialInterface!.SendIdentifyCommand(SerialPortId);

        if (deviceidentification == null)
        {
            Log.Error("Device identification returned no results");

            return;
        }

        Log.Info("Device responded to identification request");

        CurrentFirmwareVersion = deviceidentification.ContainsKey("Firmware") ? deviceidentification["Firmware"] : "N/A";

        CurrentNccVersion = deviceidentification.ContainsKey("NCC") ? deviceidentification["NCC"] : "N/A";

        // SET "CHANNELCOUNT"

        ChannelCount = DigitalDimmerChannelCount.Unknown;

        if (deviceidentification.ContainsKey("Built for"))
        {
            OperatingMode = FirmwareOperatingMode.Normal;

            string[] parts = deviceidentification["Built for"].Split(" ");

            if (parts.Length >= 3)
            {
                switch (parts[0])
                {
                    case "4":
                    {
                        ChannelCount = DigitalDimmerChannelCount.FourChannel;
                        break;
                    }

                    case "8":
                    {
                        ChannelCount = DigitalDimmerChannelCount.EightChannel;
                        break;
                    }

                    default:
                    {
                        ChannelCount = DigitalDimmerChannelCount.Unknown;
                        break;
                    }
                }
            }
        }
        else if (deviceidentification.ContainsKey("Target Detected"))
        {
            OperatingMode = FirmwareOperatingMode.Updater;

            string[] parts = deviceidentification["Target Detected"].Split(" ");

            if (parts.Length >= 3)
            {
                switch (parts[0])
                {
                    case "4":
                    {
                        ChannelCount = DigitalDimmerChannelCount.FourChannel;
                        break;
                    }

                    case "8":
                    {
                        ChannelCount = DigitalDimmerChannelCount.EightChannel;
                        break;
                    }

                    default:
                    {
                        ChannelCount = DigitalDimmerChannelCount.Unknown;
                        break;
                    }
                }
            }
        }

        Log.Debug($"CurrentFirmwareVersion = {CurrentFirmwareVersion}");
        Log.Debug($"CurrentNccVersion = {CurrentNccVersion}");
        Log.Debug($"{nameof(ChannelCount)} = {ChannelCount}");
    }

    /// <summary>
    /// Progress&lt;string&gt; was created in UpgradeDeviceAsync. Calls from the worker thread are
    /// therefore posted to the context captured when it was created, and ProgressText is updated
    /// there.
    /// </summary>
    private void ReportProgress(string message)
    {
        ProgressText = message;
    }

    /// <summary>
    /// The ids are matched with Contains, so a longer device id string such as one holding
    /// "VID_166A" still matches. Any other combination, including updater ids, leaves OperatingMode
    /// unchanged.
    /// </summary>
    public void UpdateMode(string? vid, string? pid)
    {
        if (string.IsNullOrWhiteSpace(vid))
        {
            Log.Debug("Parameter vid was null");

            return;
        }

        if (string.IsNullOrWhiteSpace(vid) || string.IsNullOrWhiteSpace(pid))
        {
            Log.Debug("Parameter pid was null");

            return;
        }

        Log.Debug($"vid = {vid}");
        Log.Debug($"pid = {pid}");

        if (vid.Contains("166A") && pid.Contains("0402"))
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
    /// Extracts known entries of the package into the system temp folder and records their paths
    /// and versions in args.FirmwareImages, which must already exist. Certificate and updater files
    /// are shared by both channel entries, while DIMDD4 and DIMDD8 files belong to one entry each.
    /// Missing arguments, or a file name whose version cannot be parsed, throw.
    /// </summary>
    private void UnzipPackage(DigitalDimmerUpgradeArgs? args)
    {
        if (args == null)
        {
            Log.Debug("args is null");

            throw new ArgumentNullException(nameof(args));
        }

        if (string.IsNullOrWhiteSpace(args.FirmwarePackage))
        {
            Log.Debug("FirmwarePackage is null");

            throw new FirmwareUpgradeException(Common.File_NotFound_Generic);
        }

        if (!File.Exists(args.FirmwarePackage))
        {
            Log.Debug("FirmwarePackage does not exist");

            throw new FirmwareUpgradeException(string.Format(Common.File_NotFound_Specific, args.FirmwarePackage), 6, 0);
        }

        if (args.PFunc == null)
        {
            Log.Debug("PFunc is null");

            throw new FirmwareUpgradeException("PFunc is null");
        }

        string temppath = Path.GetTempPath();

        // A full, normalised temp path is needed so that the prefix test in IsPathWithinDirectory
        // compares like with like.
        temppath = Path.GetFullPath(temppath);

        int extractedcount = 0;

        // Creates a channel entry on first use, so files can arrive in any order within the zip.
        FirmwareImage GetOrAddImage(DigitalDimmerChannelCount count)
        {
            if (!args.FirmwareImages.ContainsKey(count))
            {
                args.FirmwareImages.Add(count, new FirmwareImage());
            }

            return args.FirmwareImages[count];
        }

        ZipFile zipfile = new(args.FirmwarePackage)
        {
            Password = args.PFunc(bytedata)
        };

        using (zipfile)
        {
            foreach (ZipEntry entry in zipfile)
            {
                // The entry name is combined and resolved first. For example, an entry named
                // "../x.bin" resolves outside the temp folder and is skipped rather than
                // extracted.
                string destination = Path.GetFullPath(Path.Combine(temppath, entry.FileName));

                if (!IsPathWithinDirectory(destination, temppath))
                {
                    Log.Warn($"Found file \"{entry.FileName}\" outside the extraction folder in firmware package - skipped");

                    continue;
                }

                string extension = Path.GetExtension(entry.FileName);

                // The branches are tested in order and the extension is matched with Contains. A
                // certificate wins first, and an updater name is checked before the DIMDD4 and
                // DIMDD8 names. Anything unmatched is skipped and not extracted.
                if (extension.Contains("cer", StringComparison.OrdinalIgnoreCase))
                {
                    GetOrAddImage(DigitalDimmerChannelCount.FourChannel).Certificate = destination;
                    GetOrAddImage(DigitalDimmerChannelCount.EightChannel).Certificate = destination;
                }
                else if (entry.FileName.Contains("Dimmer-Updater") && extension.Contains("bin"))
                {
                    // Both versions come from the same file name, and a malformed name throws and
                    // aborts the whole unpack.
                    Version updaterversion = GetUpdaterVersionFromFilename(entry.FileName);
                    Version nccversion = GetNccVersionFromUpdaterFilename(entry.FileName);

                    foreach (var count in new[] { DigitalDimmerChannelCount.FourChannel, DigitalDimmerChannelCount.EightChannel })
                    {
                        FirmwareImage image = GetOrAddImage(count);

                        image.Updater = destination;
                        image.UpdaterNccVersion = nccversion;
                        image.UpdaterVersion = updaterversion;
                    }
                }
                else if (entry.FileName.Contains("Dimmer-Updater") && extension.Contains("sig"))
                {
                    GetOrAddImage(DigitalDimmerChannelCount.FourChannel).UpdaterSignature = destination;
                    GetOrAddImage(DigitalDimmerChannelCount.EightChannel).UpdaterSignature = destination;
                }
                else if (entry.FileName.Contains("DIMDD4") && extension.Contains("bin"))
                {
                    FirmwareImage image = GetOrAddImage(DigitalDimmerChannelCount.FourChannel);

                    image.Firmware = destination;
                    // The version is parsed from the full destination path. Only the file name
                    // part is used for parsing, so this gives the same result as the entry name.
                    image.FirmwareVersion = GetImageVersionFromFilename(destination);
                }
                else if (entry.FileName.Contains("DIMDD4") && extension.Contains("sig"))
                {
                    GetOrAddImage(DigitalDimmerChannelCount.FourChannel).FirmwareSignature = destination;
                }
                else if (entry.FileName.Contains("DIMDD8") && extension.Contains("bin"))
                {
                    FirmwareImage image = GetOrAddImage(DigitalDimmerChannelCount.EightChannel);

                    image.Firmware = destination;
                    image.FirmwareVersion = GetImageVersionFromFilename(destination);
                }
                else if (entry.FileName.Contains("DIMDD8") && extension.Contains("sig"))
                {
                    GetOrAddImage(DigitalDimmerChannelCount.EightChannel).FirmwareSignature = destination;
                }
                else
                {
                    Log.Warn($"Found unexpected file \"{entry.FileName}\" in firmware package - skipped");

                    continue;
                }

                // Extraction uses the same entry name that produced destination, so the file lands
                // at the recorded path. A file left from an earlier run is overwritten.
                entry.Extract(temppath, ExtractExistingFileAction.OverwriteSilently);

                Log.Debug($"Extracted {destination}");

                extractedcount++;
            }

            Log.Info($"Extracted {extractedcount} file{(extractedcount == 1 ? "" : "s")} from firmware package");
        }
    }

    /// <summary>
    /// The trailing separator stops a sibling such as "C:\Temp2\x" from passing as inside
    /// "C:\Temp". The comparison ignores case.
    /// </summary>
    private static bool IsPathWithinDirectory(string fullpath, string directory)
    {
        string basepath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(directory)) + Path.DirectorySeparatorChar;

        return fullpath.StartsWith(basepath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Holds IsExecuting true for the whole run and resets it in finally. The progress bar is reset
    /// to a 0 to 100 range, and the upgrade is started on the scheduler's thread pool so the UI
    /// stays responsive.
    /// </summary>
    public override async Task UpgradeDeviceAsync()
    {
        IsExecuting = true;

        Log.Info($"Starting upgrade process for {Title}...");

        try
        {
            Progress = 0;
            ProgressMinimum = 0;
            ProgressMaximum = 100;

            var progress = new Progress<string>(ReportProgress);

            // Cleared first so that a result from an earlier run is never reported for this one.
            Result = null;

            // Run the upgrade on a separate thread to keep the UI unfrozen.

            var sa = Observable.Start<Task>(async () =>
            {
                // Any exception from the upgrade becomes a Failed result carrying the exception
                // message, rather than escaping the worker.
                try
                {
                    Result = await DoFirmwareUpgrade(progress);

                    if (Result == null)
                    {
                        Log.Warn("Received a null result from firmware upgrade function");
                    }
                    else
                    {
                        Log.Debug($"(After Upgrade) Result = {Result.Result} - {Result.ResultText}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"{ex.GetType()}: {ex.Message}");

                    Result = new FirmwareUpgradeResult(UpgradeResult.Failed, ex.Message);
                }
            }, schedulerservice!.ThreadPool).GetAwaiter();

            await sa;

            if (Result == null)
            {
                Log.Warn("Result was null before coalescing check");
            }

            // A missing result is reported as an unexpected failure, so the logging below always
            // has a value.
            Result ??= new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Result_Failed_Unexpected);

            Log.Debug($"(After Coalescing) Result = {Result.Result} - {Result.ResultText}");

            var loglevel = Result.Result switch
            {
                UpgradeResult.Successful or UpgradeResult.Successful or UpgradeResult.Successful => LogLevel.Info,
                _ => NLog.LogLevel.Error,
            };

            // For example, a result text "Write failed" with exit code 3 is logged as "Write
            // failed (Exit code: 3)".
            string message = Result.ExitCode.HasValue ? $"{Result.ResultText} (Exit code: {Result.ExitCode.Value})" : Result.ResultText;

            Log.Log(loglevel, message);

            Log.Info($"Finished upgrade process for {Title}");
        }
        catch (Exception ex)
        {
            Log.Error($"Firmware update failed for {Title}. Reason: {ex.Message}");
        }
        finally
        {
            IsExecuting = false;
        }
    }

    /// <summary>
    /// All five files must exist before any cryptography runs. The ECDSA public key from the
    /// certificate checks SHA-256 signatures of the firmware and then the updater, and both must
    /// pass. Each signature is tried as DER first and then as fixed-width raw r and s. The key is
    /// disposed in finally on every return path after it is read.
    /// </summary>
    protected override bool VerifyFirmwareSignature(FirmwareImage? firmware)
    {
        if (firmware == null)
        {
            Log.Error("firmware object is null");

            return false;
        }

        if (!File.Exists(firmware.Firmware))
        {
            Log.Error($"Firmware file \"{firmware.Firmware}\" not found");

            return false;
        }

        if (!File.Exists(firmware.FirmwareSignature))
        {
            Log.Error($"Firmware signature file \"{firmware.FirmwareSignature}\" not found");

            return false;
        }

        if (!File.Exists(firmware.Updater))
        {
            Log.Error($"Updater file \"{firmware.Updater}\" not found");

            return false;
        }

        if (!File.Exists(firmware.UpdaterSignature))
        {
            Log.Error($"Updater signature file \"{firmware.UpdaterSignature}\" not found");

            return false;
        }

        if (!File.Exists(firmware.Certificate))
        {
            Log.Error($"Certificate file \"{firmware.Certificate}\" not found");

            return false;
        }

        Log.Info("Reading public key...");
        Log.Debug($"Certificate = {firmware.Certificate}");

        X509Certificate2 cert = new(firmware.Certificate);

        var pk = cert.GetECDsaPublicKey();

        try
        {
            if (pk == null)
            {
                Log.Error("Certificate does not contain a public key");

                return false;
            }

            Log.Info("Public key successfully read");
            Log.Info("Verifying firmware image signature...");
            Log.Debug($"Reading firmware image \"{firmware.Firmware}\"");

            byte[] firmwaredata = File.ReadAllBytes(firmware.Firmware);

            Log.Debug($"Reading firmware signature \"{firmware.FirmwareSignature}\"");

            byte[] firmwaresignature = File.ReadAllBytes(firmware.FirmwareSignature);

            Log.Debug("Attempting to verify signature as DER format");

            bool verified = pk.VerifyData(firmwaredata, firmwaresignature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);

            if (!verified)
            {
                Log.Debug("DER verification failed, attempting to verify signature as RAW format");

                verified = pk.VerifyData(firmwaredata, firmwaresignature, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
            }

            if (!verified)
            {
                Log.Error("Firmware image failed signature verification");

                return false;
            }

            Log.Info("Firmware image successfully verified");
            Log.Debug($"Reading updater image \"{firmware.Updater}\"");

            byte[] updaterdata = File.ReadAllBytes(firmware.Updater);

            Log.Debug($"Reading updater signature \"{firmware.UpdaterSignature}\"");

            byte[] updatersignature = File.ReadAllBytes(firmware.UpdaterSignature);

            Log.Debug("Attempting to verify signature as DER format");

            verified = pk.VerifyData(updaterdata, updatersignature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);

            if (!verified)
            {
                Log.Debug("DER verification failed, attempting to verify signature as RAW format");

                verified = pk.VerifyData(updaterdata, updatersignature, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
            }

            if (!verified)
            {
                Log.Error("Updater image failed signature verification");

                return false;
            }

            Log.Info("Updater image successfully verified");

            return true;
        }
        finally
        {
            pk?.Dispose();
        }
    }

    /// <summary>
    /// Compares checksums read from the data file for "DIMDD" against the exe, dll and bin files in
    /// the dimmer firmware folder. A missing data set or any exception gives false, which blocks
    /// the upgrade.
    /// </summary>
    protected override bool VerifyUpgradeUtilities()
    {
        try
        {
            var checksumdata = ReadFirmwareDataFile("DIMDD");

            if (checksumdata == null)
            {
                return false;
            }

            Log.Debug($"Read {checksumdata.Count} {(checksumdata.Count == 1 ? "entry" : "entries")} from the data file");

            var fileinfo = ReadFirmwareFiles(CommonData.DigitalDimmerFirmwareDirectory, "exe", "dll", "bin");

            if (fileinfo == null)
            {
                return false;
            }

            Log.Debug($"Read {fileinfo.Count} {(fileinfo.Count == 1 ? "entry" : "entries")} from the digital dimmer firmware folder");

            return CompareChecksumData(checksumdata, fileinfo);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
        
        return false;
    }

    /// <summary>
    /// Flashes one image through the bootloader and returns only once the device is back in normal
    /// mode. A missing or empty file, no bootloader, a failed blhost step or no normal device
    /// afterwards each throw FirmwareUpgradeException. The exception carries its own code and, for
    /// blhost steps, the process exit code.
    /// </summary>
    private void WriteFirmwareImageToDevice(Process blhost, string filename)
    {
        if (!File.Exists(filename))
        {
            Log.Error($"File \"{filename}\" not found");

            throw new FirmwareUpgradeException(string.Format(Common.File_NotFound_Specific, filename), 6, 0);
        }

        FileInfo fileinfo = new(filename);

        if (fileinfo.Length == 0)
        {
            Log.Error($"File \"{filename}\" is zero bytes in size");

            throw new FirmwareUpgradeException(string.Format(Common.File_ZeroSize_Specific, filename), 7, 0);
        }

        // If the device is in serial mode, it is asked to reboot into the bootloader. An
        // IOException from a port that drops during the reboot is only logged, because the polling
        // below decides the outcome.
        if (firmwareservice!.IsDinOutputControlDeviceConnected())
        {
            Log.Info("Putting device into bootloader mode");

            try
            {
                SerialInterface!.SendBootLoaderCommand(SerialPortId);

                WaitFor(2000);
            }
            catch (IOException ex)
            {
                Log.Error($"{ex.GetType().Name} - {ex.Message}");
            }
        }

        Log.Info("Looking for device in bootloader mode");

        bool connected = firmwareservice.IsNccBootloaderDeviceConnected();

        int count = 0;

        // Polls at most 11 more times at 2000 ms, about 22 seconds, before giving up on the
        // bootloader.
        while (!connected && count <= 10)
        {
            WaitFor(2000);

            count++;

            connected = firmwareservice.IsNccBootloaderDeviceConnected();
        }

        if (!connected)
        {
            Log.Error("Could not find device in bootloader mode");

            throw new FirmwareUpgradeException(Firmware.Error_Common_EnterBootloaderMode, 10, 0);
        }

        Log.Info("Found device in bootloader mode");

        OperatingMode = FirmwareOperatingMode.BootLoader;

        Log.Info("Erasing flash memory");

        // Each blhost step must report "success" before the next one runs. The erase gets a 30000
        // ms timeout and the later steps 15000 ms. The USB id matches the bootloader ids from
        // GetVid and GetPid.
        bool success = RunProcess(blhost, "-t 30000 -u 0x15a2,0x0073 -- flash-erase-all-unsecure", "success");

        if (!success)
        {
            Log.Error("Flash memory erasure failed");

            throw new FirmwareUpgradeException(Firmware.Error_Common_MemoryErase, 12, blhost.ExitCode);
        }

        Log.Info($"Writing file \"{filename}\" to device");

        success = RunProcess(blhost, $"-t 15000 -u 0x15a2,0x0073 -- write-memory 0x00000000 \"{filename}\"", "success");

        if (!success)
        {
            Log.Error("Write to device of file failed");

            throw new FirmwareUpgradeException(Firmware.Error_Common_WriteFirmware, 13, blhost.ExitCode);
        }

        Log.Info("Restarting device with new image");

        // Starts the new image so that the device leaves the bootloader.
        success = RunProcess(blhost, "-t 15000 -u 0x15a2,0x0073 -- execute 0x00000481 0 0x20005ffc", "success");

        if (!success)
        {
            Log.Error("Execute of image on device failed");

            throw new FirmwareUpgradeException(Firmware.Error_Common_RestartDevice, 17, blhost.ExitCode);
        }

        Log.Info("Looking for device in normal mode");

        connected = firmwareservice.IsDinOutputControlDeviceConnected();

        count = 0;

        // The normal-mode wait is longer, at most 31 more polls at 2000 ms, about 62 seconds,
        // since the device must boot the new image.
        while (!connected && count <= 30)
        {
            WaitFor(2000);

            count++;

            connected = firmwareservice.IsDinOutputControlDeviceConnected();
        }

        if (!connected)
        {
            Log.Error("Could not find device in serial mode");

            throw new FirmwareUpgradeException(Firmware.Error_Common_EnterNormalMode, 10, 0);
        }

        Log.Info("Found device in normal mode");

        OperatingMode = FirmwareOperatingMode.Normal;
    }
}
