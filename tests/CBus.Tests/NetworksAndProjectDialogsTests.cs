using System.Globalization;
using System.Reactive.Linq;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.ViewModels.Projects;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Xunit;
using Networks = IxneNor.CBus.Language.Networks;

namespace CBus.Tests;

/// <summary>
/// The networks job (explorer, new network dialog, network node) and the new and rename project dialogs through
/// CBus.Commission's own view models (see <see cref="JobTestBase"/>). Where the program shows a window or a confirmation first,
/// a test does what the code does once the window closes with OK or Yes.
/// </summary>
public sealed class NetworksAndProjectDialogsTests : JobTestBase
{
    private static async Task WaitUntil(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 200 && !await condition(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(await condition());
    }

    private static Task WaitUntil(Func<bool> condition) => WaitUntil(() => Task.FromResult(condition()));

    private static async Task<string[]> UnitTypes(int network) =>
        (await Get<IDeviceService>().GetDevicesAsync(network)).OrderBy(d => d.Address).Select(d => $"{d.Address} {d.UnitType}").ToArray();

    private static Network Lookup(int address) => Get<INetworkService>().LookupNetwork(address);

    /// <summary>The new network dialog as the explorer's Add opens it, bridging network 254 with a 5500NB.</summary>
    private static async Task<NewNetworkViewModel> CreateBridgeWithDialogAsync()
    {
        var dialog = new NewNetworkViewModel();
        await dialog.Refresh.Execute();
        dialog.IsCbusChecked = true;
        dialog.NetworkName = "Annex";
        dialog.CbusDeviceType = dialog.CBusDeviceTypeItems.First();
        dialog.SelectedTransitNetworks = dialog.AvailableTransitNetworks.Single(n => n.Address == 254);
        await WaitUntil(() => dialog.SelectedNetworkAddressesIndex == 0);
        dialog.CbusSerialNumberA = "1234";
        dialog.CbusSerialNumberB = "5678";
        await dialog.Create.Execute();
        return dialog;
    }

    /// <summary>Live units on 254, scanned in its devices view; the new network dialog made from the unit at 200.</summary>
    private async Task<NewNetworkViewModel> MakeNetworkFromLiveBridgeAsync(string units)
    {
        server.AddLiveUnits(units);
        await OpenProjectWithNetworkAsync();
        var devices = new CBusDevicesViewModel(254);
        devices.Activator.Activate();
        await devices.ScanNetwork.Execute();
        await WaitUntil(() => devices.NetworkDevices.Any(d => d.Address == 200 && d.Catalogue != null));

        // CBusDevicesViewModel.ExecuteMakeNetwork, once its confirmation is answered Yes.
        var dialog = new NewNetworkViewModel(devices.NetworkDevices.Single(d => d.Address == 200), 254);
        await WaitUntil(() => dialog.SelectedNetworkAddressesIndex == 0);
        dialog.NetworkName = "Far";
        await dialog.MakeNetwork.Execute();
        return dialog;
    }

    [Fact]
    public async Task NewNetworkDialogCreatesSerialAndEthernetNetworks()
    {
        await cgate.ConnectCommandInterfaceAsync();
        await Get<IProjectService>().CreateProjectAsync("Home");
        await Get<IProjectService>().OpenProjectAsync("Home");

        var serial = new NewNetworkViewModel();
        await serial.Refresh.Execute();
        serial.NetworkName = "Plant";
        serial.SerialDeviceType = serial.SerialDeviceTypeItems.First();
        // The stand-in lists this machine's serial ports (PORT LIST); there may be none.
        serial.SerialPort = serial.SerialPortItems.FirstOrDefault() ?? "COM1";
        await serial.Create.Execute();

        var ethernet = new NewNetworkViewModel { IsEthernetChecked = true, NetworkName = "Office", NetworkAddress = "127.0.0.1" };
        ethernet.EthernetDeviceType = ethernet.EthernetDeviceTypeItems.First();
        await ethernet.Create.Execute();

        Assert.True(serial.DialogResult);
        Assert.True(ethernet.DialogResult);
        Assert.Equal(("Plant", "serial", serial.SerialPort), (Lookup(254).TagName, Lookup(254).InterfaceType, Lookup(254).InterfaceAddress));
        Assert.Equal(("Office", "cni", "127.0.0.1:10001"), (Lookup(253).TagName, Lookup(253).InterfaceType, Lookup(253).InterfaceAddress));
    }

    [Fact]
    public async Task NewNetworkDialogRefusesATakenNameAndIdenticalBridgeSerials()
    {
        await OpenProjectWithNetworkAsync();
        var dialog = new NewNetworkViewModel { IsCbusChecked = true, NetworkName = "Main", CbusSerialNumberA = "1234", CbusSerialNumberB = "00001234" };

        Assert.False(dialog.NetworkNameValidation.IsValid);
        Assert.False(dialog.CBusSerialNoAValidation.IsValid);
        Assert.False(dialog.CBusSerialNoBValidation.IsValid);
        dialog.NetworkName = "Annex";
        dialog.CbusSerialNumberB = "5678";
        Assert.True(dialog.NetworkNameValidation.IsValid);
        Assert.True(dialog.CBusSerialNoAValidation.IsValid);
    }

    [Fact]
    public async Task BridgedNetworkOpensThroughItsParentAndClosesWithIt()
    {
        var networks = await OpenProjectWithNetworkAsync();

        var dialog = await CreateBridgeWithDialogAsync();

        Assert.True(dialog.DialogResult);
        Assert.Equal(("Annex", "bridge", "254/p/253"), (Lookup(253).TagName, Lookup(253).InterfaceType, Lookup(253).InterfaceAddress));
        // The bridge's near side sits on 254 at the new network's number, its far side on 253 at the parent's.
        Assert.Equal(new[] { "253 BRIDGE2N" }, await UnitTypes(254));
        Assert.Equal(new[] { "254 BRIDGE2F" }, await UnitTypes(253));

        await networks.OpenNetworkAsync(253);
        Assert.Equal((NetworkInterfaceState.OPEN, NetworkInterfaceState.OPEN), (Lookup(254).InterfaceState, Lookup(253).InterfaceState));
        await networks.CloseNetworkAsync(254);
        Assert.Equal((NetworkInterfaceState.CLOSED, NetworkInterfaceState.CLOSED), (Lookup(254).InterfaceState, Lookup(253).InterfaceState));
    }

    [Fact]
    public async Task DeletingABridgedNetworkRemovesItsBridgeUnit()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await CreateBridgeWithDialogAsync();
        Assert.True(networks.IsBridgeNetwork(253));

        // ExplorerViewModel.ExecuteDeleteAsync on the bridged network's node, once the confirmation is answered Yes.
        networks.DeleteBridgeNetwork(253, out var connected);
        await Get<IDeviceService>().DeleteBridgeDevices(connected, 253);
        await networks.DeleteNetworkAsync(253);

        Assert.Equal(new[] { 254 }, networks.ObservableNetworksCache.Keys);
        Assert.Empty(await UnitTypes(254));
    }

    [Fact]
    public async Task LiveBridgeIsVerifiedAndItsFarUnitReaddressed()
    {
        // The far side answers at 1, not at the parent network's number, so it is readdressed to 254.
        var dialog = await MakeNetworkFromLiveBridgeAsync("""
            254 200 BRIDGE2N 5500NB 300.1 4.1.0
            200 1 BRIDGE2F 5500NB 300.2 4.1.0
            200 5 RELDN8A 5508RDN 1001.01 2.1.0
            """);

        Assert.True(dialog.DialogResult);
        Assert.Equal(("bridge", "254/p/200", NetworkInterfaceState.OPEN), (Lookup(200).InterfaceType, Lookup(200).InterfaceAddress, Lookup(200).InterfaceState));
        await WaitUntil(async () => (await UnitTypes(200)).SequenceEqual(new[] { "254 BRIDGE2F" }));
        // The near bridge is added after the far one, by the same scan-completion handler.
        await WaitUntil(async () => (await UnitTypes(254)).SequenceEqual(new[] { "200 BRIDGE2N" }));
        Assert.Equal(new[] { 5, 254 }, Get<ILiveNetworkService>().LookupLiveNetwork(200).LiveDevices.Items.Select(d => d.Address).Order());
    }

    [Fact]
    public async Task LiveBridgeWithoutAFarBridgeFailsVerificationAndCloses()
    {
        var dialog = await MakeNetworkFromLiveBridgeAsync("""
            254 200 BRIDGE2N 5500NB 300.1 4.1.0
            200 254 RELDN8A 5508RDN 1001.01 2.1.0
            """);

        await WaitUntil(() => Lookup(200).InterfaceState == NetworkInterfaceState.CLOSED);
        Assert.Equal(Networks.Error_NoFarBridgeDevice, Lookup(200).InterfaceOpenError);
        Assert.Empty(await UnitTypes(200));
    }

    [Fact]
    public async Task ExplorerListsNetworksWithApplicationsNodeShowsFiguresAndDeleteRemovesIt()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);

        // As ExplorerControl activates it: Refresh loads the networks, then their applications.
        var explorer = new ExplorerViewModel(Get<IProjectService>().CurrentProject);
        await explorer.Refresh.Execute();
        await WaitUntil(() => explorer.Nodes.FirstOrDefault()?.Items.Count == 1);
        var node = Assert.IsType<NetworkExplorerNodeModel>(explorer.Nodes[0].Items[0]);
        Assert.Equal("(254) Main", node.Label);
        var applications = node.Items.OfType<ApplicationsExplorerNodeModel>().Single();
        await WaitUntil(() => applications.Items.Any(a => a.Name == "Lighting"));

        // A relay: supplies 200 mA, draws 20 mA, but no burden (8000 ohm).
        await Get<IDeviceService>().AddDevice(254, "RELDN8A", "2.1.0", "5508RDN", unitaddress: 1);
        await WaitUntil(() => node.NetworkSupplyStatusIcon == "general_danger_wired");
        var figures = new NetworkNodeViewModel(254, null, null, null);
        await WaitUntil(() => figures.DevicesCalculated == 1);
        Assert.Equal(("Main", "Open", 1), (figures.NetworkName, figures.NetworkState, figures.DeviceCount));
        Assert.StartsWith("200 ", figures.CurrentSupply);
        Assert.StartsWith("20 ", figures.CurrentConsumption);
        Assert.Equal(Networks.OneBurdenRequired, figures.ResultsAndRecomendation);

        // ExecuteDeleteAsync on the network's node, once the confirmation is answered Yes.
        await networks.DeleteNetworkAsync(254);
        await WaitUntil(() => explorer.Nodes[0].Items.Count == 0);
    }

    /// <summary>
    /// The project node's view model, as the workspace shows it when the project is selected in the explorer and
    /// drops it when another node is selected: once its view has gone, the projects cache no longer holds it.
    /// </summary>
    [Fact]
    public async Task ProjectNodeLeftInTheExplorerIsNotHeldByTheProjectsCache()
    {
        await OpenProjectWithNetworkAsync();

        var node = ShowAndLeaveProjectNode();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        Assert.False(node.IsAlive);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static WeakReference ShowAndLeaveProjectNode()
    {
        var node = new ProjectNodeViewModel("Home");
        node.Activator.Activate();
        Assert.Contains("Home", node.Title);
        node.Activator.Deactivate();
        return new WeakReference(node);
    }

    [Fact]
    public async Task FiguresOfAClosedNetworkShowTheCalculatorError()
    {
        await OpenProjectWithNetworkAsync();
        await Get<IDeviceService>().AddDevice(254, "RELDN8A", "2.1.0", "5508RDN", unitaddress: 1);

        // The network is not open, so C-Gate refuses the calculator command.
        var figures = new NetworkNodeViewModel(254, null, null, null);
        await WaitUntil(() => figures.DeviceCount == 1 && figures.ResultsAndRecomendation != null);
        Assert.Contains("not open", figures.ResultsAndRecomendation);
    }

    [Fact]
    public async Task NewProjectDialogCreatesTheProjectWithItsOwner()
    {
        await cgate.ConnectCommandInterfaceAsync();
        var dialog = new NewProjectViewModel
        {
            Name = "Villa",
            Description = "Beach house",
            CustomerContact = "Ann Owner",
            Address = "1 Shore Road",
            City = "Hobart",
            PostCode = "7000",
            Country = "Australia",
            State = "Tasmania",
        };

        await dialog.Create.Execute();

        await WaitUntil(() => dialog.DialogResult == true);
        var owner = await cgate.SendDBGetArrayCommandAsync("//Villa/Installation/InstallationDetail/Owner");
        Assert.Equal(new[] { "Ann Owner", "Australia", "Tasmania", "Hobart", "1 Shore Road", "7000" },
            new[] { "Name", "Country", "State", "City", "Address", "PostalCode" }.Select(k => owner.Single(p => p.Key.EndsWith("/" + k)).Value));
        Assert.Contains(await Get<IProjectService>().GetProjectsAsync(), p => p.Name == "Villa" && p.Description == "Beach house");
    }

    [Fact]
    public void NewProjectDialogOpensUnderANeutralCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // "English" names no region in parentheses.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en");
            Assert.Equal("", new NewProjectViewModel().Country);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task RenameProjectDialogRenamesToAFreeName()
    {
        await cgate.ConnectCommandInterfaceAsync();
        var projects = Get<IProjectService>();
        await projects.CreateProjectAsync("Alpha");
        await projects.CreateProjectAsync("Beta");

        var dialog = new RenameProjectViewModel { CurrentName = "Alpha", Name = "Beta" };
        Assert.False(await dialog.Rename.CanExecute.FirstAsync());
        dialog.Name = "Gamma";
        await dialog.Rename.Execute();

        // ProjectViewModel.ExecuteRenameAsync with the name the closed dialog hands back.
        Assert.True(dialog.DialogResult);
        await projects.RenameProjectAsync(dialog.CurrentName, dialog.Name);
        Assert.Equal(new[] { "Beta", "Gamma" }, (await projects.GetProjectsAsync()).Select(p => p.Name).Order());
    }
}
