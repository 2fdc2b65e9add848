/*
 * Runs firmware upgrades for one gateway device through a chain of operating modes and two
 * external host tools. The constructor resolves services and picks the newest package file from
 * the firmware directory. UpgradeDeviceAsync runs DoFirmwareUpgrade on the scheduler's thread
 * pool. DoFirmwareUpgrade builds arguments from FirmwarePackage, checks the tool checksums, and
 * moves the device from Normal through BootLoader to FlashLoader mode with sdphost. It then erases
 * and writes flash with blhost, restarts the device and re-identifies it. OperatingMode is shared
 * state: UpdateMode and the upgrade set it, and GetVid, GetPid and GetDeviceTitle read it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
	/// <summary>
	/// View model for one attached gateway. FirmwarePackage must name a file whose base name splits
	/// on underscores into exactly four parts before an upgrade can build its arguments.
	/// </summary>
	public class Dali2GatewayFirmwareDeviceViewModel : BaseUpgradableFirmwareDeviceViewModel
	{
		// Private Data Members
		private readonly IDialogService dialogservice;
		/// <summary>
		/// Used to poll for the device in each mode (bootloader, flashloader, serial) and to look
		/// up its serial port after an upgrade.
		/// </summary>
		private readonly IFirmwareService firmwareservice;
		/// <summary>
		/// Created once per view model and handed out by GetSerialInterface, so identify and
		/// bootloader commands all go through this instance.
		/// </summary>
		private readonly IFirmwareSerialInterface serialinterface = new Dali2GatewayFirmwareSerialInterface();
		/// <summary>
		/// Supplies the ThreadPool scheduler on which UpgradeDeviceAsync runs the upgrade work.
		/// </summary>
		private readonly ISchedulerService schedulerservice;

		private FirmwareOperatingMode mode;

		/// <summary>
		///   Constructor
		/// </summary>
		/// <param name="dialog">
		///   Optional reference to dialog service object to use in place of the locator service
		/// </param>
		/// <param name="firmware">
		///   Optional reference to firmware service object to use in place of the locator service
		/// </param>
		/// <param name="scheduler">
		///   Optional reference to scheduler service to use in place of the locator service
		/// </param>
		public Dali2GatewayFirmwareDeviceViewModel(IDialogService dialog = null,
		                                           IFirmwareService firmware = null,
		                                           ISchedulerService scheduler = null)
		{
			Log.Trace("Entered constructor");
			// An injected service takes precedence over the Splat locator. A null from the locator
			// is kept as is; only the dialog service is null-checked later, in
			// ExecuteSelectFirmwarePackageAsync.
			this.dialogservice   = dialog ?? Locator.Current.GetService<IDialogService>();
			this.firmwareservice = firmware ?? Locator.Current.GetService<IFirmwareService>();
			this.schedulerservice = scheduler ?? Locator.Current.GetService<ISchedulerService>();

			// This device type turns off the force-upgrade option offered by the base view model.
			IsForceUpgradeOptionSupported = false;

			// GetMostRecentFirmwarePackage returns string.Empty on any failure, so FirmwarePackage
			// may be empty. An upgrade then fails when GetPackageVersionFromPackageName throws.
			FirmwarePackage = GetMostRecentFirmwarePackage();

			Log.Trace("Exited constructor");
		}

		/// <summary>
		///   Constructor
		/// </summary>
		/// <param name="serialportid">
		///   Serial port for device
		/// </param>
		/// <param name="description">
		///   Device description
		/// </param>
		public Dali2GatewayFirmwareDeviceViewModel(string serialportid, string description)
			: this()
		{
			// ": this()" chains to the first constructor with every service null, so services come
			// from the locator and a package is chosen before the port and description are stored.
			Log.Trace("Entered constructor(serialportid, description)");

			SerialPortId = serialportid;
			Description  = description;

			Log.Trace("Entered constructor(serialportid, description)");
		}

		/// <summary>
		///   Confirms the identification data returned by the device
		/// </summary>
		/// <param name="actual">
		///   Dictionary of values returned by IDENTIFY command
		/// </param>
		/// <returns>True if the identification is correct, else false</returns>
		protected override bool ConfirmIdentificationDataForDevice(IDictionary<string, string> actual)
		{
			// Any non-null dictionary is accepted; no keys or values are inspected.
			if (actual == null)
			{
				Log.Error("Parameter actual is null");
				return false;
			}

			return true;
		}

		/// <summary>
		///   Performs the upgrade process
		///   <param name="progress">Object for reporting progress</param>
		///   <returns>Result of upgrade process</returns>
		/// </summary>
		private async Task<FirmwareUpgradeResult> DoFirmwareUpgrade(IProgress<string> progress)
		{
			// Returns before any tool process is prepared or any command is sent to the device.
			if (!AttachedDeviceMatchesExpected())
			{
				return new FirmwareUpgradeResult(UpgradeResult.IncompatibleDevice,
				                                 Firmware.Error_Common_IncompatibleDevice);
			}

			progress.Report(Firmware.Progress_Common_GatheringInfo);
			Log.Info(Firmware.Progress_Common_GatheringInfo);

			Log.Info("Getting parameters for update");
			// Throws FirmwareUpgradeException if the package name is invalid. UpgradeDeviceAsync's
			// lambda turns that into a Failed result carrying the exception message.
			Dali2GatewayUpgradeArgs args = GetUpgradeParameters();

			Log.Debug("Upgrade Parameters:");
			Log.Debug("BlHostApplication = "      + args.BlHostApplication);
			Log.Debug("FirmwareImage = "          + args.FirmwareImage);
			Log.Debug("FirmwareVersion = "        + args.FirmwareVersion);
			Log.Debug("FlashLoaderImage = "       + args.FlashLoaderImage);
			Log.Debug("SdpHostApplication = "     + args.SdpHostApplication);
			Log.Debug("SerialPortId = "           + args.SerialPortId);
			Log.Debug("UpgradeFirmwareVersion = "  + args.UpgradeFirmwareVersion);
			Log.Debug($"Starting Mode = {OperatingMode}");

			Log.Info("Verifying firmware upgrade");
			// Checksums of the tools are compared before any process object is created or the
			// device is touched.
			if (!VerifyUpgradeUtilities())
			{
				return new FirmwareUpgradeResult(UpgradeResult.ExternalProcessFailed,
				                                 Firmware.Error_Common_SecurityVerificationFailure);
			}

			Log.Info("Preparing process objects");
			// Both Process objects are only configured here, not started. Each getter throws if
			// its executable is missing from the firmware directory.
			Process sdphost = GetSdpProcess(args);
			Process blhost  = GetBlProcess(args);
			bool           processsuccess;

			// Records whether this method itself put the device into bootloader mode. Only then is
			// the device restarted with the execute command; otherwise the user must restart it by
			// hand.
			var executerestartcommand = false;

			// The mode blocks are separate ifs, not else-ifs, so each successful step falls into
			// the next. A device found in Normal mode runs all three stages. One already in
			// BootLoader starts at the flashloader load. One in FlashLoader goes straight to
			// memory configuration.
			if (OperatingMode == FirmwareOperatingMode.Normal)
			{
				progress.Report(Firmware.Progress_Common_PreparingDevice);
				Log.Info(Firmware.Progress_Common_PreparingDevice);

				Log.Info("Putting device into bootloader mode");
				SerialInterface.SendBootLoaderCommand(SerialPortId);

				Log.Info("Waiting for device");
				// The pause gives the device time to switch modes before the bootloader connection
				// check.
				WaitFor(2000);

				Log.Info("Looking for device in bootloader mode");
				if (!firmwareservice.IsDali2GatewayBootLoaderDeviceConnected())
				{
					return new FirmwareUpgradeResult(UpgradeResult.SwitchModeFailed,
					                                 Firmware.Error_Common_EnterBootloaderMode);
				}

				Log.Info("Found C-Bus DALI-2 Gateway device in bootloader mode");
				// Updating the mode lets the next block run and makes GetVid, GetPid and the title
				// reflect bootloader mode.
				OperatingMode       = FirmwareOperatingMode.BootLoader;
				executerestartcommand = true;
				Log.Info("Successfully put device into bootloader mode");
			}

			if (OperatingMode == FirmwareOperatingMode.BootLoader)
			{
				progress.Report(Firmware.Progress_Common_PreparingDevice);
				Log.Info(Firmware.Progress_Common_PreparingDevice);

				Log.Info("Loading flashloader onto device");
				// The -u value is the same VID,PID pair that GetVid and GetPid return for
				// BootLoader mode, so sdphost addresses the device in that mode. The image path is
				// quoted so paths with spaces stay one argument.
				processsuccess = RunProcess(sdphost,
				                            $"-u 0x1FC9,0x0135 -- write-file 0x20000000 \"{args.FlashLoaderImage}\"",
				                            "write file complete");

				if (!processsuccess)
				{
					return new FirmwareUpgradeResult(UpgradeResult.Failed,
					                                 Firmware.Error_DaliGateway_LoadFlashloader,
					                                 sdphost.ExitCode);
				}

				Log.Info("Running flashloader on device");
				// The expected text passed here is empty, unlike every other RunProcess call.
				// Success of the jump is judged only by the boolean result and the later
				// flashloader connection check.
				processsuccess = RunProcess(sdphost,
				                            "-u 0x1FC9,0x0135 -- jump-address 0x20000400",
				                            string.Empty);

				if (!processsuccess)
				{
					return new FirmwareUpgradeResult(UpgradeResult.Failed,
					                                 Firmware.Error_DaliGateway_RunFlashloader,
					                                 sdphost.ExitCode);
				}

				Log.Info("Waiting for device");
				WaitFor(2000);

				Log.Info("Looking for device in flashloader mode");
				if (!firmwareservice.IsDali2GatewayFlashLoaderDeviceConnected())
				{
					return new FirmwareUpgradeResult(UpgradeResult.SwitchModeFailed,
					                                 Firmware.Error_DaliGateway_EnterFlashloaderMode);
				}

				Log.Info("Found C-Bus DALI-2 Gateway device in flashloader mode");
				// From here on GetVid, GetPid and the title report flashloader mode, and the guard
				// below lets the blhost steps run.
				OperatingMode = FirmwareOperatingMode.FlashLoader;
				Log.Info("Successfully installed and execute flashloader on device");
			}

			// Both earlier blocks either return or leave the mode as FlashLoader, so this is
			// reached only when the starting mode was none of the three known modes.
			if (OperatingMode != FirmwareOperatingMode.FlashLoader)
			{
				return new FirmwareUpgradeResult(UpgradeResult.SwitchModeFailed,
				                                 Firmware.Error_DaliGateway_EnterFlashloaderMode);
			}

			progress.Report(Firmware.Progress_DaliGateway_ConfiguringDevice);
			Log.Info(Firmware.Progress_DaliGateway_ConfiguringDevice);

			Log.Info("Configuring flashloader memory");
			// The fill-memory and configure-memory steps must both succeed before any erase is
			// tried; a failure of either returns NccUpdateFailed with blhost's exit code.
			processsuccess = RunProcess(blhost,
			                            "-u -- fill-memory 0x2000 4 0xc0000007",
			                            "success");

			if (!processsuccess)
			{
				return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
				                                 Firmware.Error_DaliGateway_MemoryFill,
				                                 blhost.ExitCode);
			}

			processsuccess = RunProcess(blhost,
			                            "-u -- configure-memory 0x9 0x2000",
			                            "success");

			if (!processsuccess)
			{
				return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
				                                 Firmware.Error_DaliGateway_MemoryConfiguration,
				                                 blhost.ExitCode);
			}

			progress.Report(Firmware.Progress_DaliGateway_ClearingMemory);
			Log.Info(Firmware.Progress_DaliGateway_ClearingMemory);

			Log.Info("Testing flash memory erase");
			// A trial erase of a small region with a short timeout (-t 3000, against -t 30000 for
			// the full erase). Only when it fails are the five write-memory steps below run before
			// the full erase.
			processsuccess = RunProcess(blhost,
			                            "-t 3000 -u -- flash-erase-region 0x60000000 0x1000",
			                            "success");

			if (!processsuccess)
			{
				Log.Warn("Memory erase test failed - reconfiguring look up tables");
				// Each write is checked in turn. A failure returns with its step number, 1 to 5,
				// formatted into the error text, so the result shows which write stopped the
				// sequence.
				processsuccess = RunProcess(blhost,
				                            "-u -- write-memory 0x402A8018 {{F05AF05A}}",
				                            "success");

				if (!processsuccess)
				{
					return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
					                                 string.Format(Firmware.Error_DaliGateway_ReconfigureLookupTables,
					                                               1),
					                                 blhost.ExitCode);
				}

				processsuccess = RunProcess(blhost,
				                            "-u -- write-memory 0x402A801C {{02000000}}",
				                            "success");

				if (!processsuccess)
				{
					return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
					                                 string.Format(Firmware.Error_DaliGateway_ReconfigureLookupTables,
					                                               2),
					                                 blhost.ExitCode);
				}

				processsuccess = RunProcess(blhost,
				                            "-u -- write-memory 0x402A8204 {{08320426}}",
				                            "success");

				if (!processsuccess)
				{
					return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
					                                 string.Format(Firmware.Error_DaliGateway_ReconfigureLookupTables,
					                                               3),
					                                 blhost.ExitCode);
				}

				processsuccess = RunProcess(blhost,
				                            "-u -- write-memory 0x402A8018 {{F05AF05A}}",
				                            "success");

				if (!processsuccess)
				{
					return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
					                                 string.Format(Firmware.Error_DaliGateway_ReconfigureLookupTables,
					                                               4),
					                                 blhost.ExitCode);
				}

				processsuccess = RunProcess(blhost,
				                            "-u -- write-memory 0x402A801C {{01000000}}",
				                            "success");

				if (!processsuccess)
				{
					return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
					                                 string.Format(Firmware.Error_DaliGateway_ReconfigureLookupTables,
					                                               5),
					                                 blhost.ExitCode);
				}
			}

			Log.Info("Erasing full flash memory");
			// Erases the larger region that the firmware image is written into next; this runs
			// whether or not the trial erase needed the extra writes.
			processsuccess = RunProcess(blhost,
			                            "-t 30000 -u -- flash-erase-region 0x60000000 0x100000",
			                            "success");

			if (!processsuccess)
			{
				return new FirmwareUpgradeResult(UpgradeResult.NccUpdateFailed,
				                                 Firmware.Error_DaliGateway_MemoryErase,
				                                 blhost.ExitCode);
			}

			progress.Report(Firmware.Progress_Common_WritingFirmware);
			Log.Info(Firmware.Progress_Common_WritingFirmware);
			// Writes args.FirmwareImage, which is the selected FirmwarePackage path, quoted as one
			// argument, with a 15000 timeout value.
			processsuccess = RunProcess(blhost,
			                            "-t 15000 -u -- write-memory 0x60000000 \""
			                            + args.FirmwareImage
			                            + "\"",
			                            "success");

			if (!processsuccess)
			{
				return new FirmwareUpgradeResult(UpgradeResult.WriteFileFailed,
				                                 Firmware.Error_Common_WriteFirmware,
				                                 blhost.ExitCode);
			}

			// When the device was already in bootloader or flashloader mode at the start, no
			// execute command is issued. The user is asked to restart it instead.
			if (executerestartcommand)
			{
				progress.Report(Firmware.Progress_Common_RestartingDevice);
				Log.Info(Firmware.Progress_Common_RestartingDevice);
				processsuccess = RunProcess(blhost,
				                            "-u -- execute 0x60002004 0 0x2001FFFC",
				                            "success");

				if (!processsuccess)
				{
					return new FirmwareUpgradeResult(UpgradeResult.RestartFailed,
					                                 Firmware.Error_Common_RestartDevice,
					                                 blhost.ExitCode);
				}
			}
			else
			{
				progress.Report(Firmware.Progress_DaliGateway_ManualRestart);
				Log.Info(Firmware.Progress_DaliGateway_ManualRestart);

				Log.Info("Waiting for user to manually restart the device");
				bool manualresetdone = false;
				// This loop checks for the serial device every two seconds and ends only when the
				// device is seen.
				while (!manualresetdone)
				{
					Log.Info("Waiting two seconds before checking if device has been restarted");
					WaitFor(2000);

					Log.Info("Checking if manual restart has been done");
					manualresetdone = firmwareservice.IsDali2GatewaySerialDeviceConnected();
					if (manualresetdone)
					{
						Log.Info("Manual restart has been done");
						break;
					}
				}
			}

			progress.Report(Firmware.Progress_Common_VerifyingUpdate);
			Log.Info(Firmware.Progress_Common_VerifyingUpdate);

			Log.Info("Waiting two seconds for device to come back online");
			// One check before the loop, then up to 31 more one-second waits while retries is 0 to
			// 30. Retries ends at 31, giving at most 32 checks in all.
			bool founddevice = firmwareservice.IsDali2GatewaySerialDeviceConnected();
			var retries = 0;
			while (!founddevice && !(retries > 30))
			{
				WaitFor(1000);
				retries++;
				founddevice = firmwareservice.IsDali2GatewaySerialDeviceConnected();
			}

			if (!founddevice)
			{
				Log.Error("Unable to find device in serial mode");
				return new FirmwareUpgradeResult(UpgradeResult.SwitchModeFailed,
				                                 Firmware.Error_Common_EnterNormalMode);
			}

			Log.Info("Found device in normal mode");

			// SerialPortId is empty when the view model was built without a port, for example for
			// a device found in bootloader mode. The port is then looked up now that the device is
			// back in serial mode.
			if (string.IsNullOrWhiteSpace(SerialPortId))
			{
				string port = firmwareservice.GetDali2GatewaySerialPortId();
				if (string.IsNullOrWhiteSpace(port))
				{
					return new FirmwareUpgradeResult(UpgradeResult.IdentifyDeviceFailed,
					                                 Firmware.Error_Common_DetermineSerialPort);
				}

				SerialPortId = port;
			}

			Log.Info("Querying device for identification...");
			// A null reply means the device did not answer the identify command; it is reported as
			// IdentifyDeviceFailed rather than as a version mismatch.
			IDictionary<string, string> results = SerialInterface.SendIdentifyCommand(SerialPortId);
			if (results == null)
			{
				return new FirmwareUpgradeResult(UpgradeResult.IdentifyDeviceFailed,
				                                 Firmware.Error_Common_IdentifyDevice);
			}

			// A missing "Firmware" key gives an empty string. That never equals the
			// "major.minor.0" form expected from the package name, so it ends as a mismatch.
			var version = results.ContainsKey("Firmware") ? results["Firmware"] : string.Empty;

			Log.Info("Expected device version = " + args.UpgradeFirmwareVersion
			         + ". Actual device version = "
			         + version);

			// Exact string comparison. Package slcb_5502CDGP230_2_7.bin expects "2.7.0", so a
			// device reporting "2.7" or "2.07.0" gives ExpectedVersionMismatch.
			if (version != args.UpgradeFirmwareVersion)
			{
				return new FirmwareUpgradeResult(UpgradeResult.ExpectedVersionMismatch,
				                                 string.Format(Firmware.Error_Common_VerifyVersionMismatch,
				                                               version,
				                                               args.UpgradeFirmwareVersion));
			}

			CurrentFirmwareVersion = version;
			// The NCC version keeps its previous value when the identify reply has no "NCC" entry.
			CurrentNccVersion      = results.ContainsKey("NCC") ? results["NCC"] : CurrentNccVersion;
			// Back in Normal mode, the title again includes the serial port, and GetVid and GetPid
			// return the normal-mode pair.
			OperatingMode          = FirmwareOperatingMode.Normal;

			progress.Report(Firmware.Progress_Common_TidyingUp);
			Log.Info(Firmware.Progress_Common_TidyingUp);

			// Both tool processes are disposed once the new firmware has been verified.
			sdphost?.Dispose();
			blhost?.Dispose();

			return new FirmwareUpgradeResult(UpgradeResult.Successful,
			                                 Firmware.Result_Successful);
		}

		/// <summary>
		/// Opens a file dialog to replace FirmwarePackage. It throws when no dialog service is
		/// available; that check is outside the try, so the exception reaches the caller.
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

				// Starts from the current package's folder, or from the firmware directory when no
				// package is set. Either folder falls back to the C: root if it does not exist.
				string initialdir = string.IsNullOrWhiteSpace(FirmwarePackage)
					                    ? CommonData.CBusDaliGatewayFirmwareDirectory
					                    : Path.GetDirectoryName(FirmwarePackage);

				if (!Directory.Exists(initialdir))
				{
					initialdir = "C:\\";
				}

				// FilterIndex 1 selects the *.bin filter. The caption includes the device title
				// when one is set.
				var options = new FileDialogOptions
				              {
					              FileName         = FirmwarePackage,
					              Filter           = "Firmware files (*.bin)|*.bin|All files (*.*)|*.*",
					              FilterIndex      = 1,
					              InitialDirectory = initialdir,
					              Multiselect      = false,
					              Title = string.IsNullOrWhiteSpace(Title)
						                      ? Firmware.Caption_FirmwarePackage_Select
						                      : string.Format(Firmware.Caption_FirmwarePackage_SelectWithDevice,
						                                      Title)
				              };

				// Only a confirmed dialog replaces FirmwarePackage; cancelling keeps the previous
				// selection. The chosen name is not checked here, but the upgrade later requires
				// four underscore-separated parts.
				if (dialogservice.ShowOpenFileDialog(options))
				{
					FirmwarePackage = options.FileName;
				}
			}
			catch (Exception ex)
			{
				// Any failure while preparing or showing the dialog is logged and shown to the
				// user as an error dialog instead of being thrown.
				Log.Error(ex.GetType().Name + ": " + ex.Message);
				await dialogservice.ShowErrorDialogAsync(Common.Error,
				                                         Firmware.Error_FirmwarePackage_Select,
				                                         null);
			}
		}

		/// <summary>
		///   Gets the Blhost process to be run when upgrading the firmware on the device
		/// </summary>
		/// <param name="args">Parameters used to initiate the upgrade process</param>
		/// <returns>Reference to a <see cref="Process" /> object</returns>
		private Process GetBlProcess(Dali2GatewayUpgradeArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}

			Log.Debug("BlHostApplication = " + args.BlHostApplication);

			if (!File.Exists(args.BlHostApplication))
			{
				throw new FirmwareUpgradeException("The application \""
				                                   + args.BlHostApplication
				                                   + "\" could not be found at the specified location");
			}

			// UseShellExecute must be false for standard input and output redirection to be
			// allowed. No Arguments are set here; each RunProcess call receives its command line
			// alongside this object.
			var psi = new ProcessStartInfo
			          {
				          CreateNoWindow         = true,
				          WindowStyle            = ProcessWindowStyle.Hidden,
				          FileName               = args.BlHostApplication,
				          RedirectStandardInput  = true,
				          RedirectStandardOutput = true,
				          UseShellExecute        = false
			          };

			var process = new Process {StartInfo = psi};

			return process;
		}

		protected override string GetDeviceTitle()
		{
			// Only Normal mode includes the serial port in the title; an unrecognised mode gets
			// the unknown-device title instead of an exception.
			switch (OperatingMode)
			{
				case FirmwareOperatingMode.Normal:
					return string.Format(Firmware.Title_Dali2Gateway_Normal, SerialPortId);

				case FirmwareOperatingMode.BootLoader:
					return Firmware.Title_Dali2Gateway_BootLoader;

				case FirmwareOperatingMode.FlashLoader:
					return Firmware.Title_Dali2Gateway_FlashLoader;

				default:
					return Firmware.Title_Dali2Gateway_Unknown;
			}
		}

		/// <summary>
		///   Gets the most recent firmware package to use in the upgrade process
		/// </summary>
		/// <returns>Full path to firmware package file</returns>
		private string GetMostRecentFirmwarePackage()
		{
			try
			{
				string firmwarepath = CommonData.CBusDaliGatewayFirmwareDirectory;
				Log.Debug("firmwarepath = " + firmwarepath);

				if (!Directory.Exists(firmwarepath))
				{
					throw new
						FirmwareUpgradeException("Firmware path \"" + firmwarepath + "\" does not exist");
				}

				// Only files matching the package name pattern are considered. An empty match list
				// is treated like a missing folder and ends in the catch below.
				string[] files = Directory.GetFiles(firmwarepath, "slcb_5502CDGP230_*.bin");
				if (files.Length == 0)
				{
					throw new FirmwareUpgradeException("No firmware files found in " + firmwarepath);
				}

				// The sorted array's last entry is taken as the newest package.
				Array.Sort(files, new NaturalStringComparer());

				Log.Debug("Return value = " + files[files.Length - 1]);
				return files[files.Length - 1];
			}
			catch (Exception ex)
			{
				// Every failure, including a missing folder or no matching files, is logged and
				// turned into an empty path instead of an exception.
				Log.Error(ex.GetType().Name + ": " + ex.Message);
				return string.Empty;
			}
		}

		/// <summary>
		///   Extracts the version string from the package name
		/// </summary>
		/// <param name="packagename">Full pathname for firmware package</param>
		/// <returns>Version string (major.minor.0)</returns>
		private string GetPackageVersionFromPackageName(string packagename)
		{
			if (string.IsNullOrWhiteSpace(packagename))
			{
				throw new FirmwareUpgradeException("Invalid firmware package name \"" + Path.GetFileName(
					                                   packagename) + "\"");
			}

			// The directory and extension are dropped before splitting, so underscores in folder
			// names do not count toward the four parts.
			string packagenameonly = Path.GetFileNameWithoutExtension(packagename);
			string[] parts = packagenameonly.Split('_');
			if (parts.Length != 4)
			{
				throw new FirmwareUpgradeException("Invalid firmware image name " + packagenameonly);
			}

			// The last two parts become major and minor, with ".0" appended. For example,
			// "slcb_5502CDGP230_3_12" splits into four parts and yields "3.12.0".
			string result = parts[parts.Length - 2] + "." + parts[parts.Length - 1] + ".0";

			Log.Debug("Return value = " + result);
			return result;
		}

		/// <summary>
		///   Gets the PID for the device based on its current operating mode
		/// </summary>
		protected override string GetPid()
		{
			Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");

			// The same mode-to-PID mapping is used in reverse by UpdateMode. An unrecognised mode
			// throws a plain Exception instead of returning a value.
			switch (OperatingMode)
			{
				case FirmwareOperatingMode.Normal     : return "0306";
				case FirmwareOperatingMode.BootLoader : return "0135";
				case FirmwareOperatingMode.FlashLoader: return "0073";
				default                               : throw new Exception($"Invalid operating mode ({OperatingMode})");
			}
		}

		protected override string GetProductImage()
		{
			// A fixed image file in the device graphics directory, independent of the operating
			// mode.
			return Path.Combine(CommonData.CBusDeviceGraphicsDirectory,
			                    "5502CDGP230.png");
		}

		/// <summary>
		///   Gets the Sdphost process to be run when upgrading the firmware on the device
		/// </summary>
		/// <param name="args">Parameters used to initiate the upgrade process</param>
		/// <returns>Reference to a <see cref="Process" /> object</returns>
		private Process GetSdpProcess(Dali2GatewayUpgradeArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}

			Log.Debug("SdpHostApplication = " + args.SdpHostApplication);

			if (!File.Exists(args.SdpHostApplication))
			{
				throw new FirmwareUpgradeException("The application \""
				                                   + args.SdpHostApplication
				                                   + "\" could not be found at the specified location");
			}

			// Configured the same way as the blhost process: hidden, no shell, with input and
			// output redirected. Only the executable differs.
			var psi = new ProcessStartInfo
			          {
				          CreateNoWindow         = true,
				          WindowStyle            = ProcessWindowStyle.Hidden,
				          FileName               = args.SdpHostApplication,
				          RedirectStandardInput  = true,
				          RedirectStandardOutput = true,
				          UseShellExecute        = false
			          };

			var process = new Process {StartInfo = psi};

			return process;
		}

		protected override IFirmwareSerialInterface GetSerialInterface()
		{
			// Returns the single instance created with the view model, so serial commands share it
			// across calls.
			return serialinterface;
		}

		/// <summary>
		///   Gets the parameters to use for the upgrade process
		/// </summary>
		/// <returns>Object containing the parameters for the upgrade process</returns>
		private Dali2GatewayUpgradeArgs GetUpgradeParameters()
		{
			// Called before any process is created, so an invalid package name stops the upgrade
			// before the device is touched.
			string version = GetPackageVersionFromPackageName(FirmwarePackage);
			// All tools and the flashloader image are expected in the firmware directory.
			// FirmwareVersion records the version installed before the upgrade, and
			// UpgradeFirmwareVersion the version expected afterwards.
			var args = new Dali2GatewayUpgradeArgs
			           {
				           BlHostApplication = Path.Combine(CommonData.CBusDaliGatewayFirmwareDirectory, "blhost.exe"),
				           FirmwareImage     = FirmwarePackage,
				           FirmwareVersion   = CurrentFirmwareVersion,
				           FlashLoaderImage  = Path.Combine(CommonData.CBusDaliGatewayFirmwareDirectory,
				                                            "ivt_flashloader.bin"),
				           SdpHostApplication = Path.Combine(CommonData.CBusDaliGatewayFirmwareDirectory, "sdphost.exe"),
				           SerialPortId       = SerialPortId,
				           UpgradeFirmwareVersion = version
			           };

			return args;
		}

		/// <summary>
		///   Gets the VID for the device based on its current operating mode
		/// </summary>
		protected override string GetVid()
		{
			Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");

			// The vendor IDs here match those that UpdateMode recognises; unknown modes throw, as
			// in GetPid.
			switch (OperatingMode)
			{
				case FirmwareOperatingMode.Normal     : return "166A";
				case FirmwareOperatingMode.BootLoader : return "1FC9";
				case FirmwareOperatingMode.FlashLoader: return "15A2";
				default                               : throw new Exception($"Invalid operating mode ({OperatingMode})");
			}
		}

		public override void ReadIdentificationFromDevice()
		{
			// When the device does not reply, the method returns and leaves the previous firmware
			// and NCC versions as they were.
			deviceidentification = SerialInterface.SendIdentifyCommand(SerialPortId);
			if (deviceidentification == null)
			{
				return;
			}

			// A reply without a "Firmware" or "NCC" entry shows "N/A" for that version.
			CurrentFirmwareVersion =
				deviceidentification.ContainsKey("Firmware") ? deviceidentification["Firmware"] : "N/A";
			CurrentNccVersion = deviceidentification.ContainsKey("NCC") ? deviceidentification["NCC"] : "N/A";
			Log.Debug("CurrentFirmwareVersion = " + CurrentFirmwareVersion);
			Log.Debug("CurrentNccVersion = " + CurrentNccVersion);
		}

		/// <summary>
		///   Handles the progress for the upgrade
		///   reported will be rendered into the ProgressText property
		///   <param name="message">Progress message</param>
		/// </summary>
		private void ReportProgress(string message)
		{
			// Invoked through the Progress<string> created in UpgradeDeviceAsync. Progress<T>
			// posts to the synchronization context captured at its creation, so updates made from
			// the thread pool reach ProgressText through that context when one exists.
			ProgressText = message;
		}

		/// <summary>
		/// Sets OperatingMode from a VID/PID pair found on the device. An empty argument or an
		/// unrecognised pair leaves the mode unchanged.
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

			// Case-sensitive substring tests, so a longer identifier string containing the four
			// hex digits still matches. Each pair mirrors what GetVid and GetPid return for that
			// mode.
			if (vid.Contains("166A")
			    && pid.Contains("0306"))
			{
				OperatingMode = FirmwareOperatingMode.Normal;
			}
			else if (vid.Contains("1FC9")
			         && pid.Contains("0135"))
			{
				OperatingMode = FirmwareOperatingMode.BootLoader;
			}
			else if (vid.Contains("15A2")
			         && pid.Contains("0073"))
			{
				OperatingMode = FirmwareOperatingMode.FlashLoader;
			}

			Log.Debug($"{nameof(OperatingMode)} = {OperatingMode}");
		}

		/// <summary>
		///   Calls <see cref="DoFirmwareUpgrade" /> to perform the upgrade process
		/// </summary>
		public override async Task UpgradeDeviceAsync()
		{
			try
			{
				IsExecuting = true;

				Log.Info("Starting upgrade process for " + Title + "...");

				// The numeric range is reset for the view, while the upgrade itself reports only
				// text through ReportProgress.
				Progress        = 0;
				ProgressMinimum = 0;
				ProgressMaximum = 100;

				// Created here, before the switch to the thread pool, so it captures the caller's
				// synchronization context.
				var progress = new Progress<string>(ReportProgress);

				Result = null;
				// The upgrade runs on the scheduler's ThreadPool. Any exception inside it becomes
				// a Failed result carrying the exception message, so Result is set on that path.
				await Observable.Start<Task>(async () =>
				                             {
					                             try
					                             {
						                             Result = await DoFirmwareUpgrade(progress);
					                             }
					                             catch (Exception ex)
					                             {
						                             Result = new FirmwareUpgradeResult(UpgradeResult.Failed, ex.Message);
					                             }
				                             },
				                             schedulerservice.ThreadPool);

				// Covers the case where Result was never assigned, reporting it as an unexpected
				// failure.
				if (Result == null)
					Result = new FirmwareUpgradeResult(UpgradeResult.Failed, Firmware.Result_Failed_Unexpected);

				// A version mismatch is logged at Info level like success; every other result is
				// logged as an error.
				NLog.LogLevel loglevel =
					Result.Result == UpgradeResult.Successful
					|| Result.Result == UpgradeResult.Successful
					|| Result.Result == UpgradeResult.ExpectedVersionMismatch
						? NLog.LogLevel.Info
						: NLog.LogLevel.Error;

				// Appends the tool's exit code when the result has one, for example "... (Exit
				// code: 2)".
				string logmessage = Result.ResultText + (Result.ExitCode.HasValue
					                                         ? $" (Exit code: {Result.ExitCode.Value})"
					                                         : string.Empty);

				Log.Log(loglevel, logmessage);
				Log.Info("Finished upgrade process for " + Title);
			}
			catch (Exception ex)
			{
				Log.Error("Firmware update failed for " + Title + ". Reason: " + ex.Message);
			}
			finally
			{
				// Runs on every path, so the busy flag is cleared even when the upgrade or its
				// logging throws.
				IsExecuting = false;
			}
		}

		/// <summary>
		/// Checks the files in the firmware directory against checksum data read for "CDG". A
		/// missing data file, a missing file list or any exception counts as a failed verification.
		/// </summary>
		protected override bool VerifyUpgradeUtilities()
		{
			try
			{
				IDictionary<string, string> verificationdata = ReadFirmwareDataFile("CDG");
				if (verificationdata == null)
				{
					return false;
				}

				Log.Debug($"Read {verificationdata.Count} entries from the data file");

				IDictionary<string, string> files = ReadFirmwareFiles(CommonData.CBusDaliGatewayFirmwareDirectory,
				                                                      new[] {"exe", "dll", "bin"});
				if (files == null)
				{
					return false;
				}

				Log.Debug($"Read {files.Count} entries from the DALI Gateway firmware folder");

				// Remove any name containing the string "slcb_5502CDGP230_" (and
				// ending in ".bin")
				foreach (string filename in files.Keys)
				{
					// Removes the package images named like slcb_5502CDGP230_*.bin, so the
					// checksum comparison covers the tools and the other files, not the selectable
					// firmware packages.
					if (Path.GetExtension(filename).Equals(".bin", StringComparison.OrdinalIgnoreCase)
					    && filename.Contains("slcb_5502CDGP230_",
					                         StringComparison.OrdinalIgnoreCase))
					{
						files.Remove(filename);
					}
				}

				Log.Debug($"Read {files.Count} entries from the DALI Gateway firmware folder " +
				          "(after processing)");
				return CompareChecksumData(verificationdata, files);
			}
			catch (Exception ex)
			{
				// Any exception while reading or comparing is logged and reported as a
				// verification failure, which DoFirmwareUpgrade maps to ExternalProcessFailed.
				Log.Error(ex);
				return false;
			}
		}
	}
}
