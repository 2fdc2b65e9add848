/*
 * Provides shared helpers for firmware updaters, whose concrete subclasses implement
 * UpgradeFirmware and the abstract unpacking, version-parsing, utility-checking and image-writing
 * hooks. It builds hidden external processes with redirected standard streams. It runs those
 * processes while logging their output, and judges success from the exit code and an optional
 * success text. It checks ECDSA signatures against a certificate. It builds lower-cased
 * filename-to-checksum maps, either from the firmware.dat list or by hashing a directory's files
 * with SHA-512, so that CompareChecksumData can match them. The firmware service passed to the
 * constructor stays in a protected field for subclasses, and WaitFor reuses one stopwatch that it
 * resets after every wait.
 */
namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using ReactiveUI;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Services;

    public abstract class BaseFirmwareUpdater : BaseModel, IFirmwareUpdater
    {
        public BaseFirmwareUpdater(IFirmwareService firmwareService)
        {
            // The service is stored as given, with no null check, in the protected field that
            // subclasses use.
            this._firmwareService = firmwareService;
        }

        #region IFirmwareUpdater Members     
        public FirmwareOperatingMode Mode
        {
            get => this._mode;
            // RaiseAndSetIfChanged stores the value and raises a change notification only when it
            // differs from the current mode, so setting the same mode again is silent.
            set => this.RaiseAndSetIfChanged(ref this._mode, value);
        }
        public abstract FirmwareUpgradeResult UpgradeFirmware(IFirmwareUpgradeArgs upgradeArgs, IProgress<string> progress);
        #endregion

        #region Protected Members
        protected IFirmwareService _firmwareService;
        private FirmwareOperatingMode _mode;
        private Stopwatch _watch;

        /// <summary>
        /// Hooks that each concrete updater must implement; nothing in this class calls them.
        /// </summary>
        protected abstract void DeleteTemporaryFiles(IFirmwareUpgradeArgs upgradeArgs);

        /// <summary>
        /// Returns true only when every entry in actual has a key in expected with the same
        /// checksum, compared ordinally and ignoring case. Keys in expected that have no entry in
        /// actual are never looked at, so an empty actual map returns true. Key lookup uses
        /// expected's own comparer, which is why the readers below lower-case their keys. Example:
        /// expected {a.bin: AB12, b.bin: 77} with actual {a.bin: ab12} gives true, while actual
        /// {c.bin: 01} gives false.
        /// </summary>
        protected bool CompareChecksumData(IDictionary<string, string> expected, IDictionary<string, string> actual)
        {
            if (expected == null)
            {
                this.Log.Debug("The expected checksum data is missing");
                return false;
            }

            if (actual == null)
            {
                this.Log.Debug("The actual checkum data is missing");
                return false;
            }
            foreach (var actualchecksumdata in actual.OrderBy(kvp => kvp.Key))
            {
                if (!expected.TryGetValue(actualchecksumdata.Key, out var expectedChecksum))
                    return false;

                if (!actualchecksumdata.Value.Equals(expectedChecksum, StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an unstarted process set up for a hidden, windowless run with standard input and
        /// output redirected. It returns null when the name is blank or no file exists at that
        /// path. RunProcess depends on UseShellExecute being false and on the output redirection
        /// set here.
        /// </summary>
        protected virtual Process GetExternalProcess(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                this.Log.Error("The filename of the external process is missing");
                return null;
            }
            this.Log.Debug("filename = " + filename);

            if (!File.Exists(filename))
            {
                this.Log.Error("The application \"" + filename + "\" could not be found");
                return null;
            }

            var startinfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = filename,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            var process = new Process
            {
                StartInfo = startinfo
            };

            return process;
        }

        /// <summary>
        /// Reads firmware.dat from the firmware directory and splits each non-blank line at its
        /// first '|' into a filename and a checksum, both lower-cased. It keeps the lines whose
        /// filename starts with prefix (ignoring case), or every line when prefix is blank.
        /// Example: with prefix "img", the line "IMG/A.BIN|Ab12" maps img/a.bin to ab12. A missing
        /// file returns null. So does any exception, including a non-blank line without '|' (the
        /// slice before it is out of range) or a filename listed twice (Dictionary.Add rejects it).
        /// </summary>
        protected virtual IDictionary<string, string> ReadFilesAndChecksumsFromDataFile(string prefix)
        {
            try
            {
                var filename = Path.Combine(CommonData.FirmwareDirectory, "firmware.dat");
                if (!File.Exists(filename))
                {
                    this.Log.Error("Data file \"" + filename + "\" does not exist");
                    return null;
                }

                var filelist = new Dictionary<string, string>();
                foreach (var line in File.ReadLines(filename))
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    var index = line.IndexOf('|');
                    var f = line[..index];
                    var c = line[(index + 1)..];

                    if (string.IsNullOrWhiteSpace(prefix) || f.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        filelist.Add(f.ToLowerInvariant(), c.ToLowerInvariant());
                    }
                }
                return filelist;
            }
            catch (Exception exception)
            {
                this.Log.Error(exception);
                return null;
            }
        }

        /// <summary>
        /// Hashes each file directly inside path, without subfolders, using SHA-512, and maps the
        /// file's lower-cased name relative to the firmware directory to the lower-case hex digest.
        /// A non-empty extensionFilter keeps only files whose extension, taken without its dot,
        /// matches an entry ignoring case; an empty filter keeps every file. Returns null on a
        /// blank path or on any exception, such as a missing or inaccessible folder, an unreadable
        /// file or a null filter.
        /// </summary>
        protected virtual IDictionary<string, string> ReadFilesAndChecksumsFromPath(string path, string[] extensionFilter)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                this.Log.Error("The path to read is missing");
                return null;
            }

            try
            {
                var filelist = new Dictionary<string, string>();
                EnumerationOptions enumerationOptions = new()
                {
                    IgnoreInaccessible = false,
                    MatchCasing = MatchCasing.CaseInsensitive,
                    MatchType = MatchType.Win32,
                    RecurseSubdirectories = false,
                    ReturnSpecialDirectories = false
                };
                var files = Directory.GetFiles(path, "*.*", enumerationOptions);
                foreach (var file in files)
                {
                    var extension = Path.GetExtension(file);
                    extension = extension.TrimStart('.');
                    if (extensionFilter.Any() && !extensionFilter.Contains(extension, StringComparer.OrdinalIgnoreCase))
                        continue;

                    var fullpath = file;
                    // The relative name comes from cutting the firmware directory's length off the
                    // front of the full path and dropping leading separators, so path is expected
                    // to lie inside CommonData.FirmwareDirectory. Example: firmware directory
                    // C:\Fw and file C:\Fw\Img\A.BIN give img\a.bin.
                    var filename = fullpath[CommonData.FirmwareDirectory.Length..].TrimStart(Path.DirectorySeparatorChar).ToLowerInvariant();
                    var hash = HashUtilities.ByteArrayToHexString(HashUtilities.GetSha512HashCodeForFile(file)).ToLowerInvariant();
                    filelist.Add(filename, hash);
                }

                return filelist;
            }
            catch (Exception exception)
            {
                this.Log.Error(exception);
                return null;
            }
        }

        /// <summary>
        /// Starts the process with the given arguments and logs each output line, skipping a line
        /// that repeats the previous one (compared ignoring case), then waits for exit. Returns
        /// true only when the exit code is 0 and, if successText is non-blank, some line contained
        /// that text ignoring case. Example: successText "Done", output Writing, Writing, Done and
        /// exit code 0 log Writing once and return true; the same output with exit code 1 returns
        /// false.
        /// </summary>
        protected virtual bool RunProcess(Process process, string arguments, string successText)
        {
            if (process == null)
            {
                throw new System.ArgumentNullException(nameof(process));
            }
            this.Log.Info("Executing " + Path.GetFileName(process.StartInfo.FileName));
            process.StartInfo.Arguments = arguments;
            this.Log.Debug("Command line = " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

            // With a success text, the run counts as failed until a matching line is seen; without
            // one, only the exit code decides.
            var errorfound = !string.IsNullOrWhiteSpace(successText);
            var previousline = string.Empty;
            // The output is read to its end before WaitForExit, so the child is not left blocked
            // on a full output pipe.
            process.Start();
            while (!process.StandardOutput.EndOfStream)
            {
                var currentline = process.StandardOutput.ReadLine();
                if (!currentline.Equals(previousline, StringComparison.OrdinalIgnoreCase))
                {
                    this.Log.Info(currentline);
                    previousline = currentline;
                }

                if (!string.IsNullOrWhiteSpace(successText) && currentline.Contains(successText, StringComparison.OrdinalIgnoreCase))
                {
                    errorfound = false;
                }
            }

            process.WaitForExit();
            
            return process.ExitCode == 0 && !errorfound;
        }

        /// <summary>
        /// Checks that signatureFilename holds an ECDSA signature over the SHA-256 hash of
        /// verifyFilename's bytes, using the public key of the certificate in certificateFilename.
        /// A blank or missing file name returns false before any file is read, and so does a
        /// certificate without an ECDSA key.
        /// </summary>
        protected virtual bool VerifyDigitalSignature(string verifyFilename, string signatureFilename, string certificateFilename)
        {
            if (string.IsNullOrWhiteSpace(verifyFilename))
            {
                this.Log.Error("The filename of the file to be verified is missing");
                return false;
            }

            if (string.IsNullOrWhiteSpace(signatureFilename))
            {
                this.Log.Error("The filename of the digital signature file is missing");
                return false;
            }

            if (string.IsNullOrWhiteSpace(certificateFilename))
            {
                this.Log.Error("The filename of the certificate file is missing");
                return false;
            }

            if (!File.Exists(verifyFilename))
            {
                this.Log.Error("File to be verified \"" + verifyFilename + "\" was not found");
                return false;
            }

            if (!File.Exists(signatureFilename))
            {
                this.Log.Error("Signature file \"" + signatureFilename + "\" was not found");
                return false;
            }

            if (!File.Exists(certificateFilename))
            {
                this.Log.Error("Certificate file \"" + certificateFilename + "\" was not found");
                return false;
            }

            this.Log.Info("Reading public key...");
            this.Log.Debug("Certificate = " + certificateFilename);
            // The certificate load and the file reads below sit outside any catch, so an
            // unreadable certificate or file throws to the caller instead of returning false.
            var cert2 = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificateFilename);
            var publicKey = cert2.GetECDsaPublicKey();
            try
            {
                if (publicKey == null)
                {
                    this.Log.Error("Certificate does not contain a public key");
                    return false;
                }
                this.Log.Info("Public key successfully read");

                this.Log.Info("Verifying signature...");
                this.Log.Debug("Reading file \"" + verifyFilename + "\"");
                var data = File.ReadAllBytes(verifyFilename);
                this.Log.Debug("Reading signature \"" + signatureFilename + "\"");
                var signature = File.ReadAllBytes(signatureFilename);
                this.Log.Debug("Attempting to verify signature as DER format");
                // The signature is tried first as a DER-encoded sequence and then as the
                // fixed-length concatenated form, so a signature in either encoding verifies
                // against the same key.
                var verify = publicKey.VerifyData(data, signature, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.DSASignatureFormat.Rfc3279DerSequence);
                if (!verify)
                {
                    this.Log.Debug("DER verification failed, attempting to verify signature as RAW format");
                    verify = publicKey.VerifyData(data, signature, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
                }
                if (!verify)
                {
                    this.Log.Error("The file failed signature verification");
                    return false;
                }

                this.Log.Info("File successfully verified");

                return true;
            }
            finally
            {
                // Disposes the key on every return and on any exception from the verification
                // steps.
                publicKey?.Dispose();
            }
        }

        /// <summary>
        /// Spins in a busy loop until the shared stopwatch passes the given number of milliseconds,
        /// holding the calling thread the whole time. It then resets the stopwatch, so the next
        /// call counts from zero again. Zero or negative values return almost at once.
        /// </summary>
        protected void WaitFor(int milliseconds)
        {
            if (this._watch == null)
                this._watch = new Stopwatch();

            this.Log.Debug($"Waiting for {milliseconds} milliseconds");
            this.Log.Debug($"Milliseconds before wait = {this._watch.ElapsedMilliseconds}");

            this._watch.Start();
            while (this._watch.ElapsedMilliseconds < milliseconds)
            { }

            this.Log.Debug($"Milliseconds after wait = {this._watch.ElapsedMilliseconds}");

            this._watch.Reset();
        }

        protected abstract Version GetFirmwareVersionFromImageFilename(string filename);
        protected abstract Version GetNccVersionFromUpdaterFilename(string filename);
        protected abstract void UnzipFirmwarePackage(IFirmwareUpgradeArgs upgradeArgs);
        protected abstract bool VerifyExternalFirmwareUtilities();
        protected abstract void WriteFirmwareImageToDevice(Process utility, string filename, IFirmwareUpgradeArgs upgradeArgs);
        #endregion
    }
}
