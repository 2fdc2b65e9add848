/*
 * Drives the program's property editor service and deployment queue against the test server's
 * relay and dimmer units at address 12 on network 254. Most tests open project "Home" with that
 * network through the base class, add the unit to the project, the server's live units or both,
 * and load it into the editor through its private loader. They then change, save, cancel or reset
 * properties, or queue extract and deploy jobs, and read the result back. The constructor fills
 * the static DeviceRegistry with group agents and Dispose empties it. Other tests follow network,
 * application and group objects through the TryLatest* observables after the caches replace them.
 */
using System.Reflection;
using System.Reactive.Subjects;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using DynamicData;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Controls;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;
using System.Reactive.Linq;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The properties and deploy/extract jobs through CBus.Commission's PropertyEditorService and DeploymentQueueService, joined as
/// MainWindow.RegisterServices joins them (see <see cref="JobTestBase"/>), against the stand-in's relay units.
/// </summary>
public sealed class PropertiesAndDeploymentTests : JobTestBase
{
    /// <summary>The group agents for relay and dimmer units, as MainWindow.InitializeDeviceRegistry registers them.</summary>
    public PropertiesAndDeploymentTests()
    {
        // The registry is static, so clearing it first means every test starts from exactly these
        // three agents, whatever an earlier test left registered.
        DeviceRegistry.ClearGroupRegistry();
        DeviceRegistry.RegisterGroupAgents(transtype: "DefaultGroupAgent", agent: new OldDinRailOutputGroupAgent());
        DeviceRegistry.RegisterGroupAgents(transtype: "DIMDD4", agent: new CBusDIMDD4CGateAgent());
        DeviceRegistry.RegisterGroupAgents(transtype: "RELDN4A", agent: new RELDN4AGateAgent());
    }

    /// <summary>
    /// Empties the static registry before the base teardown, so the agents registered in the
    /// constructor do not stay registered for tests in other classes.
    /// </summary>
    public override void Dispose()
    {
        DeviceRegistry.ClearGroupRegistry();
        base.Dispose();
    }

    /// <summary>
    /// A live unit line in the same form the other tests pass to AddLiveUnits: network 254, address
    /// 12, unit type RELDN4A, catalogue 5504RDN, serial 1234.5678 and version 2.1.0, matching the
    /// AddDevice calls below.
    /// </summary>
    private const string Relay = "254 12 RELDN4A 5504RDN 1234.5678 2.1.0";

    /// <summary>
    /// Display arguments for the unit at 254/12 in project "Home"; the tests pass true when they
    /// read the live unit and false when they read the project's copy.
    /// </summary>
    private static PropertyEditorDisplayArgs Unit(bool fromnetwork) => new(PropertyEditorObjectType.CBusDevice, string.Empty, 254, 12, fromnetwork, "Home");

    /// <summary>
    /// The save arguments name the same network, project and unit as Unit, so every save targets
    /// the object ShowUnitAsync put on show.
    /// </summary>
    private static readonly PropertyEditorSaveArgs Save = new(254, "Home", 12);

    /// <summary>
    /// Queues the job and waits for its Completion or 30 seconds, whichever comes first; a timeout
    /// does not throw, so the caller's State assertion reports a stuck job instead of the test
    /// hanging.
    /// </summary>
    private static async Task<INetworkJob> RunAsync(IDeploymentQueueService queue, INetworkJob job)
    {
        await queue.AddJobAsync(job);
        await Task.WhenAny(job.Completion, Task.Delay(TimeSpan.FromSeconds(30)));
        return job;
    }

    /// <summary>
    /// Shows the unit as DisplaySingleObjectAsync does: loaded by GetSingleObjectAsync, then the only shown object.
    /// The Display* and Clear* methods themselves can't run here: their error paths name System.Windows.Application,
    /// and WPF doesn't load on this machine. The service's own test hook holds the shown objects.
    /// </summary>
    private static async Task<BaseRELDN> ShowAsync(IPropertyEditorService properties, bool fromnetwork) =>
        Assert.IsAssignableFrom<BaseRELDN>(await ShowUnitAsync(properties, fromnetwork));

    /// <summary>
    /// Invokes the service's private loader by reflection, then makes the loaded unit the only
    /// shown object, which is what CancelChangesAsync and the window's reset act on.
    /// </summary>
    private static async Task<IPropertyEditorObject> ShowUnitAsync(IPropertyEditorService properties, bool fromnetwork)
    {
        var load = typeof(PropertyEditorService).GetMethod("GetSingleObjectAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
        // The cast must match the private method's return type exactly, or it throws
        // InvalidCastException; Invoke passes the display arguments as its single parameter.
        var unit = await (Task<IPropertyEditorObject?>)load.Invoke(properties, new object[] { Unit(fromnetwork) })!;
#pragma warning disable CS0618 // the first commit's test hook
        // The hook is marked obsolete, so CS0618 is silenced just around this call.
        var shown = ((PropertyEditorService)properties)._Test_ExposeDataobjectsSourceCache();
#pragma warning restore CS0618
        // Clearing before adding means a second show in the same test replaces the unit instead of
        // adding another, which is why Assert.Single over DataObjects holds later.
        shown.Clear();
        shown.AddOrUpdate(unit!);
        return unit!;
    }

    /// <summary>
    /// The network's groups loaded, as the explorer has them: a unit's group pickers then load none themselves on
    /// the thread pool, where a load still running when the test ends would fail with no dialog service.
    /// </summary>
    private static async Task LoadGroupsAsync(INetworkService networks)
    {
        // ToList copies the cached applications, so the loop does not enumerate the cache while
        // the awaited group loads run.
        foreach (var application in networks.LookupNetwork(254).ObservableApplicationsCache.Items.ToList())
        {
            await networks.LoadGroupsForApplicationAsync(254, application.Address);
        }
    }

    [Fact]
    public async Task ProjectRelayLoadsChangesSavesAndReadsBackThenCancelAndResetRestoreIt()
    {
        var networks = await OpenProjectWithNetworkAsync();
        // Puts the relay in the project at 254/12 with the serial and version of the Relay line,
        // so project and live reads describe the same unit.
        await Get<IDeviceService>().AddDevice(254, "RELDN4A", "2.1.0", "5504RDN", "1234.5678", 12, false, "RELAY12", "RELAY12");
        await LoadGroupsAsync(networks);
        var properties = Get<IPropertyEditorService>();
        // The window is built with no unit; later its reset brings back the value of the unit
        // ShowUnitAsync put on show.
        var window = new PropertyEditorViewModel();

        var relay = await ShowAsync(properties, false);
        // Any property change marks the unit modified, which the save then writes.
        relay.ErrorReporting.ErrorReportAdvanced.CbusVoltageWarningSetThreshold = 22;
        Assert.True(relay.IsModified);
        // With the unit loaded from the project and no secondary save chosen, the save writes only
        // to the project; showing the unit again proves 22 was stored.
        await properties.SaveChangesAsync(Save);
        Assert.Equal(22, (await ShowAsync(properties, false)).ErrorReporting.ErrorReportAdvanced.CbusVoltageWarningSetThreshold);

        // Cancel re-initialises the unit from the attributes it was loaded with.
        relay = Assert.IsAssignableFrom<BaseRELDN>(Assert.Single(properties.DataObjects.Items));
        relay.ErrorReporting.ErrorReportAdvanced.CbusVoltageWarningSetThreshold = 24;
        // Cancel reloads from the attributes of the last load, which hold the saved 22, so 24 is
        // dropped and IsModified is false again.
        await properties.CancelChangesAsync();
        Assert.Equal(22, relay.ErrorReporting.ErrorReportAdvanced.CbusVoltageWarningSetThreshold);
        Assert.False(relay.IsModified);

        // Reset, in the Properties window, does the same for the one unit shown.
        relay.ErrorReporting.ErrorReportAdvanced.CbusVoltageWarningSetThreshold = 24;
        await window.ResetDevice.Execute();
        Assert.Equal(22, relay.ErrorReporting.ErrorReportAdvanced.CbusVoltageWarningSetThreshold);
    }

    [Fact]
    public async Task OverTemperatureThresholdsOfferDisabledAsTheUnitStoresIt()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await Get<IDeviceService>().AddDevice(254, "RELDN4A", "2.1.0", "5504RDN", "1234.5678", 12, false, "RELAY12", "RELAY12");
        await networks.LoadApplicationsAsync();
        await LoadGroupsAsync(networks);

        var advanced = (await ShowAsync(Get<IPropertyEditorService>(), false)).ErrorReporting.ErrorReportAdvanced;
        // 255 is the value the unit stores for a disabled threshold, as the test's name reads.
        Assert.Equal(255, advanced.UnitOverTemperatureSetThreshold);
        foreach (var threshold in new[] { nameof(advanced.UnitOverTemperatureSetThreshold), nameof(advanced.UnitOverTemperatureClearThreshold) })
        {
            // Both the set and the clear threshold must list 255 among their choices, or the
            // stored value would have no matching entry in the picker.
            Assert.Contains(advanced.GetStandardValuesForProperty(threshold).Cast<KeyValueSelectionPair>(), choice => choice.SelectedValue == 255);
        }
    }

    [Fact]
    public async Task ApplicationClearedInTheFirstSlotIsOfferedAgainInTheOthers()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await Get<IDeviceService>().AddDevice(254, "RELDN4A", "2.1.0", "5504RDN", "1234.5678", 12, false, "RELAY12", "RELAY12");
        await networks.LoadApplicationsAsync();
        await LoadGroupsAsync(networks);

        var relay = await ShowAsync(Get<IPropertyEditorService>(), false);
        // After the add, the first slot holds Lighting (56), and a chosen application is left out
        // of the other slots' lists.
        Assert.Equal(56, relay.Applications[0].SelectedApplicationAddress);
        Assert.DoesNotContain(relay.Applications[1].ApplicationItemsSource!, application => application.Address == 56);

        // Setting 255 clears the first slot, so 56 is free and must come back into the second
        // slot's list.
        relay.Applications[0].SelectedApplicationAddress = 255;
        Assert.Contains(relay.Applications[1].ApplicationItemsSource!, application => application.Address == 56);
    }

    [Fact]
    public async Task BridgeApplicationChangedInTheFirstRuleIsOfferedAgainInTheSecond()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.LoadApplicationsAsync();
        var bridge = new NetworkBridge { NetworkAddress = 254 };
        // The replacement is any listed application other than 56 and 255, so switching to it
        // frees 56 without clearing the slot.
        var other = bridge.Applications[0].ApplicationItemsSource!.First(application => application.Address != 56 && application.Address != 255).Address;

        bridge.Applications[0].SelectedApplicationAddress = 56;
        Assert.DoesNotContain(bridge.Applications[1].ApplicationItemsSource!, application => application.Address == 56);

        bridge.Applications[0].SelectedApplicationAddress = other;
        Assert.Contains(bridge.Applications[1].ApplicationItemsSource!, application => application.Address == 56);
    }

    [Fact]
    public async Task DimmerWithItsLampProfilesAndCurvesLoadsUnmodifiedFromTheProjectAndTheNetwork()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await Get<IDeviceService>().AddDevice(254, "DIMDD4", "3.2.0", "5504D2D", "1234.5679", 12, false, "DIMMER12", "DIMMER12");
        // The applications the dimmer's agent made, loaded as the explorer loads them after an add.
        await networks.LoadApplicationsAsync();
        await LoadGroupsAsync(networks);
        // The network is opened and the live dimmer added so the second load, from the network,
        // has a unit to read.
        await networks.OpenNetworkAsync(254);
        server.AddLiveUnits("254 12 DIMDD4 5504D2D 1234.5679 3.2.0");
        var properties = Get<IPropertyEditorService>();

        // Loading alone, from project or network, must leave the dimmer unmodified, or every view
        // of it would offer a save.
        Assert.False(Assert.IsType<DIMDD4>(await ShowUnitAsync(properties, false)).IsModified);
        Assert.False(Assert.IsType<DIMDD4>(await ShowUnitAsync(properties, true)).IsModified);
    }

    [Fact]
    public async Task NetworkRelayChangeIsDeployedToTheUnitAndAlsoSavedToTheProject()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);
        server.AddLiveUnits(Relay);
        var properties = Get<IPropertyEditorService>();

        var relay = await ShowAsync(properties, true);
        relay.ErrorReporting.RegularReportingInterval = 30;
        // The unit was loaded from the network, so the secondary save adds a save to the project.
        properties.SecondarySaveIsSelected = true;
        await properties.SaveChangesAsync(Save);

        // A deploy job for the unit, then an extract job into the project.
        var jobs = Get<IDeploymentQueueService>().Jobs.Items.ToList();
        // Two jobs: the deploy to the unit and the extract into the project, as the comment above
        // says.
        Assert.Equal(2, jobs.Count);
        // Waits for both jobs together, capped at 30 seconds; a stuck job fails the state check
        // instead of hanging.
        await Task.WhenAny(Task.WhenAll(jobs.Select(j => j.Completion)), Task.Delay(TimeSpan.FromSeconds(30)));
        Assert.All(jobs, job => Assert.Equal(NetworkJobState.Completed, job.State));
        Assert.Equal(30, (await ShowAsync(properties, true)).ErrorReporting.RegularReportingInterval);
        // The network's groups are loaded before the project read, as LoadGroupsAsync describes.
        await LoadGroupsAsync(networks);
        Assert.Equal(30, (await ShowAsync(properties, false)).ErrorReporting.RegularReportingInterval);
    }

    [Fact]
    public async Task ProjectRelayAlsoSavedToTheNetworkIsDeployedToTheUnit()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);
        server.AddLiveUnits(Relay);
        await Get<IDeviceService>().AddDevice(254, "RELDN4A", "2.1.0", "5504RDN", "1234.5678", 12, false, "RELAY12", "RELAY12");
        await LoadGroupsAsync(networks);
        var properties = Get<IPropertyEditorService>();

        // The scan lists the live relay; the property editor offers the network save only for a unit it lists.
        var live = Get<ILiveNetworkService>();
        // The scan is polled for up to 10 seconds (100 steps of 100 ms) until it is no longer in
        // progress, so the relay is listed before the save.
        await live.StartNetworkScan(254);
        for (var i = 0; i < 100 && live.LookupLiveNetwork(254).ScanStatus == NetworkScanStatus.InProgress; i++)
        {
            await Task.Delay(100);
        }

        var relay = await ShowAsync(properties, false);
        relay.ErrorReporting.RegularReportingInterval = 30;
        properties.SecondarySaveIsSelected = true;
        await properties.SaveChangesAsync(Save);

        // The unit came from the project, so only the network side is queued: a single deploy job.
        var deploy = Assert.Single(Get<IDeploymentQueueService>().Jobs.Items);
        await Task.WhenAny(deploy.Completion, Task.Delay(TimeSpan.FromSeconds(30)));
        Assert.Equal(NetworkJobState.Completed, deploy.State);
        var onunit = await Get<IDeploymentQueueService>().ReadPPAttributesAsync("Home", 254, 12, new[] { "ErrorReportingRegularReportInterval" });
        // Unit attributes are hex strings, so the value is read in base 16: "1E" gives 30.
        Assert.Equal(30, IxneNor.CBus.Core.DataHelper.ConvertToInteger(onunit["ErrorReportingRegularReportInterval"], 16));
    }

    [Fact]
    public async Task ExtractAndDeployJobsRunInTheQueueAndAFailingJobShowsItsError()
    {
        await OpenProjectWithNetworkAsync();
        await Get<INetworkService>().OpenNetworkAsync(254);
        server.AddLiveUnits(Relay);
        var queue = Get<IDeploymentQueueService>();

        // The extract reads the live unit into the project, after which the project's devices
        // include address 12.
        var extract = await RunAsync(queue, queue.CreateExtractCBusJob("Home", 254, 12, "RELAY12"));
        Assert.Equal(NetworkJobState.Completed, extract.State);
        Assert.Contains(await Get<IDeviceService>().GetDevicesAsync(254), d => d.Address == 12);

        // "1E" is 30 in hex; the deploy writes it as given, and the read returns the same string.
        var attributes = new Dictionary<string, string> { ["ErrorReportingRegularReportInterval"] = "1E" };
        var deploy = await RunAsync(queue, queue.CreateDeployCBusJob("Home", 254, 12, "RELDN4A", "2.1.0", "RELAY12", attributes, true));
        Assert.Equal(NetworkJobState.Completed, deploy.State);
        Assert.Equal("1E", (await queue.ReadPPAttributesAsync("Home", 254, 12, attributes.Keys))["ErrorReportingRegularReportInterval"]);

        // No unit answers at 40: the job ends in Error and shows why.
        var failing = await RunAsync(queue, queue.CreateDeployCBusJob("Home", 254, 40, "RELDN4A", "2.1.0", "RELAY40", attributes, true));
        Assert.Equal(NetworkJobState.Error, failing.State);
        Assert.Equal(IxneNor.CBus.Language.DeploymentQueue.Job_Error_UnitNotFound, failing.Message);
    }

    /// <summary>
    /// Jobs queued while their network is scanned wait (the devices view pauses standard jobs during a scan) and all run,
    /// one after the other, once the scan ends and the queue resumes.
    /// </summary>
    [Fact]
    public async Task JobsQueuedDuringAScanAllRunWhenItEnds()
    {
        await OpenProjectWithNetworkAsync();
        await Get<INetworkService>().OpenNetworkAsync(254);
        server.AddLiveUnits(Relay + "\n254 13 RELDN4A 5504RDN 1234.5679 2.1.0");
        var live = Get<ILiveNetworkService>();
        // A real scan is run and awaited first, so the live network exists and has been scanned
        // before its status is set by hand.
        await live.StartNetworkScan(254);
        for (var i = 0; i < 100 && live.LookupLiveNetwork(254).ScanStatus == NetworkScanStatus.InProgress; i++)
        {
            await Task.Delay(100);
        }

        var queue = Get<IDeploymentQueueService>();
        // Marking the scan in progress and pausing standard jobs together reproduces what the
        // devices view does during a scan.
        live.LookupLiveNetwork(254).ScanStatus = NetworkScanStatus.InProgress;
        queue.PauseStandardJobs(true);
        var jobs = new[] { queue.CreateExtractCBusJob("Home", 254, 12, "RELAY12"), queue.CreateExtractCBusJob("Home", 254, 13, "RELAY13") };
        foreach (var job in jobs)
        {
            await queue.AddJobAsync(job);
        }

        // Half a second is long enough that unpaused jobs would have started; both still Pending
        // shows the pause holds.
        await Task.Delay(500);
        Assert.All(jobs, job => Assert.Equal(NetworkJobState.Pending, job.State));
        // The status goes back to Completed before the queue resumes, in the order the scan's end
        // does it.
        live.LookupLiveNetwork(254).ScanStatus = NetworkScanStatus.Completed;
        queue.PauseStandardJobs(false);

        await Task.WhenAny(Task.WhenAll(jobs.Select(j => j.Completion)), Task.Delay(TimeSpan.FromSeconds(10)));
        Assert.All(jobs, job => Assert.Equal(NetworkJobState.Completed, job.State));
    }

    [Fact]
    public async Task NetworkRelayCancelledAfterAllBroadcastOptionsAreTurnedOnKeepsTheOptionsItHolds()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);
        server.AddLiveUnits(Relay);
        var properties = Get<IPropertyEditorService>();

        // The unit is given every option but the last one.
        var options = (await ShowAsync(properties, true)).Measurement.RegularBroadCastOption;
        // The chained assignment turns on three options; UnitTemperature, the last one, stays off.
        options.LampHours = options.PowerSupplyCurrent = options.CBusVoltage = true;
        await properties.SaveChangesAsync(Save);
        var deploy = Assert.Single(Get<IDeploymentQueueService>().Jobs.Items);
        await Task.WhenAny(deploy.Completion, Task.Delay(TimeSpan.FromSeconds(30)));

        options = (await ShowAsync(properties, true)).Measurement.RegularBroadCastOption;
        // Turning on All checks every option, including UnitTemperature; the cancel must bring
        // back the deployed three and nothing more.
        options.All = true;
        await properties.CancelChangesAsync();
        Assert.True(options.LampHours && options.PowerSupplyCurrent && options.CBusVoltage);
        Assert.False(options.UnitTemperature || options.All);
    }

    [Fact]
    public void NetworkAutomationControllerWithItsClockActiveLoads()
    {
        var controller = new SysNacDevice();
        // Only the second dictionary carries values: the clock generator's active and enable
        // flags, both "1".
        controller.InitialiseFromAttributes(
            new Dictionary<AttribueDetail, IDictionary<string, string>>(),
            new Dictionary<string, string> { ["ClockGenActive"] = "1", ["ClockGenEnable"] = "1" },
            new Dictionary<string, string>(),
            new Dictionary<int, IDictionary<string, string>>());

        // The status reports the active clock as the language's Yes text, not as a boolean.
        Assert.Equal(IxneNor.CBus.Language.PropertyEditor.ValueYes, ((ClockGeneratorDeviceStatus)controller.DeviceStatus).IsClockActive);
        Assert.True(controller.IsClockGenerationEnabled);
    }

    [Fact]
    public async Task ApplicationChosenWhileAnotherStillLoadsIsTheOneFollowed()
    {
        // Only the new application is cached; lighting (56) is on the network but must be loaded first.
        var networks = await OpenProjectWithNetworkAsync();
        // Creating 48 puts it in the cache at once, while 56 exists on the network but has not
        // been loaded.
        await networks.CreateApplicationAsync(254, 48, "Cached", string.Empty);
        var address = new Subject<int>();
        var followed = new List<Application?>();
        using var watch = Observable.Return(254).TryLatestNetworkObservable(networks)
            .TryLatestApplicationObservable(address, networks).Subscribe(followed.Add);

        // 56 is asked for first and 48 after it, so the 56 lookup is still loading when 48
        // arrives.
        address.OnNext(56);
        address.OnNext(48);
        // Waits until 56 is loaded (up to 5 seconds), then half a second more, so a late result
        // for 56 would have been emitted; the last one must still be 48.
        for (var i = 0; i < 100 && networks.LookupApplication(254, 56) is null; i++) await Task.Delay(50);
        await Task.Delay(500);

        Assert.Equal(48, followed.Last()?.Address);
    }

    [Fact]
    public async Task InterlockSetOffersAChoiceListOnlyForItsChannelCount()
    {
        // The relay is made by the factory with no project, which is enough to build its interlock
        // section.
        var sets = ((BaseRELDN)DeviceFactory.GetDeviceByUnitType("RELDN4A", "RELDN4A")).InterlockChannelsSection.InterlockSets;
        // The set is added asynchronously, so its arrival is polled for up to 5 seconds.
        sets.AddInterlockSet(null);
        for (var i = 0; i < 100 && sets.InterlockSetSection.Count == 0; i++) await Task.Delay(50);

        var set = Assert.Single(sets.InterlockSetSection);
        var root = new PropertyEditorDataFactory().GetDataModels(new DataFactoryRequest(new[] { set }));
        // Flattens the data model tree, each child before its own descendants, to reach the rows
        // at any depth.
        IEnumerable<IDataModel> All(IDataModel model) => model.Children.SelectMany(child => All(child).Prepend(child));
        var rows = All(root).OfType<IPropertyModel>().Where(row => row.Target == set).ToList();

        // The channel count row has a choice list; the test's name says the list is offered only
        // there.
        Assert.True(rows.Single(row => row.Name == nameof(NccInterlockSet.NumberOfChannelsSelected)).HasStandardValues);
        // One row per channel of the set.
        var priorities = rows.Where(row => row.Name == nameof(NccInterlockSet.ChannelPrioritySection)).ToList();
        Assert.NotEmpty(priorities);
        Assert.All(priorities, row => Assert.False(row.HasStandardValues));
    }

    /// <summary>A named attribute read fails when the unit's get fails for a reason other than a missing attribute (460).</summary>
    [Fact]
    public async Task AttributeReadFailsWhenTheUnitNoLongerAnswersAlone()
    {
        await OpenProjectWithNetworkAsync();
        await Get<INetworkService>().OpenNetworkAsync(254);
        server.AddLiveUnits(Relay);
        var queue = Get<IDeploymentQueueService>();
        // A missing attribute gives an empty result instead of an error (the 460 case in the
        // summary).
        Assert.Empty(await queue.ReadPPAttributesAsync("Home", 254, 12, new[] { "NoSuchAttribute" }));

        // A second unit set to address 12 joins the network once the read is under way: the get fails with 409.
        var joined = 0;
        // The trace callback adds a second unit at 12 on the first PP GET only;
        // Interlocked.Exchange keeps it to one add even if several lines match.
        server.Trace = line => { if (line.Contains(" PP GET ") && Interlocked.Exchange(ref joined, 1) == 0) server.AddLiveUnits(Relay); };
        var failure = await Assert.ThrowsAsync<IxneNor.CBus.CGate.CommandApi.CommandException>(() => queue.ReadPPAttributesAsync("Home", 254, 12, new[] { "ErrorReportingRegularReportInterval" }));
        // Two units at one address make the get fail with 409, which surfaces as a
        // CommandException carrying that code.
        Assert.Equal(409, failure.ServerCode);
    }

    [Fact]
    public async Task ApplicationIsFollowedInTheNetworkObjectThatReplacedItsOwn()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateApplicationAsync(254, 48, "Cached", string.Empty);
        var followed = new List<Application?>();
        using var watch = Observable.Return(254).TryLatestNetworkObservable(networks)
            .TryLatestApplicationObservable(Observable.Return(48), networks).Subscribe(followed.Add);

        // Renamed on the server, the network is read again as a new object, with its applications.
        await cgate.SendDBSetCommandAsync("//Home/Project/Network[Address=254]/TagName", "Renamed");
        await networks.LoadNetworksAsync();
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        await Task.Delay(500);

        // Assert.Same checks instance identity: the observable must have moved to the replacement
        // application, not kept emitting the old one.
        Assert.Same(networks.LookupApplication(254, 48), followed.Last());
    }

    [Fact]
    public async Task GroupIsFollowedInTheApplicationObjectThatReplacedItsOwn()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateApplicationAsync(254, 48, "Cached", string.Empty);
        await networks.CreateGroupAsync(254, 48, 5, "Hall");
        var network = Observable.Return(254).TryLatestNetworkObservable(networks);
        var followed = new List<Group?>();
        using var watch = network.TryLatestGroupObservable(network.TryLatestApplicationObservable(Observable.Return(48), networks),
            Observable.Return(5), networks).Subscribe(followed.Add);

        // Editing the application puts a new object, with its groups read again, in the network's cache.
        await networks.EditApplicationAsync(254, 48, "Renamed", string.Empty);
        await Task.Delay(500);

        Assert.Same(networks.LookupGroup(254, 48, 5), followed.Last());
    }

    [Fact]
    public async Task GroupPickerListsGroupsOfTheApplicationObjectThatReplacedItsOwn()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await Get<IDeviceService>().AddDevice(254, "RELDN4A", "2.1.0", "5504RDN", "1234.5678", 12, false, "RELAY12", "RELAY12");
        await networks.LoadApplicationsAsync();
        await LoadGroupsAsync(networks);
        var picker = (await ShowAsync(Get<IPropertyEditorService>(), false)).ErrorReporting.ModeControlGroup;

        // Editing the application puts a new object in the network's cache: a group added then goes into it.
        await networks.EditApplicationAsync(254, 203, "Renamed", string.Empty);
        await networks.CreateGroupAsync(254, 203, 7, "Added");
        await Task.Delay(500);

        Assert.Contains(picker.GroupItemsSource!, group => group.Address == 7);
    }

    [Fact]
    public async Task GroupPickerLoadsGroupsOfTheApplicationReadAgainWithARenamedNetwork()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.LoadApplicationsAsync();
        await networks.LoadGroupsForApplicationAsync(254, 203);
        // Joined as the key unit's profiles dialog joins its enable group picker.
        var network = Observable.Return(254).TryLatestNetworkObservable(networks);
        // The picker is built directly from the network and application observables, as the key
        // unit's profiles dialog joins its enable group picker.
        var picker = new IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup(network,
            network.TryLatestApplicationObservable(Observable.Return(203), networks), null, null,
            new IxneNor.CBus.PropertyEditor.Model.BaseGroupVM.GroupServices(Get<ISchedulerService>(), networks, null!));

        // A group added on the server, then the network renamed there and read again, with its applications.
        var group = "//Home/!" + await cgate.SendDBAddCommandAsync("254/203", "Group");
        await cgate.SendDBSetCommandAsync(group + "/Address", "7");
        await cgate.SendDBSetCommandAsync("//Home/Project/Network[Address=254]/TagName", "Renamed");
        // Reloading after the rename reads 254 and its applications as new objects; the picker
        // must list group 7 from the application read again.
        await networks.LoadNetworksAsync();
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        await Task.Delay(500);

        Assert.Contains(picker.GroupItemsSource!, g => g.Address == 7);
    }
}
