/*
 * Builds a six-key unit as the Properties window does, on network 254 of an open project with
 * lighting groups 7 and 9. It then drives the scene manager, the user colour picker and the
 * dynamic colour editor view models the way their controls would. Each test serialises the unit
 * afterwards and checks the stored attributes, or reopens a new unit from them. The last test also
 * scans the live network and checks captured and sent group levels against the server. Until polls
 * a condition for a bounded time.
 */
using System.Reactive.Linq;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The scene manager and the nightlight colour editors of a key unit, through the view models their views create,
/// on a unit built by DeviceFactory on network 254 of an open project, as the Properties window builds it.
/// </summary>
public sealed class ScenesAndColoursTests : JobTestBase
{
    /// <summary>A new six-key unit on network 254 with lighting (56) in its first application slot.</summary>
    private async Task<BaseNccKeyInputDevice> KeyUnitAsync(params (string Key, string Value)[] pp)
    {
        // The two groups are created only after the network's applications are loaded; the
        // manager's GroupList later lists exactly these two addresses.
        var networks = await OpenProjectWithNetworkAsync();
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        await networks.CreateGroupAsync(254, 56, 7, "Kitchen");
        await networks.CreateGroupAsync(254, 56, 9, "Hall");

        var device = (BaseNccKeyInputDevice)DeviceFactory.GetDeviceByUnitType("KEYB6A", "KEYB6A");
        device.NetworkAddress = 254;
        // Starts from the default scene and sequence layouts and fills every threshold, colour and
        // group slot with FF bytes or zeros. The caller's pairs are applied on top, replacing a
        // default key or adding a new one.
        var ppattributes = new Dictionary<string, string>
        {
            ["SceneCount"] = DeviceConstants.KeyInputUnit_SceneCount_PpPropertyDefaultValue,
            ["SceneOffsets"] = DeviceConstants.KeyInputUnit_SceneOffsets_PpPropertyDefaultValue,
            ["SceneBucket"] = DeviceConstants.KeyInputUnit_SceneBucket_PpPropertyDefaultValue,
            ["SequenceCount"] = DeviceConstants.KeyInputUnit_SequenceCount_PpPropertyDefaultValue,
            ["SequenceOffsets"] = DeviceConstants.KeyInputUnit_SequenceOffsets_PpPropertyDefaultValue,
            ["SequenceBucket"] = DeviceConstants.KeyInputUnit_SequenceBucket_PpPropertyDefaultValue,
            ["Application"] = "38 FF FF FF",
            ["CBusVoltWarningSetThreshold"] = "FF",
            ["CBusVoltWarningClearThreshold"] = "FF",
            ["CBusVoltCriticalSetThreshold"] = "FF",
            ["CBusVoltCriticalClearThreshold"] = "FF",
            ["UnitOverTemperatureSetThreshold"] = "FF",
            ["UnitOverTemperatureClearThreshold"] = "FF",
            ["UserColourSaturation"] = "00 00",
            ["UserColourAngle"] = "00 00",
            ["UserColourSextant"] = "00 00",
            ["DynamicIndicatorColourControlGroup"] = "FF FF FF FF FF",
        };
        foreach (var (key, value) in pp)
        {
            ppattributes[key] = value;
        }
        // Address 20 on network 254 matches the live unit the scanning test adds to the server.
        var unit = new Dictionary<string, string> { ["OID"] = "9", ["Address"] = "20", ["UnitName"] = "KEY6", ["TagName"] = "KEY6" };
        // The custom properties are a new dictionary copied from the key input unit defaults, so
        // edits to this unit do not write into the shared constant.
        device.InitialiseFromAttributes(
            new Dictionary<AttribueDetail, IDictionary<string, string>> { [AttribueDetail.BaseDbAttribute] = unit },
            ppattributes,
            new Dictionary<string, string>(CBusConstants.KeyInputUnitCustomProperties),
            new Dictionary<int, IDictionary<string, string>>());
        return device;
    }

    /// <summary>Opens the manager as NccKeyInputDeviceSceneControl does, on the summary's scene list.</summary>
    private static CustomSceneManagerViewModel OpenSceneManager(BaseNccKeyInputDevice device)
    {
        var scenes = device.GlobalSection.Scenes.SceneVM;
        // The manager is handed the unit's scene rows, selected index and available applications,
        // all taken from the same scene view model.
        return new CustomSceneManagerViewModel(scenes.ParentDevice, scenes.NetworkObservable, scenes.SceneRowsCollection, scenes.SelectedSceneIndex, scenes.AvailableApplications);
    }

    [Fact]
    public async Task SceneEditedInManagerIsSavedIntoTheUnit()
    {
        var device = await KeyUnitAsync();
        var manager = OpenSceneManager(device);

        // Scene 1: the lighting groups Kitchen and Hall, the hall at level 128, then a new name.
        Assert.Equal(new[] { 7, 9 }, manager.GroupList.Select(g => g.Address));
        // With all groups selected, AddSceneItem adds one item per listed group, here 7 and 9, to
        // the selected scene.
        manager.SelectAllGroups = true;
        await manager.AddSceneItem.Execute();
        manager.SceneItems.Single(i => i.GroupAddress == 9).Level = 128;
        manager.SelectedSceneLabel.Name = "Evening";
        Assert.True(await manager.SaveSceneManagement.CanExecute.FirstAsync());
        await manager.SaveSceneManagement.Execute();
        Assert.True(manager.DialogResult);
        device.GlobalSection.Scenes.SceneVM.NotifyUpdatedSceneLabel();

        // What SerialiseAllAttributes stores in the unit's scene bucket and labels.
        var (stored, labels) = device.GetUpdatedSceneCollection();
        // Sorted by address, so the item order is not part of what is checked.
        var items = stored.Scenes[0].SceneItems.OrderBy(i => i.GroupAddress).ToList();
        Assert.Equal(new[] { 7, 9 }, items.Select(i => i.GroupAddress));
        Assert.All(items, i => Assert.Equal(1, i.ApplicationIndex));
        // Kitchen keeps the level a newly added item starts with, 255, and the hall holds the 128
        // set above.
        Assert.Equal(new[] { 255, 128 }, items.Select(i => i.Level));
        Assert.Equal("Evening", labels[0]);
        device.SerialiseAllAttributes(out _, out _, out var custom, out _);
        // Scene 1's label is stored under the first scene label key of the custom properties.
        Assert.Equal("Evening", custom[CBusConstants.KeyInputUnitSceneLabelCustomPropertyKeys[0]]);
    }

    [Fact]
    public async Task UserColourPickedIsSavedIntoTheUnit()
    {
        var device = await KeyUnitAsync();
        var colours = device.NightlightOptions.NightlightColour;
        // Profile 10 is the one the picker opens on; its name is later read back from profile
        // index 10 and from the second user colour name key.
        colours.ColourSelection = 10;

        // As NightlightColourPropertyEditorCustomControl opens the picker on User 2 and stores what it gives on OK.
        var picker = new CustomUserColorPickerViewModel(colours.CustomUserColors.First(c => c.ColorIndex == colours.SelectedNightlightColourProfile.Index));
        picker.UserColourName = "Amber";
        picker.Hue = 120;
        picker.Saturation = 0.5;
        await picker.SaveUserColor.Execute();
        Assert.True(picker.DialogResult);
        // The picker's hue and saturation are converted to the unit's stored form here, as the
        // control does on OK, and stored at the selected profile's index.
        colours.UpdateUserColorDataSource(colours.SelectedNightlightColourProfile.Index, new CustomUserColor
        {
            UserColourName = picker.UserColourName,
            Saturation = DataHelper.ConvertToPPHueSaturation(picker.Saturation),
            Angle = DataHelper.ConvertToPPHueAngle(picker.Hue),
            Sextant = DataHelper.ConvertToPPHueSextant(picker.Hue),
        });

        device.SerialiseAllAttributes(out _, out var pp, out var custom, out _);
        // Each array holds two user colour slots and only the second changes: saturation 0.5 is
        // expected as 128, and hue 120 as sextant 2 with angle 0.
        Assert.Equal(new[] { 0, 128 }, pp["UserColourSaturation"].ConvertHexaIntArrayToIntArray());
        Assert.Equal(new[] { 0, 2 }, pp["UserColourSextant"].ConvertHexaIntArrayToIntArray());
        Assert.Equal(new[] { 0, 0 }, pp["UserColourAngle"].ConvertHexaIntArrayToIntArray());
        Assert.Equal("Amber", custom[CBusConstants.KeyInputUnitUserColourNameCustomPropertyKeys[1]]);
        Assert.Equal("Amber", colours.NightlightColourProfilesList.Single(p => p.Index == 10).Name);
    }

    [Fact]
    public async Task DynamicColourGroupChosenIsSavedIntoTheUnit()
    {
        // The default attribute set has no such key, so this pair adds it with the value 0 for
        // this unit only.
        var device = await KeyUnitAsync(("ControlGroupOptionsApplicationIndexForIndicatorControlGroups", "0"));
        var colours = device.NightlightOptions.NightlightColour;

        // As NightlightColourPropertyEditorCustomControl opens the editor on Dynamic 2 and confirms it.
        var editor = new CustomDynamicColorViewModel(12, colours.DynamicColors);
        editor.SelectedDynamicColour.ModelProvider.PropertyModelValue.SelectedGroupAddress = 9;
        await editor.SaveDynamicColor.Execute();
        Assert.True(editor.DialogResult);
        colours.NotifyUpdatedDynamicColorDataSource();

        device.SerialiseAllAttributes(out _, out var pp, out _, out _);
        // Group 9 replaces FF in the second slot; the other four keep the FF they were loaded
        // with.
        Assert.Equal(new[] { 255, 9, 255, 255, 255 }, pp["DynamicIndicatorColourControlGroup"].ConvertHexaIntArrayToIntArray());
    }

    [Fact]
    public async Task SavedSceneReopensWithTheUnit()
    {
        var device = await KeyUnitAsync();
        var manager = OpenSceneManager(device);
        manager.SelectAllGroups = true;
        await manager.AddSceneItem.Execute();
        await manager.SaveSceneManagement.Execute();

        // As the Properties window reopens the unit from what was saved.
        device.SerialiseAllAttributes(out var db, out var pp, out var custom, out var dali);
        var reopened = (BaseNccKeyInputDevice)DeviceFactory.GetDeviceByUnitType("KEYB6A", "KEYB6A");
        reopened.NetworkAddress = 254;
        reopened.InitialiseFromAttributes(db, pp, custom, dali);
        // Order() makes the check independent of the order the reopened items come back in.
        Assert.Equal(new[] { 7, 9 }, reopened.SceneRowModelCollection[0].SceneItems.Select(i => i.GroupAddress).Order());
    }

    [Fact]
    public async Task PastedSceneKeepsItsOwnItems()
    {
        var manager = OpenSceneManager(await KeyUnitAsync());
        manager.SelectAllGroups = true;
        await manager.AddSceneItem.Execute();

        // Scene 1 copied into scene 2, whose hall is then dimmed: scene 1 keeps its own hall level.
        await manager.CopyScene.Execute();
        manager.SelectedSceneLabel = manager.SceneLabelsUpdated[1];
        await manager.PasteScene.Execute();
        manager.SceneItems.Single(i => i.GroupAddress == 9).Level = 33;

        Assert.Equal(new[] { 7, 9 }, manager.SceneItems.Select(i => i.GroupAddress));
        // Scene 1's hall still reads 255 after scene 2's hall is set to 33. The check fails if the
        // pasted scene shared its item objects with the scene it came from.
        Assert.Equal(255, manager.SceneLabelsUpdated[0].SceneItems.Single(i => i.GroupAddress == 9).Level);
    }

    [Fact]
    public async Task LiveLevelsAreCapturedAndSentOnAnOpenScannedNetwork()
    {
        // The unit's network opened and scanned as the devices view does it; the kitchen is at 100.
        server.AddLiveUnits("254 20 KEYB6A 5086GF 99.9 1.2.0");
        var device = await KeyUnitAsync();
        var devices = new CBusDevicesViewModel(254);
        // Activating the devices view model and then scanning opens network 254 the way the
        // devices view does.
        devices.Activator.Activate();
        await devices.ScanNetwork.Execute();
        // Sets group 7 to 100 on the server, so capture has a level other than the default 255 to
        // read.
        await cgate.RampNetworkGroupLevel("Home", 254, 56, 7, 100, 0, false);

        var manager = OpenSceneManager(device);
        manager.SelectAllGroups = true;
        await manager.AddSceneItem.Execute();
        // CanSendLevels turns true asynchronously, so it is polled rather than checked once.
        await Until(() => manager.CanSendLevels);

        // The window binds the capture button after the manager is built.
        Assert.True(await manager.CaptureLevelsCommand.CanExecute.FirstAsync());
        await manager.CaptureLevelsCommand.Execute();
        Assert.Equal(100, manager.SceneItems.Single(i => i.GroupAddress == 7).Level);

        // With SendLevels on, changing the selected item's level is expected to reach the network.
        // The poll waits until the server reports 77 for group 9.
        manager.SendLevels = true;
        manager.SelectedSceneItem = manager.SceneItems.Single(i => i.GroupAddress == 9);
        manager.SelectedSceneItem.Level = 77;
        await Until(() => cgate.GetNetworkGroupLevel("Home", 254, 56, 9).Result == 77);
    }

    private static async Task Until(Func<bool> condition)
    {
        // At most 100 checks 50 ms apart, about five seconds in all. The final assertion fails the
        // test if the condition never held.
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }
}
