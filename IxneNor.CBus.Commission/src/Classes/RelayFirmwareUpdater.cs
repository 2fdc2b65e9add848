/*
 * Runs a relay-unit firmware upgrade in a fixed order: UpgradeFirmware records the blhost path,
 * checks that the program exists, unzips the password-protected package into the temp folder,
 * picks the image for ChannelCount, verifies its signature and hands the file to
 * WriteFirmwareImageToDevice. The args object carries the state between steps:
 * UnzipFirmwarePackage fills args.FirmwareImages, UpgradeFirmware reads it, and
 * DeleteTemporaryFiles removes its files afterwards. Writing first brings the unit into bootloader
 * mode, then runs blhost three times. Failures inside the steps travel as FirmwareUpgradeException
 * and end as a Failed result.
 */
namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using Ionic.Zip;
    using ReactiveUI;
    using IxneNor.CBus.Core.Exceptions;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Services;

    /// <summary>
    /// Updates a relay unit: unzips the package, checks the image of the unit's channel count
    /// against its signature and writes it to the unit with blhost.
    /// </summary>
    public class RelayFirmwareUpdater : BaseFirmwareUpdater
    {
        /// <summary>
        /// Bytes passed through args.PFunc; its return value becomes the zip password in
        /// UnzipFirmwarePackage.
        /// </summary>
        private static readonly byte[] bytedata = Encoding.UTF8.GetBytes("REPLACE_WITH_BASE64_PACKAGE_PASSWORD");
        /// <summary>
        /// Serial link used only to send a unit that is still in normal mode the bootloader
        /// command.
        /// </summary>
        private readonly IFirmwareSerialInterface _serialInterface = new DinOutputControlSerialInterface();
        private RelayChannelCount _channelCount;
        /// <summary>
        /// Set from the args at the start of each UpgradeFirmware; VerifyExternalFirmwareUtilities
        /// reads it, so it must be set before that check.
        /// </summary>
        private string _blHostApplication;

        public RelayFirmwareUpdater(IFirmwareService firmwareService) : base(firmwareService)
        {
        }

        /// <summary>
        /// Must be set before UpgradeFirmware, as it picks which entry of FirmwareImages is
        /// written.
        /// </summary>
        public RelayChannelCount ChannelCount
        {
            get => this._channelCount;
            set => this.RaiseAndSetIfChanged(ref this._channelCount, value);
        }

        public override FirmwareUpgradeResult UpgradeFirmware(IFirmwareUpgradeArgs upgradeArgs, IProgress<string> progress)
        {
            // Only RelayUpgradeArgs are accepted; for any other type the cast fails before the
            // try, so no cleanup runs.
            var args = (RelayUpgradeArgs)upgradeArgs;
            this._blHostApplication = args.BlHostApplication;
            try
            {
                // A missing blhost is reported as FileNotFound, naming the path, before anything
                // is unzipped.
                if (!this.VerifyExternalFirmwareUtilities())
                    return new FirmwareUpgradeResult(UpgradeResult.FileNotFound, string.Format(Common.File_NotFound_Specific, args.BlHostApplication));

                this.UnzipFirmwarePackage(args);
                // A count with no matching .bin leaves Firmware null, which File.Exists reports as
                // missing, so a missing entry and a missing file both end as
                // IncompatibleFirmwarePackage.
                if (!args.FirmwareImages.TryGetValue(this.ChannelCount, out var image) || !File.Exists(image.Firmware))
                    return new FirmwareUpgradeResult(UpgradeResult.IncompatibleFirmwarePackage, this.ChannelCount.ToDisplayString());

                // The firmware is checked against its .sig file and the package's certificate; a
                // mismatch names the file as CorruptFirmwarePackage.
                if (!this.VerifyDigitalSignature(image.Firmware, image.FirmwareSignature, image.Certificate))
                    return new FirmwareUpgradeResult(UpgradeResult.CorruptFirmwarePackage, Path.GetFileName(image.Firmware));

                // The process is disposed when the try block ends, after the write.
                using var blhost = this.GetExternalProcess(args.BlHostApplication);
                // Progress receives only the file name; a null progress is allowed.
                progress?.Report(Path.GetFileName(image.Firmware));
                this.WriteFirmwareImageToDevice(blhost, image.Firmware, args);
                // Success carries the version parsed from the image file name.
                return new FirmwareUpgradeResult(UpgradeResult.Successful, Firmware.Progress_Common_SuccessfullyCompleted, null, image.FirmwareVersion.ToString(), null);
            }
            catch (FirmwareUpgradeException e)
            {
                // Covers a missing package, an unreadable version name and each failed device
                // step; the result keeps the exception's message and exit code.
                return new FirmwareUpgradeResult(UpgradeResult.Failed, e.Message, e.ExitCode);
            }
            finally
            {
                // Runs after every outcome of the try, including exceptions not caught here,
                // removing whatever was extracted.
                this.DeleteTemporaryFiles(args);
            }
        }

        protected override void DeleteTemporaryFiles(IFirmwareUpgradeArgs upgradeArgs)
        {
            // Walks every channel count's image, not only the one written, because the certificate
            // is recorded for all of them.
            foreach (var image in ((RelayUpgradeArgs)upgradeArgs).FirmwareImages.Values)
            {
                foreach (var file in new[] { image.Firmware, image.FirmwareSignature, image.Updater, image.UpdaterSignature, image.Certificate })
                {
                    // Paths never recorded are null and skipped, and so are files already gone.
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                        File.Delete(file);
                }
            }
        }

        protected override Version GetFirmwareVersionFromImageFilename(string filename)
        {
            // Example: RELDN8A-1.2.3.bin splits into RELDN8A and 1.2.3, so the version is 1.2.3; a
            // name with no dash throws.
            var parts = Path.GetFileNameWithoutExtension(filename).Split("-");
            if (parts.Length < 2)
                throw new FirmwareUpgradeException("Unable to determine version from filename");
            return new Version(parts[^1]);
        }

        protected override Version GetNccVersionFromUpdaterFilename(string filename)
        {
            // Needs at least four dash-separated parts and takes the second to last: a name
            // A-B-2.1-C gives 2.1.
            var parts = Path.GetFileNameWithoutExtension(filename).Split("-");
            if (parts.Length < 4)
                throw new FirmwareUpgradeException($"Invalid updater image name \"{Path.GetFileName(filename)}\"");
            return new Version(parts[^2]);
        }

        protected override void UnzipFirmwarePackage(IFirmwareUpgradeArgs upgradeArgs)
        {
            var args = (RelayUpgradeArgs)upgradeArgs;
            // The exception is caught in UpgradeFirmware and becomes a Failed result.
            if (!File.Exists(args.FirmwarePackage))
                throw new FirmwareUpgradeException(string.Format(Common.File_NotFound_Specific, args.FirmwarePackage), (int)UpgradeResult.FileNotFound, 0);

            // The full temp path is the base every entry's destination is compared with.
            var temppath = Path.GetFullPath(Path.GetTempPath());
            using var zipfile = new ZipFile(args.FirmwarePackage) { Password = args.PFunc(bytedata) };
            foreach (ZipEntry entry in zipfile)
            {
                // An entry whose resolved full path would fall outside the temp folder, for
                // example through .. segments, is neither recorded nor extracted.
                var destination = Path.GetFullPath(Path.Combine(temppath, entry.FileName));
                if (!destination.StartsWith(temppath, StringComparison.OrdinalIgnoreCase))
                    continue;

                var extension = Path.GetExtension(entry.FileName);
                // Each entry is tested against all three counts; the first pass also creates an
                // empty FirmwareImage per count, so after any non-empty package every count has an
                // entry.
                foreach (var count in new[] { RelayChannelCount.FourChannel, RelayChannelCount.EightChannel, RelayChannelCount.SixteenChannel })
                {
                    if (!args.FirmwareImages.TryGetValue(count, out var image))
                        args.FirmwareImages[count] = image = new FirmwareImage();

                    // The unit prefix is built from the first word of the count's display string:
                    // one starting with 16 gives RELDN16A, and a file must start with that prefix
                    // and a dash.
                    var unit = $"RELDN{count.ToDisplayString().Split(' ')[0]}A";
                    // Any .cer file becomes the certificate of all three counts; with several, the
                    // last one read wins.
                    if (extension.Contains("cer", StringComparison.OrdinalIgnoreCase))
                        image.Certificate = destination;
                    else if (entry.FileName.StartsWith(unit + "-", StringComparison.OrdinalIgnoreCase) && extension.Contains("bin"))
                    {
                        image.Firmware = destination;
                        // The version is parsed as the file is recorded, so a badly named image
                        // throws before that entry is extracted.
                        image.FirmwareVersion = this.GetFirmwareVersionFromImageFilename(destination);
                    }
                    else if (entry.FileName.StartsWith(unit + "-", StringComparison.OrdinalIgnoreCase) && extension.Contains("sig"))
                        image.FirmwareSignature = destination;
                }
                // Extraction comes after recording and overwrites a file of the same name left by
                // an earlier run.
                entry.Extract(temppath, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        protected override bool VerifyExternalFirmwareUtilities() => File.Exists(this._blHostApplication);

        protected override void WriteFirmwareImageToDevice(Process utility, string filename, IFirmwareUpgradeArgs upgradeArgs)
        {
            // blhost reaches the relay only in bootloader mode: a relay in normal mode is told to switch,
            // then the bootloader device is awaited, as the dimmer, key and DALI-2 updates do.
            if (this._firmwareService.IsDinOutputControlDeviceConnected())
            {
                try
                {
                    this._serialInterface.SendBootLoaderCommand(((RelayUpgradeArgs)upgradeArgs).SerialPortId);
                    this.WaitFor(2000);
                }
                catch (IOException ex)
                {
                    // A serial failure is only logged; the bootloader poll below still decides
                    // whether the upgrade goes on.
                    this.Log.Error($"{ex.GetType().Name} - {ex.Message}");
                }
            }

            var bootloader = this._firmwareService.IsNccBootloaderDeviceConnected();
            // One check before the loop plus up to eleven more, each after WaitFor(2000), so at
            // most eleven waits before giving up.
            for (var n = 0; !bootloader && n <= 10; n++)
            {
                this.WaitFor(2000);
                bootloader = this._firmwareService.IsNccBootloaderDeviceConnected();
            }

            if (!bootloader)
                throw new FirmwareUpgradeException(Firmware.Error_Common_EnterBootloaderMode, (int)UpgradeResult.SwitchModeFailed, 0);
            // Mode is recorded only once the bootloader device has been seen.
            this.Mode = FirmwareOperatingMode.BootLoader;

            // The three blhost calls run in order (erase, write, execute), each expecting
            // "success"; a false from RunProcess stops the upgrade with its own result code and
            // blhost's exit code, so no later step runs.
            if (!this.RunProcess(utility, "-t 30000 -u 0x15a2,0x0073 -- flash-erase-all-unsecure", "success"))
                throw new FirmwareUpgradeException(Firmware.Error_Common_MemoryErase, (int)UpgradeResult.MemoryEraseFailed, utility.ExitCode);
            // The file path is quoted so a temp path with spaces stays one argument.
            if (!this.RunProcess(utility, $"-t 15000 -u 0x15a2,0x0073 -- write-memory 0x00000000 \"{filename}\"", "success"))
                throw new FirmwareUpgradeException(Firmware.Error_Common_WriteFirmware, (int)UpgradeResult.WriteFileFailed, utility.ExitCode);
            // A failure of this last call is reported as RestartFailed.
            if (!this.RunProcess(utility, "-t 15000 -u 0x15a2,0x0073 -- execute 0x00000481 0 0x20005ffc", "success"))
                throw new FirmwareUpgradeException(Firmware.Error_Common_RestartDevice, (int)UpgradeResult.RestartFailed, utility.ExitCode);
        }
    }
}
