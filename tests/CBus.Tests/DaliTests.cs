using System.Reactive.Linq;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The DALI jobs through DaliLineViewModel, its readdress dialog's view model and the deployment queue (see
/// <see cref="JobTestBase"/>), on a DALI-2 gateway (unit type SYS_DAL2) at unit 10 of network 254 whose line A holds
/// an LED driver at short address 3 and a lamp ballast at 5. The scan and readdress tests need the stand-in's DALI
/// devices, sessions and line commands (issue 13) and its AddLiveDaliDevices; they are skipped until it has them.
/// </summary>
public sealed class DaliTests : JobTestBase
{
    private const string NeedsStandIn = "Needs the stand-in's live DALI devices, session data and AddLiveDaliDevices (issue 13).";

    [Fact(Skip = NeedsStandIn)]
    public async Task ScanExtractsTheLineListsItsDevicesAndReadsScanned()
    {
        var line = await ScanLineAAsync();

        Assert.Equal(DaliLineViewModel.NetworkStatusEnum.Scanned, line.NetworkStatus);
        Assert.Equal(new[] { 3, 5 }, ShortAddresses(line));
    }

    [Fact(Skip = NeedsStandIn)]
    public async Task ReaddressMovesOneDeviceAndSwapExchangesTwo()
    {
        var line = await ScanLineAAsync();
        var led = line.NetworkDevices.Single(d => d.ShortAddress == 3).DeviceType;
        var ballast = line.NetworkDevices.Single(d => d.ShortAddress == 5).DeviceType;

        var readdress = new ReaddressDaliNetworkDeviceShortAddressViewModel(254, 10, 0, line.NetworkDevices, 3) { SelectedAddress = 7 };
        await readdress.Readdress.Execute();
        Assert.True(readdress.DialogResult);
        await WaitUntilAsync(() => ShortAddresses(line).SequenceEqual(new[] { 5, 7 }));
        Assert.Equal(led, line.NetworkDevices.Single(d => d.ShortAddress == 7).DeviceType);

        // The service call of the line's Swap command (checking rows also opens the WPF property editor).
        await Get<IDeviceService>().SwapTwoDaliNetworkDeviceAsync(254, 10, 0, 5, 7);
        await WaitUntilAsync(() => line.NetworkDevices.Any(d => d.ShortAddress == 5 && d.DeviceType == led));
        Assert.Equal(ballast, line.NetworkDevices.Single(d => d.ShortAddress == 7).DeviceType);
    }

    [Fact]
    public async Task SaveToNvmRunsOnTheGatewayAndFailsOnAnotherUnit()
    {
        await AddGatewayAsync();
        var queue = Get<IDeploymentQueueService>();

        // As DaliLineViewModel queues it after a deploy.
        var job = queue.CreateSaveToNvmDaliJob("Home", 254, 10, 0, "Line A");
        await queue.AddJobAsync(job);
        await job.Completion;
        Assert.Equal(NetworkJobState.Completed, job.State);

        var nogateway = queue.CreateSaveToNvmDaliJob("Home", 254, 11, 0, "Line A");
        await queue.AddJobAsync(nogateway);
        await Assert.ThrowsAsync<CommandException>(() => nogateway.Completion);
        Assert.Equal(NetworkJobState.Error, nogateway.State);
    }

    /// <summary>Project Home, network 254 open, a DALI-2 gateway added at unit 10 as the library adds it.</summary>
    private async Task AddGatewayAsync()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);
        await Get<IDeviceService>().AddDevice(254, "SYS_DAL2", "5.0.4", "DALI2GW", unitaddress: 10);
    }

    /// <summary>The gateway with two devices on its line A, scanned from the line's view model as the Scan button does.</summary>
    private async Task<DaliLineViewModel> ScanLineAAsync()
    {
        await AddGatewayAsync();
        // One live DALI device a line: network, gateway unit, line (A or B), short address, device type.
        ((dynamic)server).AddLiveDaliDevices("254 10 A 3 LED\n254 10 A 5 LAMP");

        var line = new DaliLineViewModel(254, 10, 0);
        line.Activator.Activate();
        await line.QuickScanNetwork.Execute();
        // The command returns once the scan is started; the line reads Scanned when it completes.
        await WaitUntilAsync(() => line.NetworkStatus == DaliLineViewModel.NetworkStatusEnum.Scanned);
        return line;
    }

    private static int[] ShortAddresses(DaliLineViewModel line) => line.NetworkDevices.Select(d => d.ShortAddress).Order().ToArray();

    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(100);
        }
    }
}
