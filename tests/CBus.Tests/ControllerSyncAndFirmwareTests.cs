using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DynamicData;
using Ionic.Zip;
using System.Reactive.Linq;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The firmware update job: the updater view model and each device's path (the relay through the updater its view
/// model runs). The controller-sync jobs are in ControllerSyncTests.
/// </summary>
public sealed class ControllerSyncAndFirmwareTests
{
    /// <summary>
    /// No device attached: every check for a connected device answers false. (FirmwareService asks Windows' device
    /// management, which this machine lacks.) Counts the checks for the relay in bootloader mode.
    /// </summary>
    private sealed class NoDeviceAttached : IFirmwareService
    {
        public int BootloaderChecks;
        /// <summary>What a scan of Windows' devices would list: nothing, unless a test puts a device there.</summary>
        public readonly SourceCache<IUpgradableFirmwareDevice, string> Listed = new(d => d.DeviceInstanceId);
        public IObservableCache<IUpgradableFirmwareDevice, string> Devices => Listed.AsObservableCache();
        public bool IsUpgrading => false;
        public void AddDevice(string deviceid, string vid, string pid) { }
        public void ExtractVidAndPid(string deviceid, out string vid, out string pid) => (vid, pid) = (string.Empty, string.Empty);
        public string GetDali2GatewaySerialPortId() => string.Empty;
        public string GetDali2GatewayLineASerialPortId() => string.Empty;
        public string GetDali2GatewayLineBSerialPortId() => string.Empty;
        public string GetDinOutputControlSerialPortId() => string.Empty;
        public string GetEdltSerialPortId() => string.Empty;
        public string GetEdltNxpSerialPortId() => string.Empty;
        public string GetKeyInputSerialPortId() => string.Empty;
        public string GetOccupancySensorSerialPortId() => string.Empty;
        public bool IsDali2GatewayBootLoaderDeviceConnected() => false;
        public bool IsDali2GatewayFlashLoaderDeviceConnected() => false;
        public bool IsDali2GatewayLineASerialDeviceConnected() => false;
        public bool IsDali2GatewayLineBSerialDeviceConnected() => false;
        public bool IsDali2GatewaySerialDeviceConnected() => false;
        public bool IsDinOutputControlDeviceConnected() => false;
        public bool IsEdltDeviceConnnected() => false;
        public bool IsEdltNxpDeviceConnected() => false;
        public bool IsKeyInputSerialDeviceConnected() => false;
        public bool IsNccBootloaderDeviceConnected() { BootloaderChecks++; return false; }
        public bool IsSerialDeviceADigitalDimmer(string serialPortId) => false;
        public bool IsSerialDeviceARelay(string serialPortId) => false;
        public void RefreshAttachedDevices() { }
        public void RemoveDevice(string deviceid) { }
        public Task UpgradeSelectedDevicesAsync() => Task.CompletedTask;
    }

    [Fact]
    public void RelayUpdateWithNoDeviceAsksForBootloaderModeThenEndsInItsError()
    {
        // A relay package as the updater reads it: the four-channel image, its signature and the signing certificate.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var blhost = Path.Combine(folder, "blhost.exe");
        File.WriteAllText(blhost, string.Empty);
        var package = Path.Combine(folder, "RELDNxA-Firmware-1.3.0.zip");
        using var key = ECDsa.Create();
        var certificate = new CertificateRequest("CN=Relay firmware", key, HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var image = new byte[] { 1, 2, 3, 4 };
        using (var zip = new ZipFile { Password = "package" })
        {
            zip.AddEntry("RELDN4A-1.3.0.bin", image);
            zip.AddEntry("RELDN4A-1.3.0.sig", key.SignData(image, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
            zip.AddEntry("Relay.cer", certificate.Export(X509ContentType.Cert));
            zip.Save(package);
        }

        var service = new NoDeviceAttached();
        var updater = new RelayFirmwareUpdater(service) { Mode = FirmwareOperatingMode.Normal, ChannelCount = RelayChannelCount.FourChannel };
        var result = updater.UpgradeFirmware(new RelayUpgradeArgs { BlHostApplication = blhost, FirmwarePackage = package, PFunc = _ => "package", SerialPortId = "COM9" }, null);

        Assert.Equal(UpgradeResult.Failed, result.Result);
        Assert.Equal(IxneNor.CBus.Language.Firmware.Error_Common_EnterBootloaderMode, result.ResultText);
        Assert.True(service.BootloaderChecks > 1);
        Assert.Equal(FirmwareOperatingMode.Normal, updater.Mode);
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task UpdaterWithNoDeviceAttachedListsNoneAndCannotUpgrade()
    {
        // As MainViewModel opens the firmware page, then the user presses Refresh.
        var updater = new FirmwareUpdaterViewModel(new NoDeviceAttached(), null, new SchedulerService());
        await updater.RefreshDevices.Execute();

        Assert.Equal(0, updater.DeviceCount);
        Assert.Empty(updater.Devices);
        Assert.False(await updater.UpgradeDevices.CanExecute.FirstAsync());
    }

    [Fact]
    public async Task BootloaderDeviceIsListedButCannotBeUpgraded()
    {
        // A unit in bootloader mode, as FirmwareService lists it from the USB devices; the refresh selects the only one.
        var service = new NoDeviceAttached();
        service.Listed.AddOrUpdate(new BootLoaderFirmwareDeviceViewModel { DeviceInstanceId = @"USB\VID_15A2&PID_0073\1", OperatingMode = FirmwareOperatingMode.BootLoader, SerialPortId = string.Empty });
        var updater = new FirmwareUpdaterViewModel(service, null, new SchedulerService());
        await updater.RefreshDevices.Execute();

        var device = Assert.Single(updater.Devices);
        Assert.True(device.IsSelected);
        Assert.True(updater.HaveNonNormalOperatingModesConnected);
        Assert.False(await updater.UpgradeDevices.CanExecute.FirstAsync());
        await Assert.ThrowsAsync<NotSupportedException>(device.UpgradeDeviceAsync);
    }

    [Fact]
    public async Task DeviceUpdatesWithNoDeviceAttachedEndInTheirErrorResults()
    {
        // Each device as FirmwareService lists it from its serial port, then unplugged; the upgrade runs as
        // FirmwareService.UpgradeSelectedDevicesAsync runs it.
        var service = new NoDeviceAttached();
        var scheduler = new SchedulerService();
        var devices = new (BaseUpgradableFirmwareDeviceViewModel Device, UpgradeResult Result, string Text)[]
        {
            (new DigitalDimmerFirmwareDeviceViewModel(null, service, scheduler), UpgradeResult.Failed, IxneNor.CBus.Language.Firmware.Error_Common_DeviceConnection),
            (new KeyInputFirmwareDeviceViewModel(null, service, scheduler), UpgradeResult.DeviceConnection, IxneNor.CBus.Language.Firmware.Error_Common_DeviceConnection),
            (new Dali2GatewayFirmwareDeviceViewModel(null, service, scheduler), UpgradeResult.IncompatibleDevice, IxneNor.CBus.Language.Firmware.Error_Common_IncompatibleDevice),
            (new EdltFirmwareDeviceViewModel(null, scheduler), UpgradeResult.IncompatibleDevice, IxneNor.CBus.Language.Firmware.Error_Common_IncompatibleDevice),
        };
        foreach (var (device, result, text) in devices)
        {
            device.SerialPortId = "COM9";
            device.IsSelected = true;
            await device.UpgradeDeviceAsync();

            Assert.Equal((result, text), (device.Result.Result, device.Result.ResultText));
            Assert.False(device.IsExecuting);
        }
    }

    [Fact]
    public void GatewayPluggedInInBootloaderOrFlashloaderModeIsAdded()
    {
        // As Windows reports a DALI-2 gateway arriving on USB in each of its two HID modes.
        foreach (var (vid, pid, mode) in new[] { ("1FC9", "0135", FirmwareOperatingMode.BootLoader), ("15A2", "0073", FirmwareOperatingMode.FlashLoader) })
        {
            var service = new FirmwareService();
            var id = $@"USB\VID_{vid}&PID_{pid}\1";
            service.AddDevice(id, vid, pid);

            var gateway = Assert.IsType<Dali2GatewayFirmwareDeviceViewModel>(service.Devices.Lookup(id).Value);
            Assert.Equal(mode, gateway.OperatingMode);
        }
    }

    [Fact]
    public void AddingAUnitTheScanListedAsNccBootloaderKeepsItsEntry()
    {
        // The refresh scan (Windows' device management, which this machine lacks) listed this 15A2/0073 unit as an
        // NCC unit in bootloader mode; then Windows reports the same device again.
        var service = new FirmwareService();
        var id = @"USB\VID_15A2&PID_0073\1";
        var listed = (SourceCache<IUpgradableFirmwareDevice, string>)typeof(FirmwareService).GetField("devices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(service)!;
        listed.AddOrUpdate(new BootLoaderFirmwareDeviceViewModel { DeviceInstanceId = id, OperatingMode = FirmwareOperatingMode.BootLoader, SerialPortId = string.Empty });
        service.AddDevice(id, "15A2", "0073");

        Assert.Equal(FirmwareOperatingMode.BootLoader, Assert.IsType<BootLoaderFirmwareDeviceViewModel>(service.Devices.Lookup(id).Value).OperatingMode);
    }
}
