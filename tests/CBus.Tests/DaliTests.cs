using System.Reactive.Linq;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The DALI jobs through DaliLineViewModel, the DALI library, the DALI dialogs' view models and the deployment queue
/// (see <see cref="JobTestBase"/>), on a DALI-2 gateway (unit type SYS_DAL2) at unit 10 of network 254 whose line A
/// holds an LED driver at short address 3 and a lamp ballast at 5.
/// </summary>
public sealed class DaliTests : JobTestBase
{
    /// <summary>
    /// The same session name goes to both the DALI set and the DALI get command in the deploy test,
    /// so the value written to the project and the value read back after the scan pass through one
    /// session.
    /// </summary>
    private const string Session = "SSLCv2_DaliQueue_Home_N254_U10";

    [Fact]
    public async Task GatewayLinesShowWhenTheNetworksLoad()
    {
        await AddGatewayAsync();
        // The live line list is emptied first, so the assertion below sees only the lines that
        // LoadNetworksAsync itself adds for the gateway.
        var live = Get<ILiveNetworkService>();
        live.ClearAllDaliLines(254);

        await Get<INetworkService>().LoadNetworksAsync();

        // Lines are numbered from 0 (DaliLineViewModel(254, 10, 0) is line A), so a two-line
        // gateway gives 0 and 1; Order() removes any dependence on the order the items arrive in.
        Assert.Equal(new[] { 0, 1 }, live.LiveDaliNetworks.Items.Where(l => l.NetworkAddress == 254 && l.Address == 10).Select(l => l.LineNumber).Order());
    }

    [Fact]
    public async Task ScanExtractsTheLineListsItsDevicesAndReadsScanned()
    {
        var line = await ScanLineAAsync();

        Assert.Equal(DaliLineViewModel.NetworkStatusEnum.Scanned, line.NetworkStatus);
        // With no extra devices, the seeded line A holds the LED at 3 and the lamp at 5.
        Assert.Equal(new[] { 3, 5 }, ShortAddresses(line));
    }

    [Fact]
    public async Task ScanOpensTheClosedNetworkAndReadsScanned()
    {
        await AddGatewayAsync();
        // Closing the network here means the quick scan below has to bring the network back up
        // before it can reach Scanned.
        await Get<INetworkService>().CloseNetworkAsync(254);
        var line = new DaliLineViewModel(254, 10, 0);
        line.Activator.Activate();

        await line.QuickScanNetwork.Execute();
        await WaitUntilAsync(() => line.NetworkStatus == DaliLineViewModel.NetworkStatusEnum.Scanned);

        Assert.Equal(DaliLineViewModel.NetworkStatusEnum.Scanned, line.NetworkStatus);
        Assert.Equal(new[] { 3, 5 }, ShortAddresses(line));
    }

    [Fact]
    public async Task ReaddressMovesOneDeviceAndSwapExchangesTwo()
    {
        var line = await ScanLineAAsync();
        // Device types are captured before any move, so the later asserts can check that each
        // device keeps its identity when its address changes.
        var led = line.NetworkDevices.Single(d => d.ShortAddress == 3).DeviceType;
        var ballast = line.NetworkDevices.Single(d => d.ShortAddress == 5).DeviceType;

        var readdress = new ReaddressDaliNetworkDeviceShortAddressViewModel(254, 10, 0, line.NetworkDevices, 3) { SelectedAddress = 7 };
        await readdress.Readdress.Execute();
        Assert.True(readdress.DialogResult);
        // Readdressing 3 to 7 leaves the lamp at 5 alone, so the sorted addresses become {5, 7},
        // and the LED's type must now sit at 7.
        await WaitUntilAsync(() => ShortAddresses(line).SequenceEqual(new[] { 5, 7 }));
        Assert.Equal(led, line.NetworkDevices.Single(d => d.ShortAddress == 7).DeviceType);

        // The service call of the line's Swap command (checking rows also opens the WPF property editor).
        await Get<IDeviceService>().SwapTwoDaliNetworkDeviceAsync(254, 10, 0, 5, 7);
        // After the swap of 5 and 7 the LED is back at 5 and the lamp sits at 7, so each device
        // has taken the other's address.
        await WaitUntilAsync(() => line.NetworkDevices.Any(d => d.ShortAddress == 5 && d.DeviceType == led));
        Assert.Equal(ballast, line.NetworkDevices.Single(d => d.ShortAddress == 7).DeviceType);
    }

    [Fact]
    public async Task LibraryAddPutsADeviceOnTheLineAndProjectReaddressGivesItAShortAddress()
    {
        await AddGatewayAsync();
        await LibraryAddAsync("DALI_ECG_DT6");
        var channel = (await ProjectChannelsAsync()).Single();
        // A channel added from the library starts with short address -1 and has no live address
        // yet; the readdress below assigns one.
        Assert.Equal(-1, channel.ShortAddress);

        var line = new DaliLineViewModel(254, 10, 0);
        line.Activator.Activate();
        await line.Refresh.Execute();
        await WaitUntilAsync(() => line.ProjectChannelsList.Count == 1);
        var row = line.ProjectChannelsList.Single();
        // The -1 passed here is the channel's current short address, and the object, device and
        // channel indices come from the refreshed row, which is why the test waits for that row to
        // appear first.
        var readdress = new ReaddressDaliProjectDeviceShortAddressViewModel("Home", 254, 10, line.ProjectDevices, 0, -1, row.ObjectId.Value, row.DeviceIndex.Value, row.ChannelIndex.Value) { SelectedAddress = 7 };
        await readdress.Readdress.Execute();

        Assert.Equal(7, (await ProjectChannelsAsync()).Single().ShortAddress);
    }

    [Fact]
    public async Task RefreshReturnsOnceTheProjectDevicesAreListed()
    {
        await AddGatewayAsync();
        await LibraryAddAsync("DALI_ECG_DT6");
        var line = new DaliLineViewModel(254, 10, 0);
        line.Activator.Activate();

        // There is no polling before the assert, so the test holds only if Refresh completes after
        // the project rows are filled.
        await line.Refresh.Execute();

        Assert.Single(line.ProjectChannelsList);
    }

    [Fact]
    public async Task TwoLibraryAddsOnOneLineGetDifferentObjectIds()
    {
        await AddGatewayAsync();
        await LibraryAddAsync("DALI_ECG_DT6", "DALI_ECG_GENERIC_x2");

        // The DT6 adds one channel and the two-channel generic device adds two, giving three
        // channels whose object ids must read 0, 1 and 2 with no repeats.
        Assert.Equal(new[] { 0, 1, 2 }, (await ProjectChannelsAsync()).Select(c => c.DaliOid).Order());
    }

    [Fact]
    public async Task LibraryAddTurnsOffOnceTheLineHolds64Channels()
    {
        await AddGatewayAsync();
        var library = new DaliLibraryViewModel(254, 10, 0);
        await library.Load.Execute();
        await WaitUntilAsync(() => library.LibraryUnits.Count > 0);
        library.SelectedCatalogDevice = library.LibraryUnits.First(u => u.NameKey == "DALI_ECG_GENERIC_x2");
        // FirstAsync reads the command's current can-execute value, which is true on an empty
        // line.
        Assert.True(await library.Add.CanExecute.FirstAsync());

        // The selection stays on the two-channel device while 32 of it fill the line.
        for (var i = 0; i < 32; i++)
        {
            await library.Add.Execute();
        }

        // 32 adds of a two-channel device put 32 × 2 = 64 channels on the line, and the command
        // must then refuse another add.
        Assert.Equal(64, (await ProjectChannelsAsync()).Length);
        Assert.False(await library.Add.CanExecute.FirstAsync());
    }

    [Fact]
    public async Task CancelScanStopsTheLineScanAndTheNextScanRuns()
    {
        await AddGatewayAsync();
        var line = new DaliLineViewModel(254, 10, 0);
        line.Activator.Activate();
        await line.QuickScanNetwork.Execute();
        // Waiting for the searching message makes sure the cancel lands on a scan that is actually
        // running, not on one that has yet to start.
        await WaitUntilAsync(() => line.NetworkStatusMessage == Networks.DaliDeviceWorkspace_SearchingForDaliDevices);

        await line.CancelScanNetwork.Execute();

        // The scan's job is the last one queued; when cancelled, its Completion throws
        // CommandCancelledException and the line falls back to Open.
        await Assert.ThrowsAsync<CommandCancelledException>(() => Get<IDeploymentQueueService>().Jobs.Items.Last().Completion);
        Assert.Equal(DaliLineViewModel.NetworkStatusEnum.Open, line.NetworkStatus);
        // A second scan on the same line must still run to Scanned and find both seeded devices,
        // so the cancel leaves no stale job behind.
        await line.QuickScanNetwork.Execute();
        await WaitUntilAsync(() => line.NetworkStatus == DaliLineViewModel.NetworkStatusEnum.Scanned);
        Assert.Equal(new[] { 3, 5 }, ShortAddresses(line));
    }

    [Fact]
    public async Task FullScanAndExtractAllPutTheLineIntoTheProjectReconciled()
    {
        await AddGatewayAsync();
        // The DALI catalog is loaded before extraction so that extracted devices can be matched to
        // catalog entries.
        await Get<ICatalogService>().LoadDALICatalog();
        // A gateway still at its factory settings has nothing to extract: program it first, as a deploy does.
        var queue = Get<IDeploymentQueueService>();
        var nvm = queue.CreateSaveToNvmDaliJob("Home", 254, 10, 0, "Line A");
        await queue.AddJobAsync(nvm);
        await nvm.Completion;
        var line = new DaliLineViewModel(254, 10, 0);
        line.Activator.Activate();
        await line.FullScanNetwork.Execute();
        // A full scan has both to succeed and to reach Scanned before ExtractAll runs; if
        // ExtractAll ran earlier it would see an incomplete scan.
        await WaitUntilAsync(() => line.FullScanSuccess && line.NetworkStatus == DaliLineViewModel.NetworkStatusEnum.Scanned);

        await line.ExtractAll.Execute();

        var channels = await ProjectChannelsAsync();
        // Extraction creates project channels at the live addresses 3 and 5, and each one is
        // marked reconciled with its live device.
        Assert.Equal(new[] { 3, 5 }, channels.Select(c => c.ShortAddress).Order());
        Assert.All(channels, c => Assert.True(c.Reconciled));
    }

    [Fact]
    public async Task ReconcileMovesTheDeviceToTheProjectAddress()
    {
        var line = await ScanLineAAsync();
        // The project LED sits at 7 while the live LED sits at 3, so the reconcile has to move the
        // live device to the project's address.
        var channel = await AddProjectLedAsync(7);

        await Get<IDeviceService>().ReconcileDaliDevice(254, 10, "Home", 1, 1, 0, 3, channel.DaliOid);

        Assert.True((await ProjectChannelsAsync()).Single().Reconciled);
        await line.Refresh.Execute();
        await WaitUntilAsync(() => line.NetworkDevices.Any(d => d.ShortAddress == 7 && d.ExistsInProject == "Reconciled"));
        // After the move the live line reads {5, 7}: the LED left 3 for 7, and the lamp stays at
        // 5.
        Assert.Equal(new[] { 5, 7 }, ShortAddresses(line));
    }

    [Fact]
    public async Task DeployWritesTheProjectSettingsToTheDevice()
    {
        var line = await ScanLineAAsync();
        // Here the project and live addresses agree (3), so reconciling moves nothing and only
        // links the two.
        var channel = await AddProjectLedAsync(3);
        await Get<IDeviceService>().ReconcileDaliDevice(254, 10, "Home", 1, 1, 0, 3, channel.DaliOid);
        // A project setting changed and saved, as the property editor saves it.
        await cgate.SendDaliSetCommandAsync(Session, "/catalog/line[1]/device[1]/channels[1]/daliEcg/commonParams102/maximumLevel", "200");
        await cgate.TrySendSaveDaliSession("Home", 254, 10);
        // The refresh and the wait make sure the line lists both the project row at 3 and the
        // reconciled live device before Deploy reads them.
        await line.Refresh.Execute();
        await WaitUntilAsync(() => line.ProjectChannelsList.Any(r => r.ShortAddress == 3) && line.NetworkDevices.Any(d => d.ShortAddress == 3 && d.ExistsInProject == "Reconciled"));

        await line.Deploy.Execute();

        // A new scan (the Scan button's) reads the device back from the line.
        await Get<ILiveNetworkService>().StartDaliNetworkCondQuickScan(254, 10, 0);
        // The value 200 can only come from the deploy, because it was set on the project side
        // alone; the quick scan above refreshes the live data before it is read.
        Assert.Equal("200", await cgate.SendDaliGetCommandAsync(Session, "cdg/line[1]/ecg[4]/commonParams102/maximumLevel"));
    }

    [Fact]
    public async Task ReplaceGivesTheMissingDevicesAddressToAnotherAfterWinkingIt()
    {
        // The extra seed adds an LED at 4 flagged missing, so line A holds LEDs at 3 and 4
        // (missing) and the lamp at 5.
        var line = await ScanLineAAsync("254 10 A 4 LED missing");
        var replace = new ReplaceDaliNetworkDeviceViewModel(254, 10, 0, line.NetworkDevices, 4);
        replace.Activator.Activate();
        // Once activated, the replace view model preselects address 3 as the device to take over
        // the missing address 4.
        Assert.Equal(3, replace.SelectedAddress);

        await replace.Identify.Execute();
        await replace.Replace.Execute();

        Assert.True(replace.DialogResult);
        // The device from 3 now sits at 4, giving {4, 5}, and the entry at 4 no longer reads as
        // missing.
        await WaitUntilAsync(() => ShortAddresses(line).SequenceEqual(new[] { 4, 5 }));
        Assert.False(line.NetworkDevices.Single(d => d.ShortAddress == 4).IsMissing);
    }

    [Fact]
    public async Task FiftyFiftyFindsTheLitDeviceAndReconcilesIt()
    {
        var line = await ScanLineAAsync("254 10 A 6 LED\n254 10 A 9 LED\n254 10 A 12 LED");
        await AddProjectLedAsync(20);
        await line.Refresh.Execute();
        await WaitUntilAsync(() => line.ProjectChannelsList.Any(r => r.ShortAddress == 20));
        // Each project row is wrapped for the fifty-fifty view model; here that is just the LED at
        // 20.
        var fifty = new FiftyFiftyTransactionViewModel(254, 10, 0, "Home", line.ProjectChannelsList.Select(r => new DaliFiftyReconcileProjectDeviceRowModel(r)).ToArray());

        // The line flashes, then the LEDs light in halves; the user answers whether the one at 9 is lit.
        await fifty.YesCommand.Execute();
        // The two Yes answers move the dialog through the flash step and into halving; this
        // follows the order in the comment above.
        await fifty.YesCommand.Execute();
        // Each answer halves the lit LEDs; the loop answers Yes while the LED at 9 is lit and No
        // otherwise, and stops after five answers or once a match is reconciled.
        for (var i = 0; i < 5 && !fifty.Reconciled; i++)
        {
            await (fifty.NetworkDevices.Any(d => d.ShortAddress == 9 && d.IsTurnedOn) ? fifty.YesCommand : fifty.NoCommand).Execute();
        }

        Assert.True(fifty.Reconciled);
        await line.Refresh.Execute();
        await WaitUntilAsync(() => line.NetworkDevices.Any(d => d.ShortAddress == 20 && d.ExistsInProject == "Reconciled"));
        // The found LED is moved from 9 to the project's address 20, so 9 is empty after the
        // refresh.
        Assert.DoesNotContain(9, ShortAddresses(line));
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

        // Unit 11 holds no gateway, so the same job fails: Completion throws CommandException and
        // the job ends in state Error.
        var nogateway = queue.CreateSaveToNvmDaliJob("Home", 254, 11, 0, "Line A");
        await queue.AddJobAsync(nogateway);
        await Assert.ThrowsAsync<CommandException>(() => nogateway.Completion);
        Assert.Equal(NetworkJobState.Error, nogateway.State);
    }

    [Fact]
    public void LineBSavesAfterALoadWithoutItsObjectProperties()
    {
        // Line B as read with its scene trigger maps but no object-property keys, which load defaults.
        var lineB = Enumerable.Range(1, 17).ToDictionary(i => DaliConstants.KeyDaliSceneTriggerMapsX(i), _ => "{\"actionSelector\":{},\"triggerGroup\":255}");
        var gateway = (SysDal2Device)DeviceFactory.GetDeviceByUnitType("SYS_DAL2", "DALI2GW");
        var unit = new Dictionary<string, string> { ["OID"] = "3", ["Address"] = "10", ["UnitName"] = "DALI2GW", ["TagName"] = "DALI2GW" };
        // Index 1 in the last dictionary is line B's attribute set, and line B is also what the
        // assert reads back.
        gateway.InitialiseFromAttributes(new Dictionary<AttribueDetail, IDictionary<string, string>> { [AttribueDetail.BaseDbAttribute] = unit },
            new Dictionary<string, string>(), new Dictionary<string, string>(), new Dictionary<int, IDictionary<string, string>> { [1] = lineB });

        gateway.SerialiseAllAttributes(out _, out _, out _, out var dali);

        // The object property that was never stored must serialise from its defaults, which give
        // group address 255.
        Assert.Equal(255, DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(dali[1][DaliConstants.KeyDaliObjectPropertiesX(65)]).GroupAddress);
    }

    [Fact]
    public void GatewayWithFirmwareButNoStoredConfigVersionLoadsItsLines()
    {
        // Firmware 5.0.4 on the unit, no config version stored with the gateway yet; line B as in the test above.
        var lineB = Enumerable.Range(1, 17).ToDictionary(i => DaliConstants.KeyDaliSceneTriggerMapsX(i), _ => "{\"actionSelector\":{},\"triggerGroup\":255}");
        // The gateway parameters sit under index -1 and hold the literal string "null" for the
        // config version and the error report.
        var gatewayparams = new Dictionary<string, string> { ["configVersion"] = "null", ["networkPathErrorReportAndMeasurements"] = "null" };
        var gateway = (SysDal2Device)DeviceFactory.GetDeviceByUnitType("SYS_DAL2", "DALI2GW");
        var unit = new Dictionary<string, string> { ["OID"] = "3", ["Address"] = "10", ["UnitName"] = "DALI2GW", ["TagName"] = "DALI2GW", ["Version"] = "5.0.4" };
        gateway.InitialiseFromAttributes(new Dictionary<AttribueDetail, IDictionary<string, string>> { [AttribueDetail.BaseDbAttribute] = unit },
            new Dictionary<string, string>(), new Dictionary<string, string>(), new Dictionary<int, IDictionary<string, string>> { [-1] = gatewayparams, [1] = lineB });

        gateway.SerialiseAllAttributes(out _, out _, out _, out var dali);

        Assert.Equal(255, DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(dali[1][DaliConstants.KeyDaliObjectPropertiesX(65)]).GroupAddress);
    }

    /// <summary>Project Home, network 254 open, a DALI-2 gateway added at unit 10 as the library adds it.</summary>
    private async Task AddGatewayAsync(string more = "")
    {
        // One live DALI device a line: network, gateway unit, line (A or B), short address, device type [missing].
        server.AddLiveDaliDevices("254 10 A 3 LED\n254 10 A 5 LAMP\n" + more);
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);
        // The firmware version passed here is the same 5.0.4 the standalone gateway tests give the
        // unit.
        await Get<IDeviceService>().AddDevice(254, "SYS_DAL2", "5.0.4", "DALI2GW", unitaddress: 10);
    }

    /// <summary>Devices of these types added to line A from the DALI library, one after the other.</summary>
    private static async Task LibraryAddAsync(params string[] types)
    {
        // One library view model serves every add, so the selection changes between adds while the
        // loaded list stays the same.
        var library = new DaliLibraryViewModel(254, 10, 0);
        await library.Load.Execute();
        await WaitUntilAsync(() => library.LibraryUnits.Count > 0);
        foreach (var type in types)
        {
            library.SelectedCatalogDevice = library.LibraryUnits.First(u => u.NameKey == type);
            await library.Add.Execute();
        }
    }

    /// <summary>The gateway's line A scanned from the line's view model as the Scan button does.</summary>
    private async Task<DaliLineViewModel> ScanLineAAsync(string more = "")
    {
        await AddGatewayAsync(more);
        var line = new DaliLineViewModel(254, 10, 0);
        line.Activator.Activate();
        await line.QuickScanNetwork.Execute();
        // The command returns once the scan is started; the line reads Scanned when it completes.
        await WaitUntilAsync(() => line.NetworkStatus == DaliLineViewModel.NetworkStatusEnum.Scanned);
        return line;
    }

    /// <summary>An LED driver from the DALI library on the project's line A, at a short address.</summary>
    private async Task<DaliDeviceChannelSummary> AddProjectLedAsync(int shortaddress)
    {
        var devices = Get<IDeviceService>();
        // The nested array gives the device one channel, of DT6 type.
        await devices.AddDaliDevice(254, 10, 0, "DALI_ECG_DT6", [[DaliCatalogChannelType.P207_DT6]]);
        var channel = (await ProjectChannelsAsync()).Single();
        // The reassign starts from the channel's current short address and object id; the returned
        // summary was read before the move, so callers use only its DaliOid.
        await devices.ReassignProjectDeviceShortAddressToOidAsync(254, 10, "Home", 1, 1, 0, channel.ShortAddress, channel.DaliOid, shortaddress);
        return channel;
    }

    private static async Task<DaliDeviceChannelSummary[]> ProjectChannelsAsync() =>
        (await Get<IDeviceService>().GetDaliDevicesAsync(254, 10, 0)).SelectMany(d => d.Channels).ToArray();

    private static int[] ShortAddresses(DaliLineViewModel line) => line.NetworkDevices.Select(d => d.ShortAddress).Order().ToArray();

    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        // This polls at most 100 times at 100 ms, about ten seconds, and returns without throwing
        // on timeout, so the caller's next assert reports the failure.
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task SceneActionSelectorListsLevelsOfTheGroupObjectThatReplacedItsOwn()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.LoadApplicationsAsync();
        await networks.CreateGroupAsync(254, 202, 5, "Scene");
        // Groups are loaded for every application so that the trigger group can resolve group 5 on
        // application 202 when it is selected.
        foreach (var application in networks.LookupNetwork(254).ObservableApplicationsCache.Keys.ToList()) await networks.LoadGroupsForApplicationAsync(254, application);
        var gateway = (SysDal2Device)DeviceFactory.GetDeviceByUnitType("SYS_DAL2", "DALI2GW");
        gateway.NetworkAddress = 254;
        // The gateway is built standalone; only its network address links it to the loaded
        // project's network 254.
        var map = gateway.LineA.SceneTriggerMap[0];
        map.TriggerGroup.SelectedGroupAddress = 5;
        // The pause lets the trigger group's selection take effect before the server data changes.
        await Task.Delay(500);

        // A level added on the server, then the application edited: its groups are read again as new objects.
        await cgate.SendDBAddSafeCommandAsync("254/202/5", "Level", "3", "Added");
        // Editing the application reloads its groups as new objects, replacing the one the trigger
        // group had picked up.
        await networks.EditApplicationAsync(254, 202, "Renamed", string.Empty);
        await Task.Delay(500);

        // The level must appear in the action selector's list, which means the selector follows
        // the group object that replaced the old one.
        Assert.Contains(map.ActionSelectors[1].LevelItemsSource, level => level.Address == 3);
    }
}
