using System.Reactive.Linq;
using ControllerStandIn;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using NLog.Targets;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The controller-sync job as ObjectSyncControlHandler runs it below its windows: the authentication view model signs
/// in to the controller stand-in at the address and port the user types, then ControllerSyncStatusUpdateViewModel
/// pulls or pushes the tags of network 254 between it and project Home on the C-Gate stand-in (see
/// <see cref="JobTestBase"/>). The pull stops at the step that sorts the tags into conflicts, new tags and duplicates:
/// that step hands the status window (a System.Windows.Window) to the conflict and duplicate windows, so the runtime
/// here, which has no WPF, cannot compile it. The push sorts them and stops only where it shows one of those windows.
/// </summary>
public sealed class ControllerSyncTests : JobTestBase
{
    private readonly ControllerStandInServer controller = new(0, "admin", "secret");
    private readonly MemoryTarget log = new() { Layout = "${exception:format=tostring}" };

    public ControllerSyncTests()
    {
        controller.Start();
        var configuration = new NLog.Config.LoggingConfiguration();
        configuration.AddRuleForOneLevel(NLog.LogLevel.Error, log, "*" + nameof(ControllerSyncStatusUpdateViewModel));
        NLog.LogManager.Configuration = configuration;
    }

    public override void Dispose()
    {
        NLog.LogManager.Configuration = null;
        controller.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Project Home: group 1 "Hall" on network 254's Lighting application (56) and a controller (5500NAC, units group
    /// 0) added from the library.
    /// </summary>
    private async Task<INetworkService> ProjectWithAControllerAsync()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateGroupAsync(254, 56, 1, "Hall");
        var library = new LibraryViewModel(254);
        await library.Load.Execute();
        for (var i = 0; i < 200 && !library.LibraryUnits.Any(u => u.CatalogNumber == "5500NAC"); i++) await Task.Delay(50);
        library.SelectedCatalogDevice = library.LibraryUnits.First(u => u.CatalogNumber == "5500NAC");
        await library.Add.Execute();
        return networks;
    }

    /// <summary>The controller calls the project's group 1 "Hallway" and holds a new group 2 "Kitchen".</summary>
    private async Task<INetworkService> ProjectAndControllerWithAConflictAsync()
    {
        var networks = await ProjectWithAControllerAsync();
        controller.Seed("""
            {"cbustagmaps": [
              {"address": "254/56/1", "cbustagmap": {"network": "Main", "application": "Lighting", "group": "Hallway", "levels": []}},
              {"address": "0/56/2", "cbustagmap": {"network": "Main", "application": "Lighting", "group": "Kitchen", "levels": [{"value": 128, "text": "Half"}]}}]}
            """);
        return networks;
    }

    /// <summary>Signs in on a temporary connection, as the user does: address and port typed in.</summary>
    private async Task<CBusControllerAuthenticationViewModel> SignInAsync(ControllerStandInServer to = null)
    {
        var authentication = new CBusControllerAuthenticationViewModel(null) { IPAddress = "127.0.0.1", HttpsPort = (to ?? controller).Port, Password = "secret" };
        await authentication.Authenticate.Execute();
        Assert.True(authentication.IsAuthenticatedSuccessfully, authentication.AuthenticationError);
        Assert.Equal(254, authentication.CBusSettings.Localnetwork);
        return authentication;
    }

    /// <summary>
    /// The sync ran its downloads and then failed where it sorts the tags or shows their conflicts (the failure it logged
    /// last names that step), ended as complete and closed its connection. Closing the status window, in its catch,
    /// cannot load either.
    /// </summary>
    private async Task StopsAtTheConflictStep(CBusControllerAuthenticationViewModel authentication, ControllerSyncStatusUpdateViewModel sync, Func<Task> run, string step)
    {
        var stop = await Assert.ThrowsAsync<FileNotFoundException>(run);
        Assert.StartsWith("PresentationFramework", stop.FileName);
        var failure = log.Logs[^1];
        Assert.Contains("PresentationFramework", failure);
        Assert.Contains($"ControllerSyncStatusUpdateViewModel.{step}()", failure);
        Assert.True(sync.IsOperationCompleted);
        Assert.Null(authentication.HttpClient);
    }

    [Fact]
    public async Task PullWithAConflictStopsAtTheConflictStepAndImportsNothing()
    {
        var networks = await ProjectAndControllerWithAConflictAsync();
        var authentication = await SignInAsync();
        var sync = new ControllerSyncStatusUpdateViewModel("NAC");

        await StopsAtTheConflictStep(authentication, sync, () => sync.ExecutePullAsync(authentication, 254, 0), "ValidateTagsForRetrieveOperation");

        Assert.Equal(IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_RetrieveComplete, sync.StatusMessage);
        var groups = (await networks.GetGroupsAsync("Home", 254, 56)).ToDictionary(g => g.Address, g => g.Name);
        Assert.Equal("Hall", groups[1]);
        Assert.False(groups.ContainsKey(2));
    }

    [Fact]
    public async Task PushWithAConflictStopsAtTheConflictStepAndWritesNothing()
    {
        var networks = await ProjectAndControllerWithAConflictAsync();
        await networks.CreateGroupAsync(254, 56, 3, "Porch");
        var before = controller.State().ToJsonString();
        var authentication = await SignInAsync();
        var sync = new ControllerSyncStatusUpdateViewModel("NAC");

        await StopsAtTheConflictStep(authentication, sync, () => sync.ExecutePushAsync(authentication, 254, 0), "ValidateTagsForTransferOperationAsync");

        Assert.Equal(IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_TransferComplete, sync.StatusMessage);
        Assert.Equal(before, controller.State().ToJsonString());
    }

    /// <summary>
    /// With Study (level 128 "Half") and Porch added, a push to the empty controller writes the project's three groups
    /// and none of its placeholder groups at 255; a push to a controller holding Study as 0/56/2 (0: its local
    /// network) writes Hall and Porch and no second Study.
    /// </summary>
    [Fact]
    public async Task PushWritesEachProjectGroupOnceAndNoPlaceholder()
    {
        var networks = await ProjectWithAControllerAsync();
        await networks.CreateGroupAsync(254, 56, 2, "Study");
        await networks.CreateLevelAsync(254, 56, 2, 128, "Half");
        await networks.CreateGroupAsync(254, 56, 3, "Porch");
        await networks.PreLoadCacheForNetworkAsync(254); // as the units view does, where the controller's properties open
        using var holding = new ControllerStandInServer(0, "admin", "secret");
        holding.Start();
        holding.Seed("""{"cbustagmaps": [{"address": "0/56/2", "cbustagmap": {"network": "Main", "application": "Lighting", "group": "Study", "levels": [{"value": 128, "text": "Half"}]}}]}""");
        static string[] Tags(ControllerStandInServer c) => c.State()["cbustagmaps"]!.AsArray().Select(t => (string)t!["address"]!).ToArray();

        await new ControllerSyncStatusUpdateViewModel("NAC").ExecutePushAsync(await SignInAsync(), 254, 0);
        await new ControllerSyncStatusUpdateViewModel("NAC").ExecutePushAsync(await SignInAsync(holding), 254, 0);

        Assert.Equal(["254/56/1", "254/56/2", "254/56/3"], Tags(controller));
        Assert.Equal(["0/56/2", "254/56/1", "254/56/3"], Tags(holding));
        Assert.Empty(log.Logs);
    }

    /// <summary>
    /// The pull and push show the conflict window only when its view model has project rows as soon as it is made: a
    /// level that the controller names otherwise ("Dim" for the project's "Half" at 128) is such a row.
    /// </summary>
    [Fact]
    public void ALevelConflictIsListedAsSoonAsTheConflictWindowModelIsMade()
    {
        static Dictionary<string, CacCBusTagmapExt> Tag(string level) => new()
        {
            ["254/56/1"] = new() { Address = "254/56/1", CBusTagmap = new() { Network = "Main", Application = "Lighting", Group = "Hall", Levels = [new() { Value = 128, Text = level }] } },
        };
        var project = Tag("Half");
        var controller = Tag("Dim");
        controller["254/56/1"].CBusTagmap.SetConflictLevels(controller["254/56/1"].CBusTagmap.Levels);

        var resolve = new ControllerSyncConflictResolveViewModel("NAC", "127.0.0.1", new(), new(), new(), new(), project, controller, new(), true);

        Assert.Equal("Hall/Half", Assert.Single(resolve.ProjectItems).Name);
        Assert.Equal("Hall/Dim", Assert.Single(resolve.ControllerItems).Name);
    }

    /// <summary>
    /// The sync sorts tags and objects with Except and Distinct, so what their Equals counts equal must drop out there
    /// too: a level read without "text" and one with "", an error object with and without a poll interval.
    /// </summary>
    [Fact]
    public void TagsAndObjectsThatAreEqualDropOutOfTheSort()
    {
        static T Read<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json);
        var tag = Read<CBusTagmapTag>("""{"network": "Main", "group": "Hall", "levels": [{"value": 128}]}""");
        var sametag = Read<CBusTagmapTag>("""{"network": "Main", "group": "Hall", "subgroup": "", "levels": [{"value": 128, "text": ""}]}""");
        var obj = Read<CacObjTag>("""{"address": "254/206/1", "errorparams": {"cbe_devicetype": "DALI"}}""");
        var polled = Read<CacObjTag>("""{"address": "254/206/1", "pollinterval": 30, "errorparams": {"cbe_devicetype": "DALI"}}""");

        Assert.Single(new[] { tag, sametag }.Distinct());
        Assert.Empty(new[] { polled }.Except([obj]));
    }
}
