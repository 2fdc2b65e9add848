/*
 * Each test opens a project holding network 254 through OpenProjectWithNetworkAsync, builds the
 * view model for one application address (56, 206, 228 or 238), runs its commands and checks the
 * outcome in the network service's cache or in what the database reads back. Unit traffic is made
 * on the server side with AddLiveUnits and UnitReports, and reaches the client once
 * ConnectStatusChangePortAsync has run. View models update asynchronously, so most checks wait
 * through Until rather than asserting straight after a command.
 */
using System.Reactive.Linq;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The applications, groups and levels, error-reporting, emergency-lighting and measurement jobs through their view
/// models (see <see cref="JobTestBase"/>). Confirmations need the dialog service, which can't load here: where a
/// command asks one first, the test calls what the command runs after a Yes.
/// </summary>
public sealed class ApplicationsTests : JobTestBase
{
    [Fact]
    public async Task AddRestrictedApplicationEditAndDeleteLeavesTheList()
    {
        var networks = await OpenProjectWithNetworkAsync();
        var network = networks.LookupNetwork(254);

        // 206 has a fixed name and no description box, so Create goes without a description.
        var add = new NewApplicationViewModel(null, null, null, 254) { ApplicationAddress = "206" };
        // The name is filled in from the typed address alone, before Create runs, and it is what
        // makes Create possible without a description.
        Assert.Equal("Error", add.ApplicationName);
        // CanExecute is read once through FirstAsync, so this checks the state right after the
        // address was set.
        Assert.True(await add.Create.CanExecute.FirstAsync());
        await add.Create.Execute();
        Assert.True(add.DialogResult);

        // Restricted applications can't be edited; an ordinary one is.
        await networks.CreateApplicationAsync(254, 48, "Heating", string.Empty);
        // IsEditMode is not involved here: the view model takes the cached application entry and
        // sends the new name and description when Edit runs; the check then reads the database
        // through GetApplicationsAsync rather than the cache.
        var edit = new EditApplicationViewModel(null, null, 254, networks.LookupApplication(254, 48)) { ApplicationName = "Hall", ApplicationDescription = "Ground floor" };
        Assert.True(await edit.Edit.CanExecute.FirstAsync());
        await edit.Edit.Execute();
        Assert.Equal("Hall", (await networks.GetApplicationsAsync("Home", 254, new[] { 48 })).Single().Name);

        // ApplicationsViewModel's Delete runs this after its confirmation's Yes (the view model's type can't load
        // here); the reload drops the application, and takes the names the database holds.
        Assert.True(network.ObservableApplicationsCache.Lookup(206).HasValue);
        // The delete removes 206 from the observable cache directly, without waiting for a reload.
        await networks.DeleteApplicationAsync(254, 206);
        Assert.False(network.ObservableApplicationsCache.Lookup(206).HasValue);
        // The name is changed in the database past the network service, so only the reload below
        // can bring "Hall lights" into the cache; the check shows that the reload takes names from
        // the database instead of keeping the cached ones.
        await cgate.SendDBSetCommandAsync("//Home/Project/Network[Address=254]/Application[Address=48]/TagName", "Hall lights");
        await networks.LoadApplicationsForNetworkAsync(network);
        Assert.Equal("Hall lights", networks.LookupApplication(254, 48).Name);
    }

    [Fact]
    public async Task AddEditDeleteAndPasteGroupsAndLevels()
    {
        var networks = await OpenProjectWithNetworkAsync();
        // Heating at 48 is made and the applications are reloaded so that the paste further down
        // has a target application in the cache.
        await networks.CreateApplicationAsync(254, 48, "Heating", string.Empty);
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        var lighting = new LightingTypeApplicationViewModel(254, 56);
        await lighting.Refresh.Execute();

        // Add mode puts one NewGroupRowModel placeholder row into Groups, and that row takes the
        // address and name that are saved.
        await lighting.EnterGroupAddMode.Execute();
        var newgroup = lighting.Groups.OfType<NewGroupRowModel>().Single();
        newgroup.Address = 7;
        newgroup.Name = "Kitchen";
        await lighting.SaveNewGroup.Execute(false);
        // Saving replaces the placeholder with a stored GroupRowModel, so the wait checks both the
        // count and the row type.
        await Until(() => lighting.Groups.Count == 1 && lighting.Groups[0] is GroupRowModel);

        // With IsEditMode set and CurrentGroupAddress 7, Accept renames the Kitchen group rather
        // than adding a new one.
        var editgroup = new AddEditGroupViewModel(null, null, 254, 56, "Kitchen") { IsEditMode = true, CurrentGroupAddress = 7, Name = "Dining" };
        await editgroup.Accept.Execute(true);
        Assert.Equal("Dining", (await networks.GetGroupsAsync("Home", 254, 56)).Single(g => g.Address == 7).Name);

        // Four levels at once into the checked group, one renamed, one deleted (what Delete runs after a Yes).
        lighting.Groups[0].IsChecked = true;
        // The add-multiple count becomes positive only after the checked group is taken up, so the
        // test waits before overwriting it with 4.
        await Until(() => lighting.AddMultipleLevelsCount > 0);
        lighting.AddMultipleLevelsCount = 4;
        await lighting.SaveMultipleLevels.Execute();
        await Until(() => lighting.Levels.Count == 4);
        // The address is read before the delete changes Levels; the rename goes to Levels[1] and
        // the delete to Levels[0], so 4 − 1 = 3 levels remain, with Dinner among them.
        var level = lighting.Levels[1].Address;
        var editlevel = new AddEditLevelViewModel(null, null, 254, 56, 7, lighting.Levels[1].Name) { IsEditMode = true, CurrentLevelAddress = level, Name = "Dinner" };
        await editlevel.Accept.Execute(true);
        await networks.DeleteLevelsAsync(254, 56, 7, new[] { lighting.Levels[0].Address });
        var levels = (await networks.GetLevelsAsync("Home", 254, 56, 7)).OrderBy(l => l.Address).ToList();
        Assert.Equal(3, levels.Count);
        Assert.Equal("Dinner", levels.Single(l => l.Address == level).Name);

        // The tiles count the levels the database holds (ApplicationsViewModel.Refresh, whose type can't load here).
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        // The reload recounts from the database: 3 levels and 1 group under Lighting.
        Assert.Equal(3, networks.LookupApplication(254, 56).LevelCount);
        Assert.Equal(1, networks.LookupApplication(254, 56).GroupCount);

        // Groups copied from Lighting paste into Heating, with their levels.
        var paste = new PasteHandler();
        // The data object names only group 7 of application 56, yet the pasted group arrives as
        // "Dining" with 3 levels, which shows the paste reads the group's current rename and
        // delete from the source.
        await paste.PasteGroups(254, 48, 0..254, new CommissionPaste(CBusDataFactory.CreateGroupsDataObject("Home", 254, 56, new[] { 7 })));
        Assert.Equal("Dining", (await networks.GetGroupsAsync("Home", 254, 48)).Single(g => g.Address == 7).Name);
        Assert.Equal(3, (await networks.GetLevelsAsync("Home", 254, 48, 7)).Count());

        // Levels copied from Dining paste into a group added from its window.
        var addgroup = new AddEditGroupViewModel(null, null, 254, 56, null) { Address = 9, Name = "Lounge" };
        // Without IsEditMode, Accept adds group 9 instead of editing one.
        await addgroup.Accept.Execute(false);
        // Each copied level carries only its address, so the equal names in the check below have
        // to come from source group 7 rather than from this object.
        var copied = new DOGroup { Address = 7, Levels = levels.Select(l => new DOLevel { Address = l.Address }).ToArray() };
        var application = new DOApplication { Address = 56, Groups = new[] { copied } };
        var project = new DOProject { Name = "Home", Networks = new[] { new DONetwork { Address = 254, Applications = new[] { application } } } };
        // The GroupRowModel for group 9 is the paste target, and NodeType Level makes this a level
        // paste rather than a group paste.
        await paste.PasteLevels(254, 56, 0..255, new GroupRowModel(254, 56, 9, null, null), new CommissionPaste(new CBusDataObject { Project = project, NodeType = CBusNodeType.Level }));
        Assert.Equal(levels.Select(l => l.Name), (await networks.GetLevelsAsync("Home", 254, 56, 9)).OrderBy(l => l.Address).Select(l => l.Name));

        // Delete runs this after a Yes.
        await networks.DeleteGroupsAsync(254, 56, new[] { 7 });
        // No Refresh runs after the delete, so the lighting view model drops group 7 from the
        // cache change alone.
        await Until(() => lighting.Groups.Count == 1 && lighting.Groups[0].Address == 9);
    }

    [Fact]
    public async Task RenamedApplicationListsItsGroupsOnce()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        await networks.CreateGroupAsync(254, 56, 7, "Kitchen");
        var lighting = new LightingTypeApplicationViewModel(254, 56);
        await lighting.Refresh.Execute();
        await Until(() => lighting.Groups.Count == 1);

        // The edit puts a new application entry, with its groups loaded again, in the cache.
        await networks.EditApplicationAsync(254, 56, "Lights", string.Empty);
        // A fixed delay is used instead of Until because the test checks that no duplicate
        // appears, and Until would pass at once on the current state.
        await Task.Delay(500);
        // A group listed twice after the rename would show here as a count of 2.
        Assert.Equal(1, lighting.GroupCount);
        Assert.Single(lighting.Groups);
    }

    [Fact]
    public async Task GroupRowShowsTheLevelItsGroupWasRampedTo()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);
        await networks.CreateGroupAsync(254, 56, 1, "Hall");
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        // The ramp happens before the view model exists, so the row's level has to come from the
        // state read during Refresh and not from a later change event.
        await cgate.RampNetworkGroupLevel("Home", 254, 56, 1, 128, 0, false);

        // Live levels are on by default; the view runs Refresh when it opens.
        var lighting = new LightingTypeApplicationViewModel(254, 56);
        await lighting.Refresh.Execute();
        var row = Assert.IsType<GroupRowModel>(Assert.Single(lighting.Groups));
        Assert.Equal(128, row.CurrentLevel);
        Assert.Equal("Level 128", row.CurrentLevelText);
    }

    [Fact]
    public async Task AddErrorReportingChannelThenAcknowledgeAndClearItsReport()
    {
        // The string registers unit 12 on network 254 as live, so that the server can send reports
        // from it.
        server.AddLiveUnits("254 12 RELDN8A 5508RDN 1234.56 2.1.0");
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);
        // Without the status change port, the reports that UnitReports sends would never reach the
        // view model.
        await cgate.ConnectStatusChangePortAsync();
        await networks.CreateApplicationAsync(254, 206, CBusConstants.APPLICATION_NAME_ERROR_REPORTING, string.Empty);
        var errors = new ErrorReportingApplicationViewModel(254, 206);
        // Activate runs the view model's activation, which the test does itself because there is
        // no view here.
        errors.Activator.Activate();

        await errors.EnterDeviceChannelAddMode.Execute();
        // A new device-channel row is given a default device name before it is saved.
        Assert.Equal("Device 0", errors.DeviceChannels.OfType<NewDeviceChannelErrorRowModel>().Single().DeviceName);
        await errors.SaveNewDeviceChannel.Execute(false);
        await Until(() => errors.DeviceChannels.Count == 1 && errors.DeviceChannels[0] is DeviceChannelErrorRowModel);
        var row = (DeviceChannelErrorRowModel)errors.DeviceChannels[0];

        // The unit reports a general failure on that channel; the user acknowledges it, then clears it.
        server.UnitReports($"254 12 error 206 {row.DeviceID} {row.ChannelID} 3");
        // The severity is taken from the last field of the report, 3 here.
        await Until(() => row.Severity == 3);
        Assert.True(await row.ACKCommand.CanExecute.FirstAsync());
        // The clear comes after the acknowledge has taken effect, and ends with the row holding no
        // error.
        await row.ACKCommand.Execute();
        await Until(() => row.IsAcknowledged);
        await row.ClearCommand.Execute();
        await Until(() => row.Error == null);
    }

    [Fact]
    public async Task AddEmergencyTestGroupAndDevice()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateApplicationAsync(254, 238, CBusConstants.APPLICATION_NAME_EMERGENCY_EXIT, string.Empty);
        var emergency = new EmergencyAndExitLightingApplicationViewModel(254, 238);
        emergency.Activator.Activate();
        await emergency.Refresh.Execute();

        // A DTT out of 90-1440 is refused with its message (the warning that lists it needs the dialog service,
        // which can't load here, so add mode ends there) and no group is made.
        await emergency.EnterGroupAddMode.Execute();
        var refused = emergency.Groups.OfType<NewTestGroupRowModel>().Single();
        // A DTT of 10 lies below the 90–1440 range.
        refused.DTT = 10;
        await emergency.SaveNewGroup.Execute(false);
        Assert.Equal(new[] { IxneNor.CBus.Language.Networks.Validation_AddressInRange }, refused.DTTValidation.Errors);
        // No group exists at the placeholder's address after the refused save.
        Assert.Null(networks.LookupGroup(254, 238, refused.Address));

        await emergency.EnterGroupAddMode.Execute();
        var newgroup = emergency.Groups.OfType<NewTestGroupRowModel>().Single();
        newgroup.Address = 5;
        newgroup.Name = "Stairs";
        await emergency.SaveNewGroup.Execute(false);
        await Until(() => emergency.Groups.Count == 1 && emergency.Groups[0] is TestGroupRowModel);
        Assert.Equal("Stairs", networks.LookupGroup(254, 238, 5).Name);

        // One emergency light on the new test group, from the add-multiple form.
        emergency.AddMultipleTestGroupAddress = 5;
        emergency.AddMultipleSubChannelCount = 1;
        await emergency.SaveMultipleSubChannels.Execute();
        await Until(() => emergency.DeviceCount == 1);
        Assert.Equal(5, emergency.Devices[0].TestGroup);
    }

    [Fact]
    public async Task AddMeasurementChannelThenSeeItsLoggedValue()
    {
        server.AddLiveUnits("254 12 RELDN8A 5508RDN 1234.56 2.1.0");
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);
        await cgate.ConnectStatusChangePortAsync();
        await networks.CreateApplicationAsync(254, 228, CBusConstants.APPLICATION_NAME_MEASUREMENT, string.Empty);
        var measurement = new MeasurementApplicationViewModel(254, 228);
        measurement.Activator.Activate();

        await measurement.EnterDeviceChannelAddMode.Execute();
        await measurement.SaveNewDeviceChannel.Execute(false);
        await Until(() => measurement.DeviceChannels.Count == 1 && measurement.DeviceChannels[0] is DeviceChannelMeasurementRowModel);
        var row = measurement.DeviceChannels[0];

        // The unit logs 2150 × 10^-2 in °C (unit code 0) on that channel.
        server.UnitReports($"254 12 measurement 228 {row.DeviceID} {row.ChannelID} 2150 -2 0");
        // 2150 × 10^-2 = 21.5; Contains is used because the shown value may carry more text around
        // the number.
        await Until(() => row.CurrentValue != null && row.CurrentValue.Contains("21.5"));
    }

    [Fact]
    public async Task AddMultipleFormListsTheChosenDevicesChannels()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateApplicationAsync(254, 228, CBusConstants.APPLICATION_NAME_MEASUREMENT, string.Empty);
        var measurement = new MeasurementApplicationViewModel(254, 228);
        measurement.Activator.Activate();
        await measurement.EnterDeviceChannelAddMode.Execute();
        await measurement.SaveNewDeviceChannel.Execute(false);
        await Until(() => measurement.DeviceChannels.Count == 1 && measurement.DeviceChannels[0] is DeviceChannelMeasurementRowModel);

        // The add-multiple form, pointed at the device just added, lists its channel.
        measurement.AddMultipleDeviceStartAddress = measurement.DeviceChannels[0].DeviceID;
        // ExistingChannels is null until the chosen device's channels have loaded, so the ?. keeps
        // the poll false instead of throwing.
        await Until(() => measurement.ExistingChannels?.Count == 1);
    }

    [Fact]
    public async Task ErrorReportingAddMultipleFormListsTheChosenDevicesChannels()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateApplicationAsync(254, 206, CBusConstants.APPLICATION_NAME_ERROR_REPORTING, string.Empty);
        var errors = new ErrorReportingApplicationViewModel(254, 206);
        errors.Activator.Activate();
        await errors.EnterDeviceChannelAddMode.Execute();
        await errors.SaveNewDeviceChannel.Execute(false);
        await Until(() => errors.DeviceChannels.Count == 1 && errors.DeviceChannels[0] is DeviceChannelErrorRowModel);

        errors.AddMultipleDeviceStartAddress = errors.DeviceChannels[0].DeviceID;
        await Until(() => errors.ExistingChannels?.Count == 1);
    }

    /// <summary>
    /// Tries the condition up to 100 times, 50 ms apart (about 5 s in all), and then asserts it
    /// once more so that a timeout fails the test.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }

    [Fact]
    public async Task ErrorReportingAddMultipleClearsTheTypeMismatchOnAnotherDevice()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateApplicationAsync(254, 206, CBusConstants.APPLICATION_NAME_ERROR_REPORTING, string.Empty);
        // Device 1 stores a type the form does not offer; device 2 stores none (Any).
        var unsupported = new DeviceChannel { Address = 1, Name = "Old" };
        // Device 1 stores error device type "999" as a custom property, which the add-multiple
        // form does not offer.
        unsupported.CustomProperties.UpdateCustomproperties(new[] { new CustomProperty("ErrorDeviceType", "999") });
        await networks.CreateMultipleChannelsAsync(254, 206, unsupported, new[] { new Channel(1) { Address = 0, Name = "A" } });
        await networks.CreateMultipleChannelsAsync(254, 206, new DeviceChannel { Address = 2, Name = "New" }, new[] { new Channel(2) { Address = 0, Name = "B" } });
        var errors = new ErrorReportingApplicationViewModel(254, 206);
        errors.Activator.Activate();

        // Choosing device 1 raises the type mismatch; moving on to device 2 must clear it and
        // enable the save again.
        errors.AddMultipleDeviceStartAddress = 1;
        await Until(() => errors.HasAddMultipleValidationError);
        errors.AddMultipleDeviceStartAddress = 2;

        await Until(() => !errors.HasAddMultipleValidationError);
        Assert.True(await errors.SaveMultipleDeviceChannels.CanExecute.FirstAsync());
    }
}
