using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using FluentValidation;
using FluentValidation.Results;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Commission.Classes;

namespace IxneNor.CBus.Commission.ViewModels
{
  /// <summary>
  /// A class representing the firmware programming functionality for a 5500RVF device
  /// </summary>
  public class RelayFirmwareDeviceViewModel : BaseUpgradableFirmwareDeviceViewModel
  {
    #region Private fields
    // Observable properties
    private RelayChannelCount _channelCount;
    // Class members
    private readonly IDialogService dialogservice;
    private readonly IFirmwareService firmwareservice;
    private readonly ISchedulerService schedulerservice;
    /// <summary>
    /// Created once per instance and handed out by GetSerialInterface, so every identification
    /// query goes through the same interface object.
    /// </summary>
    private readonly IFirmwareSerialInterface serialinterface = new DinOutputControlSerialInterface();
    #endregion
    #region Constructor
    /// <summary>
    /// Class default constructor
    /// </summary>
    public RelayFirmwareDeviceViewModel(
      IDialogService dialog = default,
      IFirmwareService firmware = default,
      ISchedulerService scheduler = default)
    {
      // Null arguments means the user is (presumably) using this class as the datacontext, and the service locator paradigm is to be used
      dialogservice = dialog ?? Locator.Current.GetService<IDialogService>();
      // A null argument falls back to the Splat locator. An injected service always takes
      // precedence.
      firmwareservice = firmware ?? Locator.Current.GetService<IFirmwareService>();
      schedulerservice = scheduler ?? Locator.Current.GetService<ISchedulerService>();
      // Do not support force upgrade in this class
      IsForceUpgradeOptionSupported = false;
      // Set the package property to the package with the highest version number found within the firmware directory
      FirmwarePackage = GetMostRecentFirmwarePackage();
      // An empty string here means no package was found. GetMostRecentFirmwarePackage turns every
      // failure into string.Empty, so construction never throws over a missing directory or
      // package.
      Log.Debug($"FirmwarePackage = {FirmwarePackage}");
    }
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    public RelayFirmwareDeviceViewModel(string serialportid, string description) : this()
    {
      SerialPortId = serialportid;
      Description = description;
    }
    #endregion
    #region Public properties
    /// <summary>
    /// Indicates the number of channels in the 5500RVF device
    /// </summary>
    public RelayChannelCount ChannelCount
    {
      get { return _channelCount; }
      set
      {
        // The Title notification is raised on every assignment, even when the value did not
        // change.
        _ = this.RaiseAndSetIfChanged(ref _channelCount, value);
        // Force a refresh of the title
        this.RaisePropertyChanged(nameof(Title));
      }
    }
    #endregion
    #region Non-public methods
    /// <summary>
    /// Compares key fields with the device identification fields to ensure they match
    /// </summary>
    protected override bool ConfirmIdentificationDataForDevice(IDictionary<string, string> actual)
    {
      // Check for null arguments
      if (actual == null)
      {
        Log.Error($"Parameter {nameof(actual)} is null");
        return false;
      }
      // Relay specific identification fields appear as "Built for" and "Target Detected"
      if (deviceidentification.ContainsKey("Built for"))
      {
        // The value needs at least three space-separated tokens, and only the first one is read.
        // For example, "16 a b" passes only when ChannelCount is already LargeRelay.
        var tokens = deviceidentification["Built for"].Split(" ");
        if (tokens.Length >= 3)
        {
          // Hard coding the controller variants for a faster response
          switch (tokens[0])
          {
            // The token must be exactly "4", "8" or "16". It is compared against the ChannelCount
            // set earlier by ReadIdentificationFromDevice.
            case "4":
              Log.Debug("Attached device identified as a 4 channel relay");
              return ChannelCount == RelayChannelCount.FourChannel;
            case "8":
              Log.Debug("Attached device identified as an 8 channel relay");
              return ChannelCount == RelayChannelCount.EightChannel;
            case "16":
              Log.Debug("Attached device identified as a 16 channel relay");
              return ChannelCount == RelayChannelCount.SixteenChannel;
            default:
              // Unknown DIN controller
              Log.Error("Channel count of the attached device could not be determined");
              return false;
          }
        }
      }
      // A missing "Built for" field, or fewer than three tokens, counts as a mismatch.
      return false;
    }
    /// <summary>
    /// Command to execute when the browse button is clicked to locate the firmware package
    /// </summary>
    protected override async Task ExecuteSelectFirmwarePackageAsync()
    {
      // This throws before IsSelected is touched, so the selection state stays as it was.
      if (dialogservice == default)
      {
        Log.Debug("dialogservice is null");
        throw new ArgumentException("Dialog service reference is null");
      }
      // Failures from here on are shown in an error dialog and not propagated to the caller.
      try
      {
        // Mark this option as selected
        IsSelected = true;
        // Configure the file dialog options
        var initialdir = string.IsNullOrWhiteSpace(FirmwarePackage) ?
          CommonData.RelayFirmwareDirectory : Path.GetDirectoryName(FirmwarePackage);
        // Check path validity
        if (!Directory.Exists(initialdir))
        {
          // Select the root directory if the path is invalid
          initialdir = @"C:\";
        }
        // FilterIndex is 1-based, so 1 preselects the zip filter.
        var options = new FileDialogOptions
        {
          FileName = FirmwarePackage,
          Filter = "Firmware packages (*.zip)|*.zip|All files (*.*)|*.*",
          FilterIndex = 1,
          InitialDirectory = initialdir,
          Multiselect = false,
          Title = string.IsNullOrWhiteSpace(Title) ?
          Firmware.Caption_FirmwarePackage_Select : string.Format(Firmware.Caption_FirmwarePackage_SelectWithDevice, Title)
        };
        // The dialog result is a nullable bool. Cancel or null leaves FirmwarePackage unchanged.
        if (dialogservice.ShowOpenFileDialog(options) == true)
        {
          // User clicked OK
          FirmwarePackage = options.FileName;
        }
      }
      catch (Exception e)
      {
        Log.Error($"{e.GetType().Name}: {e.Message}");
        await dialogservice.ShowErrorDialogAsync(Common.Error, Firmware.Error_FirmwarePackage_Select);
      }
    }
    /// <summary>
    /// Returns the device title for the current operating mode
    /// </summary>
    protected override string GetDeviceTitle()
    {
      // Upgradable adds a "port - " prefix only when a port id is set, so an empty id gives no
      // dangling separator.
      return OperatingMode switch
      {
        FirmwareOperatingMode.Normal => string.Format(Firmware.Title_Relay_Normal, SerialPortId),
        FirmwareOperatingMode.BootLoader => Firmware.Title_Relay_BootLoader,
        FirmwareOperatingMode.Updater => string.Format(Firmware.Title_Relay_Updater, string.IsNullOrWhiteSpace(SerialPortId) ? string.Empty : $"{SerialPortId} - "),
        _ => Firmware.Title_Relay_Unknown,
      };
    }
    /// <summary>
    /// Scans through the known firmware repository and finds the firmware package with the highest version number
    /// </summary>
    /// <returns>A string specifying the fully qualified path and filename of the package with the highest version number</returns>
    private string GetMostRecentFirmwarePackage()
    {
      try
      {
        // Look in the firmware installation base directory
        var firmwarepath = CommonData.RelayFirmwareDirectory;
        Log.Debug($"firmwarepath = {firmwarepath}");
        if (!Directory.Exists(firmwarepath))
        {
          // These exceptions are caught below and become an empty return value.
          throw new Exception($"Firmware path \"{firmwarepath}\" does not exist");
        }
        // Get an array of possible device firmware packages
        var files = Directory.GetFiles(firmwarepath, "RELDNxA-Firmware-*.zip");
        if (files.Length == 0)
        {
          throw new Exception($"No firmware packages found in \"{firmwarepath}\"");
        }
        // Sort the array
        Array.Sort(files, new NaturalStringComparer());
        // After sorting with NaturalStringComparer, the last element is taken as the newest
        // package.
        Log.Debug($"Return value = {files[files.Length - 1]}");
        return files[files.Length - 1];
      }
      catch (Exception e)
      {
        Log.Error($"{e.GetType().Name}: {e.Message}");
        return string.Empty;
      }
    }
    /// <summary>
    /// Extracts the firmware version from the package name
    /// This relies on a specific firmware package naming convention of name-version-platform.zip
    /// </summary>
    /// <param name="packagename">The firmware package name (or package path) with the standardised naming convention</param>
    /// <returns>A string containing the firmware version</returns>
    private string GetPackageVersionFromPackageName(string packagename)
    {
      // An empty or whitespace name throws FirmwareUpgradeException rather than returning an empty
      // version.
      if (string.IsNullOrWhiteSpace(packagename))
      {
        throw new FirmwareUpgradeException($"Invalid firmware package name \"{Path.GetFileName(packagename)}\"");
      }
      // Strip the file extension
      var file = Path.GetFileNameWithoutExtension(packagename);
      // Extract tokens from the package name
      string[] tokens = file.Split('-');
      // The name must split into exactly three dash-separated parts, and the third is returned.
      // "RELDNxA-Firmware-1.2.3.zip" gives "1.2.3". A version that itself contains a dash produces
      // four parts and throws.
      if (tokens.Length != 3)
      {
        throw new FirmwareUpgradeException($"Invalid firmware package name \"{Path.GetFileName(file)}\"");
      }
      Log.Debug($"Return value = {tokens[tokens.Length - 1]}");
      return tokens[tokens.Length - 1];
    }
    /// <summary>
    /// Returns a string specifying the USB vendor|product id of the device in its current mode of operation
    /// </summary>
    protected override string GetPid()
    {
      Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");
      // Normal and Upgradable share one PID. These strings must stay in step with GetVid and with
      // the literals tested in UpdateMode. Any other mode throws.
      return OperatingMode switch
      {
        FirmwareOperatingMode.Normal => "0402",
        FirmwareOperatingMode.Updater => "0402",
        FirmwareOperatingMode.BootLoader => "0073",
        _ => throw new Exception($"Invalid operating mode ({OperatingMode})"),
      };
    }
    /// <summary>
    /// Returns the path to the product image
    /// </summary>
    protected override string GetProductImage()
    {
      // Get the file name of the product image
      return ChannelCount switch
      {
        RelayChannelCount.FourChannel => Path.Combine(CommonData.CBusDeviceGraphicsDirectory, "5504RVF.png"),
        RelayChannelCount.EightChannel => Path.Combine(CommonData.CBusDeviceGraphicsDirectory, "5508RVF.png"),
        RelayChannelCount.SixteenChannel => Path.Combine(CommonData.CBusDeviceGraphicsDirectory, "5516RVF.png"),
        _ => Path.Combine(CommonData.CBusDeviceGraphicsDirectory, string.Empty),
      };
    }
    /// <summary>
    /// Returns the serial interface connected to the device
    /// </summary>
    protected override IFirmwareSerialInterface GetSerialInterface() => serialinterface;
    /// <summary>
    /// Configure parameters for firmware upgrade
    /// </summary>
    /// <returns>An object containing parameters for the firmware upgrade</returns>
    private RelayUpgradeArgs GetUpgradeParameters()
    {
      // Concatenate the required properties into a single object
      // Decode the pass phrase
      var parameters = new RelayUpgradeArgs()
      {
        BlHostApplication = Path.Combine(CommonData.RelayFirmwareDirectory, "blhost.exe"),
        ChannelCount = ChannelCount,
        FirmwarePackage = FirmwarePackage,
        FirmwarePackageVersion = GetPackageVersionFromPackageName(FirmwarePackage),
        FirmwareVersion = CurrentFirmwareVersion,
        NccVersion = CurrentNccVersion,
        PFunc = (p) => { return Encoding.UTF8.GetString(System.Convert.FromBase64String(Encoding.UTF8.GetString(p))); },
        SerialPortId = SerialPortId,
        UpgradeVersion = GetPackageVersionFromPackageName(FirmwarePackage)
      };
      return parameters;
    }
    /// <summary>
    /// Returns a string specifying the USB vendor|product id of the device in its current mode of operation
    /// </summary>
    protected override string GetVid()
    {
      Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");
      // Each VID pairs with the PID that GetPid returns for the same mode. Bootloader reports a
      // different vendor.
      return OperatingMode switch
      {
        FirmwareOperatingMode.Normal => "166A",
        FirmwareOperatingMode.Updater => "166A",
        FirmwareOperatingMode.BootLoader => "15A2",
        _ => throw new Exception($"Invalid operating mode ({OperatingMode})"),
      };
    }
    /// <summary>
    /// Query the device using serial interface specific commands to retrieve device identification data
    /// </summary>
    public override void ReadIdentificationFromDevice()
    {
      Log.Info("Querying device for identification");
      // Query the attached device using the device identification command
      deviceidentification = SerialInterface.SendIdentifyCommand(SerialPortId);
      if (deviceidentification == null)
      {
        Log.Error("Device identification returned no results");
        return;
      }
      Log.Info("Device responded to identification request");
      // Get all the relevant version numbers
      CurrentFirmwareVersion = deviceidentification.ContainsKey("Firmware") ? deviceidentification["Firmware"] : "N/A";
      // A missing key is shown as "N/A" rather than left empty.
      CurrentNccVersion = deviceidentification.ContainsKey("NCC") ? deviceidentification["NCC"] : "N/A";
      // Set default controller variant
      ChannelCount = RelayChannelCount.Unknown;
      // Relay specific identification fields appear as 'Built for' and 'Target Detected'
      if (deviceidentification.ContainsKey("Built for"))
      {
        // We can determine that the operating mode is normal
        if (deviceidentification["Built for"].Contains("16", StringComparison.OrdinalIgnoreCase))
        {
          ChannelCount = RelayChannelCount.SixteenChannel;
        }
        else if (deviceidentification["Built for"].Contains('8', StringComparison.OrdinalIgnoreCase))
        {
          ChannelCount = RelayChannelCount.EightChannel;
        }
        else if (deviceidentification["Built for"].Contains('4', StringComparison.OrdinalIgnoreCase))
        {
          ChannelCount = RelayChannelCount.FourChannel;
        }
        // The mode is set to Normal even when no channel count matched and ChannelCount stays
        // Unknown. Matching is by substring anywhere in the value.
        OperatingMode = FirmwareOperatingMode.Normal;
      }
      else if (deviceidentification.ContainsKey("Target Detected"))
      {
        // We can determine that the operating mode is upgradable
        if (deviceidentification["Target Detected"].Contains("16", StringComparison.OrdinalIgnoreCase))
        {
          ChannelCount = RelayChannelCount.SixteenChannel;
        }
        else if (deviceidentification["Target Detected"].Contains('8', StringComparison.OrdinalIgnoreCase))
        {
          ChannelCount = RelayChannelCount.EightChannel;
        }
        else if (deviceidentification["Target Detected"].Contains('4', StringComparison.OrdinalIgnoreCase))
        {
          ChannelCount = RelayChannelCount.FourChannel;
        }
        // Likewise Upgradable is set regardless of the count match. With neither key present,
        // ChannelCount ends as Unknown and OperatingMode is left untouched.
        OperatingMode = FirmwareOperatingMode.Updater;
      }
      // Output useful data to log
      Log.Debug($"CurrentFirmwareVersion = {CurrentFirmwareVersion}");
      Log.Debug($"CurrentNccVersion = {CurrentNccVersion}");
      Log.Debug($"{nameof(ChannelCount)} = {ChannelCount}");
      Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");
    }
    /// <summary>
    /// Sets the progress text
    /// </summary>
    private void ReportProgress(string message) => ProgressText = message;
    /// <summary>
    /// Called when the interrogation routine fails to update the operating mode when detecting a change in USB vid|pid
    /// </summary>
    public void UpdateMode(string vid, string pid)
    {
      if (string.IsNullOrWhiteSpace(vid))
      {
        Log.Debug($"Parameter {nameof(vid)} was null");
        return;
      }
      if (string.IsNullOrWhiteSpace(vid) || string.IsNullOrWhiteSpace(pid))
      {
        Log.Debug($"Parameter {nameof(pid)} was null");
        return;
      }
      Log.Debug($"{nameof(vid)} = {vid}");
      Log.Debug($"{nameof(pid)} = {pid}");
      // Update operating mode
      if (vid.Contains("166A", StringComparison.OrdinalIgnoreCase) && pid.Contains("0402", StringComparison.OrdinalIgnoreCase))
      {
        // Only Normal and Bootloader can be set here. Any other vid/pid pair leaves the mode as it
        // was. Contains is used, so "USB\VID_166A" still matches "166A".
        OperatingMode = FirmwareOperatingMode.Normal;
      }
      else if (vid.Contains("15A2", StringComparison.OrdinalIgnoreCase) && pid.Contains("0073", StringComparison.OrdinalIgnoreCase))
      {
        OperatingMode = FirmwareOperatingMode.BootLoader;
      }
      Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");
    }
    /// <summary>
    /// Runs the firmware upgrade process
    /// </summary>
    public override async Task UpgradeDeviceAsync()
    {
      try
      {
        // This is reset in the finally block, so the busy state clears even if logging or result
        // handling throws.
        IsExecuting = true;
        Log.Info($"Starting upgrade process for {Title}...");
        // Configure the progress bar
        Progress = 0;
        ProgressMinimum = 0;
        ProgressMaximum = 100;
        // Create a new Progress instance with its callback
        var progress = new Progress<string>(ReportProgress);
        // Clear out any old results
        Result = default;
        // Configure updater
        await Observable.Start(() =>
        {
          // This runs on the scheduler's thread pool. Every exception becomes a Failed result, so
          // the awaited call does not throw from inside this block.
          try
          {
            // Initialise upgrade parameters
            Log.Info("Getting parameters for update");
            // An empty or badly named package makes GetPackageVersionFromPackageName throw here.
            // That ends as a Failed result carrying the exception message.
            var parameters = GetUpgradeParameters();
            Log.Info("Creating device specific firmware updater");
            var updater = new RelayFirmwareUpdater(firmwareservice)
            {
              Mode = OperatingMode,
              ChannelCount = ChannelCount
            };
            Log.Debug($"{nameof(updater.Mode)} = {updater.Mode}");
            Log.Debug($"{nameof(updater.ChannelCount)} = {updater.ChannelCount}");
            // Special events tied to the firmware updater object
            Log.Info("Subscribing to firmware updater property watchers");
            // Updater changes are marshalled to the dispatcher so the bound properties change on
            // that scheduler. WhenAnyValue also emits the current value at once.
            updater.WhenAnyValue(x => x.Mode).ObserveOn(schedulerservice.Dispatcher).Subscribe(mode => OperatingMode = mode);
            updater.WhenAnyValue(x => x.ChannelCount).ObserveOn(schedulerservice.Dispatcher).Subscribe(count => ChannelCount = count);
            // Run the updater from within a thread
            Log.Info("Running upgrade process");
            // This call blocks the pool thread until the update ends. Progress<T> posts
            // ReportProgress to the synchronization context captured when it was created, not to
            // this thread.
            Result = updater.UpgradeFirmware(parameters, progress);
            // Check the result
            Log.Info("Checking result of upgrade");
            // A null result is turned into an exception so the catch below records it as Failed
            // with a message.
            Result = Result ?? throw new FirmwareUpgradeException("Result of upgrade process was null");
          }
          catch (Exception e)
          {
            Log.Error($"{e.GetType().Name}: {e.Message}");
            Result = new FirmwareUpgradeResult(UpgradeResult.Failed, e.Message);
          }
        }, schedulerservice.ThreadPool);
        // Check for null result
        if (Result == default)
        {
          // This only logs. The coalescing assignment below supplies the failure result.
          Log.Warn("Result was null before coalescing check");
        }
        // Force a failure result if the result value wasn't set appropriately
        Result ??= new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Result_Failed_Unexpected);
        Log.Debug($"Result = {Result.Result} - {Result.ResultText}");
        // Update current version information
        if (Result.DeviceFirmwareVersion != default)
        {
          // The labels are replaced only when the result carries a version. Otherwise the values
          // read at identification remain.
          Log.Info($"Updating current firmware version label to {Result.DeviceFirmwareVersion}");
          CurrentFirmwareVersion = Result.DeviceFirmwareVersion;
        }
        if (Result.DeviceNccVersion != default)
        {
          Log.Info($"Updating current NCC version label to {Result.DeviceNccVersion}");
          CurrentNccVersion = Result.DeviceNccVersion;
        }
        // Output additional information of a non-trivial result
        var level = Result.Result == UpgradeResult.Successful || Result.Result == UpgradeResult.Successful || Result.Result == UpgradeResult.ExpectedVersionMismatch ?
          NLog.LogLevel.Info : NLog.LogLevel.Error;
        // ExitCode is nullable, and null means no exit code was reported. Otherwise the text
        // becomes, for example, "Done (Exit code: 3)".
        var text = Result.ExitCode == default ?
          Result.ResultText : $"{Result.ResultText} (Exit code: {Result.ExitCode.Value})";
        // Success, UpdateCompleted and NotRequired are logged at Info. Every other result is
        // logged at Error.
        Log.Log(level, text);
        // Done
        Log.Info($"Finished upgrade process for {Title}");
      }
      catch (Exception e)
      {
        // This only logs. Result keeps whatever value it had when the exception occurred.
        Log.Error($"Firmware upgrade failed for {Title}. Reason: {e.Message}");
      }
      finally
      {
        IsExecuting = false;
      }
    }
    /// <summary>
    /// Verifies the firmware and updater image signatures with the supplied public key
    /// </summary>
    protected override bool VerifyFirmwareSignature(FirmwareImage firmware)
    {
      // A missing object or file returns false before anything is read. Errors while loading the
      // certificate or reading the files are not caught here and reach the caller.
      if (firmware == default)
      {
        Log.Error("firmware object is null");
        return false;
      }
      if (File.Exists(firmware.Firmware) == false)
      {
        Log.Error($"Firmware file \"{firmware.Firmware}\" not found");
        return false;
      }
      if (File.Exists(firmware.FirmwareSignature) == false)
      {
        Log.Error($"Firmware signature file \"{firmware.FirmwareSignature}\" not found");
        return false;
      }
      if (File.Exists(firmware.Updater) == false)
      {
        Log.Error($"Updater file \"{firmware.Updater}\" not found");
        return false;
      }
      if (File.Exists(firmware.UpdaterSignature) == false)
      {
        Log.Error($"Updater signature file \"{firmware.UpdaterSignature}\" not found");
        return false;
      }
      if (File.Exists(firmware.Certificate) == false)
      {
        Log.Error($"Certificate file \"{firmware.Certificate}\" not found");
        return false;
      }
      Log.Info("Reading public key...");
      Log.Debug($"Certificate = {firmware.Certificate}");
      // Only an ECDSA key is used. GetECDsaPublicKey returns null for a certificate with any other
      // key type, which gives false below.
      var certificate = new X509Certificate2(firmware.Certificate);
      using ECDsa key = certificate.GetECDsaPublicKey();
      // Check the certificate contained a public key
      if (key == default)
      {
        Log.Error("Certificate does not contain a public key");
        return false;
      }
      Log.Info("Public key successfully read");
      // Verify the firmware signature
      Log.Info("Verifying firmware image signature...");
      // Read the firmware binary
      Log.Debug($"Reading firmware image \"{firmware.Firmware}\"");
      // Each image is read fully into memory before verification.
      var firmwarebinary = File.ReadAllBytes(firmware.Firmware);
      // Read the firmware signature
      Log.Debug($"Reading firmware signature \"{firmware.FirmwareSignature}\"");
      var firmwaresignature = File.ReadAllBytes(firmware.FirmwareSignature);
      // Try to verify the signature using two different signature formats
      Log.Debug("Attempting to verify signature as DER format");
      // Two signature encodings are accepted: a DER sequence, or the raw r and s values
      // concatenated at fixed width (64 bytes for a 256-bit curve). Both are hashed with SHA-256.
      var verified = key.VerifyData(firmwarebinary, firmwaresignature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
      if (verified == false)
      {
        Log.Debug("DER verification failed, attempting to verify signature as RAW format");
        verified = key.VerifyData(firmwarebinary, firmwaresignature, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
      }
      if (verified == false)
      {
        Log.Error("Firmware image failed signature verification");
        return false;
      }
      Log.Info("Firmware image successfully verified");
      // Verify the updater signature
      // Read the updater binary
      Log.Debug($"Reading updater image \"{firmware.Updater}\"");
      // The same key verifies the updater, and both images must pass.
      var updaterbinary = File.ReadAllBytes(firmware.Updater);
      // Read the updater signature
      Log.Debug($"Reading updater signature \"{firmware.UpdaterSignature}\"");
      var updatersignature = File.ReadAllBytes(firmware.UpdaterSignature);
      // Try to verify the signature using two different signature formats
      Log.Debug("Attempting to verify signature as DER format");
      verified = key.VerifyData(updaterbinary, updatersignature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
      if (verified == false)
      {
        Log.Debug("DER verification failed, attempting to verify signature as RAW format");
        verified = key.VerifyData(updaterbinary, updatersignature, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
      }
      if (verified == false)
      {
        Log.Error("Updater image failed signature verification");
        return false;
      }
      Log.Info("Updater image successfully verified");
      // This is reached only when both the firmware and the updater signatures verified.
      return true;
    }
    #endregion
  }
}
