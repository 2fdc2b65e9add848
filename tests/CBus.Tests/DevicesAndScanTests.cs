using System.Reactive.Linq;
using IxneNor.CBus.Core;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using ReactiveUI;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The scan and reconcile and devices jobs through CBus.Commission's own view models and services (see <see cref="JobTestBase"/>),
/// against live units put on the stand-in's network 254.
/// </summary>
public sealed class DevicesAndScanTests : JobTestBase
{
    private const string LiveUnits = """
        254 1 RELDN8A 5508RDN 1001.01 2.1.0
        254 2 KEYB4A 5084GF 1002.02 1.2.0
        """;

    /// <summary>The devices view of network 254 of an open project, activated as its view activates it.</summary>
    private async Task<CBusDevicesViewModel> OpenDevicesViewAsync()
    {
        await OpenProjectWithNetworkAsync();
        var devices = new CBusDevicesViewModel(254);
        devices.Activator.Activate();
        return devices;
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }

    private static LiveNetwork Live() => Get<ILiveNetworkService>().LookupLiveNetwork(254);

    [Fact]
    public async Task ScanOpensTheClosedNetworkAndListsTheLiveUnits()
    {
        server.AddLiveUnits(LiveUnits);
        var devices = await OpenDevicesViewAsync();

        await devices.ScanNetwork.Execute();

        await WaitUntil(() => Live()?.ScanStatus == NetworkScanStatus.Completed && devices.NetworkDevices.Count == 2);
        Assert.Equal(new[] { "5508RDN", "5084GF" }, devices.NetworkDevices.OrderBy(d => d.Address).Select(d => d.Catalogue));
    }

    [Fact]
    public async Task ScanReturnsOnceTheNetworkSyncHasFoundTheUnits()
    {
        server.AddLiveUnits(LiveUnits);
        var devices = await OpenDevicesViewAsync();

        await devices.ScanNetwork.Execute();

        // The units' data reads may still run; the network sync itself has ended.
        Assert.Equal(NetSyncCommandStatus.Completed, Live()?.NetSyncStatus);
        Assert.Equal(new[] { 1, 2 }, Live().LiveDevices.Items.Select(d => d.Address).Order());
    }

    [Fact]
    public async Task ReconcileMarksFullAndPartialMatches()
    {
        server.AddLiveUnits(LiveUnits);
        var devices = await OpenDevicesViewAsync();
        var deviceservice = Get<IDeviceService>();
        // Unit 1 as extracted from the network (its serial), unit 2 as added from the library (no serial yet).
        await deviceservice.AddDevice(254, "RELDN8A", "2.1.0", "5508RDN", "1001.01", 1);
        await deviceservice.AddDevice(254, "KEYB4A", "1.2.0", "5084GF", unitaddress: 2);

        await devices.ScanNetwork.Execute();

        await WaitUntil(() => devices.ProjectDevices.Count == 2 && devices.ProjectDevices.All(d => d.MatchStatus is CBusDeviceMatchStatus.FULL or CBusDeviceMatchStatus.PARTIAL));
        var status = devices.ProjectDevices.ToDictionary(d => d.Address!.Value, d => d.MatchStatus);
        Assert.Equal(CBusDeviceMatchStatus.FULL, status[1]);
        Assert.Equal(CBusDeviceMatchStatus.PARTIAL, status[2]);
    }

    [Fact]
    public async Task UnravelMovesTheDuplicateToAFreeAddress()
    {
        server.AddLiveUnits("""
            254 1 RELDN8A 5508RDN 1001.01 2.1.0
            254 1 DIMDD4 5504D2D 1003.03 3.2.0
            """);
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);

        await Get<ILiveNetworkService>().StartNetworkUnravel(254);

        var moved = Assert.Single(Live().UnravelResult.Items, r => r.Outcome == UnravelOutcome.MOVED);
        Assert.Equal("1", moved.OldAddress);
        Assert.NotEqual("1", moved.NewAddress);
        Assert.Equal(new[] { 1, int.Parse(moved.NewAddress) }, Live().LiveDevices.Items.Select(d => d.Address).OrderBy(a => a));
        Assert.Equal("5504D2D", Live().LiveDevices.Items.Single(d => d.Address != 1).CatalogNumber);
    }

    [Fact]
    public async Task AddFromTheLibraryPutsTheUnitInTheProject()
    {
        await OpenProjectWithNetworkAsync();
        var library = new LibraryViewModel(254);

        await library.Load.Execute();
        await WaitUntil(() => library.LibraryUnits.Any(u => u.CatalogNumber == "5508RDN"));
        library.SelectedCatalogDevice = library.LibraryUnits.First(u => u.CatalogNumber == "5508RDN");
        await library.Add.Execute();

        var unit = Assert.Single(await Get<IDeviceService>().GetDevicesAsync(254));
        Assert.Equal("5508RDN", unit.CatalogNumber);
    }

    [Fact]
    public async Task ReaddressMovesTheLiveUnit()
    {
        server.AddLiveUnits(LiveUnits);
        var devices = await OpenDevicesViewAsync();
        await devices.ScanNetwork.Execute();
        await WaitUntil(() => Live()?.ScanStatus == NetworkScanStatus.Completed && devices.NetworkDevices.Count == 2);

        bool? completed = null;
        var readdress = new ReaddressUnitViewModel(254, devices.NetworkDevices.Single(d => d.Address == 2), ok => completed = ok);
        await WaitUntil(() => readdress.AvailableAddress?.Contains(9) == true);
        readdress.SelectedAddress = 9;
        await readdress.Readdress.Execute();

        Assert.True(completed);
        Assert.Equal(new[] { 1, 9 }, Live().LiveDevices.Items.Select(d => d.Address).OrderBy(a => a));
        Assert.Equal("5084GF", Live().LiveDevices.Items.Single(d => d.Address == 9).CatalogNumber);
    }

    /// <summary>Add many: the window (WPF) is replaced by what LibraryControl's handler and the user do in it.</summary>
    [Fact]
    public async Task AddManyFromTheLibraryPutsEveryRowInTheProject()
    {
        await OpenProjectWithNetworkAsync();
        var library = new LibraryViewModel(254);
        await library.Load.Execute();
        await WaitUntil(() => library.LibraryUnits.Any(u => u.CatalogNumber == "5508RDN"));
        library.SelectedCatalogDevice = library.LibraryUnits.First(u => u.CatalogNumber == "5508RDN");

        // LibraryControl's handler makes the window's view model from the arguments; the test then does what the
        // user does in the window: picks a quantity (the view binds QuantityToAdd to its combo box) and presses Add.
        AddMultipleDeviceViewModel many = null!;
        using var handler = Interactions.DisplaySecondaryWindow.RegisterHandler(async interaction =>
        {
            var p = interaction.Input.WindowParameters;
            many = new AddMultipleDeviceViewModel(p[0], p[1], p[2], p[3], p[4], (int)p[5]);
            typeof(AddMultipleDeviceViewModel).GetProperty(nameof(many.QuantityToAdd))!.SetValue(many, "3");
            await WaitUntil(() => many.AddMultipleCatalogDeviceModels.Count == 3 && many.IsEnabledQuantityToAdd);
            // Row 0's name typed into row 2's name cell (bound to EditableName; the view binds SelectedDevice to the
            // grid's row) is refused and disables Add; a name of its own is taken.
            typeof(AddMultipleDeviceViewModel).GetProperty(nameof(many.SelectedDevice))!.SetValue(many, 2);
            many.BeginEdit();
            var refused = Assert.Throws<ArgumentException>(() => many.EditableName = many.AddMultipleCatalogDeviceModels[0].Name);
            Assert.Equal(IxneNor.CBus.Language.PropertyEditor.ErrorUniqueDeviceName, refused.Message);
            Assert.False(many.IsEnabledAddDevice);
            many.EditableName = "Hall relay";
            Assert.True(many.IsEnabledAddDevice);
            await many.Add.Execute();
            interaction.SetOutput(true);
        });
        // Add waits for the device service to add the units; the window closes after that.
        var added = new TaskCompletionSource();
        Get<IDeviceService>().ProjectDevicesChanged += (_, e) => added.TrySetResult();
        await library.ShowMultipleWindow.Execute();

        await added.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var units = (await Get<IDeviceService>().GetDevicesAsync(254)).ToList();
        Assert.Equal(3, units.Count);
        Assert.Equal(3, units.Select(u => u.Address).Distinct().Count());
        Assert.Equal(3, units.Select(u => u.DeviceName).Distinct().Count());
        Assert.Contains("Hall relay", units.Select(u => u.DeviceName));
    }

    /// <summary>Delete: stops before the confirmation message box and does what the command does on Yes.</summary>
    [Fact]
    public async Task DeleteRemovesOnlyTheCheckedUnit()
    {
        var devices = await OpenDevicesViewAsync();
        var deviceservice = Get<IDeviceService>();
        await deviceservice.AddDevice(254, "RELDN8A", "2.1.0", "5508RDN", unitaddress: 1);
        await deviceservice.AddDevice(254, "KEYB4A", "1.2.0", "5084GF", unitaddress: 2);
        await WaitUntil(() => devices.ProjectDevices.Count == 2);

        devices.ProjectDevices.Single(d => d.Address == 2).IsChecked = true;
        devices.SelectedProjectDevice = devices.ProjectDevices.Single(d => d.Address == 2);
        Assert.True(await devices.DeleteProjectDevice.CanExecute.FirstAsync());
        // DeleteProjectDevice first asks in a message box; what it does on Yes:
        var selected = devices.ProjectDevices.Where(x => x.IsChecked && x.Address.HasValue).Select(u => (u.Address!.Value, "SYS_DAL2".Equals(u.UnitType))).ToList();
        await deviceservice.DeleteDevices(254, selected);

        await WaitUntil(() => devices.ProjectDevices.Count == 1);
        Assert.Equal("5508RDN", Assert.Single(await deviceservice.GetDevicesAsync(254)).CatalogNumber);
    }

    [Fact]
    public async Task AddAfterADeleteTakesTheFreedAddress()
    {
        await OpenProjectWithNetworkAsync();
        var deviceservice = Get<IDeviceService>();
        await deviceservice.AddDevice(254, "RELDN8A", "2.1.0", "5508RDN", unitaddress: 1);
        await deviceservice.DeleteDevices(254, new[] { (1, false) });

        await deviceservice.AddDevice(254, "KEYB4A", "1.2.0", "5084GF", unitaddress: 1);

        Assert.Equal("5084GF", Assert.Single(await deviceservice.GetDevicesAsync(254)).CatalogNumber);
    }

    [Fact]
    public async Task AFailedAddEndsTheAddingSignal()
    {
        await OpenProjectWithNetworkAsync();
        var deviceservice = Get<IDeviceService>();
        var adding = new List<bool>();
        using var subscription = deviceservice.AddingDevices.Subscribe(adding.Add);

        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => deviceservice.AddDevice(254, "RELDN8A", "2.1.0", "5508RDN", unitaddress: 255));

        Assert.Equal(new[] { true, false }, adding);
    }

    /// <summary>Convert: the command's window (WPF) is replaced by its view model, made as the command makes it.</summary>
    [Fact]
    public async Task ConvertTurnsAnEarlierDimmerIntoItsSuccessor()
    {
        var devices = await OpenDevicesViewAsync();
        await Get<IDeviceService>().AddDevice(254, "DIMDN8", "1.4.0", "5508D1A", unitaddress: 3);
        await WaitUntil(() => devices.ProjectDevices.Count == 1);
        devices.SelectedProjectDevice = devices.ProjectDevices[0];
        Assert.True(await devices.ConvertUnit.CanExecute.FirstAsync());

        // ConvertUnit opens its window over this view model, made as ExecuteConvertUnit makes it.
        bool? completed = null;
        var convert = new ConvertUnitViewModel(254, devices.SelectedProjectDevice, ok => completed = ok, Get<IDeviceService>());
        await convert.ConvertUnit.Execute();

        Assert.True(completed);
        var unit = Assert.Single(await Get<IDeviceService>().GetDevicesAsync(254));
        // The name it had from its catalogue number follows the new one.
        Assert.Equal(("DIMDD8", "5508D1D", "5508D1D"), (unit.UnitType, unit.CatalogNumber, unit.DeviceName));
    }

    [Fact]
    public async Task ProjectReaddressOfAUnitGoneFromTheProjectReportsFailure()
    {
        var devices = await OpenDevicesViewAsync();
        var deviceservice = Get<IDeviceService>();
        await deviceservice.AddDevice(254, "RELDN8A", "2.1.0", "5508RDN", unitaddress: 2);
        await WaitUntil(() => devices.ProjectDevices.Count == 1);

        bool? completed = null;
        var readdress = new ReaddressUnitViewModel(254, devices.ProjectDevices[0], ok => completed = ok);
        await WaitUntil(() => readdress.AvailableAddress?.Contains(9) == true);
        readdress.SelectedAddress = 9;
        // The unit leaves the project while its readdress window is open: C-Gate refuses the new address.
        await deviceservice.DeleteDevices(254, new[] { (2, false) });
        await readdress.Readdress.Execute();

        Assert.False(completed);
    }

    /// <summary>
    /// Add ends once the units are in the project (a failure in adding them reaches Add's error dialog), and leaves the
    /// window's list empty: no rows counted, Add disabled.
    /// </summary>
    [Fact]
    public async Task AddManyEndsWithTheUnitsAddedAndAnEmptyList()
    {
        await OpenProjectWithNetworkAsync();
        var library = new LibraryViewModel(254);
        await library.Load.Execute();
        await WaitUntil(() => library.LibraryUnits.Any(u => u.CatalogNumber == "5508RDN"));
        var many = new AddMultipleDeviceViewModel(library.LibraryUnits.First(u => u.CatalogNumber == "5508RDN"), Get<ICatalogService>().ObservableDeviceCatalogCache, null, null, null, 254);
        typeof(AddMultipleDeviceViewModel).GetProperty(nameof(many.QuantityToAdd))!.SetValue(many, "3");
        await WaitUntil(() => many.AddMultipleCatalogDeviceModels.Count == 3 && many.IsEnabledQuantityToAdd);

        await many.Add.Execute();

        Assert.Equal(3, (await Get<IDeviceService>().GetDevicesAsync(254)).Count());
        Assert.Equal(("(0)", false), (many.Devicecount, many.IsEnabledAddDevice));
    }
}
