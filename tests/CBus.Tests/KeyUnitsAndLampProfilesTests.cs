/*
 * Exercises the key-unit dialogs and the custom lamp profile editor without their WPF windows.
 * Units come from DeviceFactory, and KeyUnit fills a six-key unit's attributes; each test then
 * drives the view models directly. Where a control would open a window through
 * Interactions.DisplaySecondaryWindow, the test registers a handler that builds the window's view
 * model from the window arguments and sets the output the window would return. Results are checked
 * by reading the unit's properties back or by serialising its attributes. Two tests use the
 * project and network from JobTestBase, because their group and level names are read from C-Gate.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using OxyPlot;
using ReactiveUI;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The key-unit dialogs (sequence manager, key overview) and the custom lamp profile editor, through the view
/// models their views create, on units built by DeviceFactory as the Properties window builds them.
/// </summary>
public sealed class KeyUnitsAndLampProfilesTests : JobTestBase
{
    /// <summary>A six-key unit as read from a new unit: no scenes, no sequences, widgets as given.</summary>
    private static BaseNccKeyInputDevice KeyUnit(params (string Key, string Value)[] pp)
    {
        // The cast throws InvalidCastException if the factory returns something other than a
        // BaseNccKeyInputDevice for KEYB6A, so every key-unit test depends on this mapping.
        var device = (BaseNccKeyInputDevice)DeviceFactory.GetDeviceByUnitType("KEYB6A", "KEYB6A");
        // These defaults are the smallest set of attributes this unit is loaded with here; scene
        // count 0 with zeroed offsets and an all-FF bucket is what the scenes of an erased unit
        // look like.
        var ppattributes = new Dictionary<string, string>
        {
            ["CBusVoltWarningSetThreshold"] = "FF",
            ["CBusVoltWarningClearThreshold"] = "FF",
            ["CBusVoltCriticalSetThreshold"] = "FF",
            ["CBusVoltCriticalClearThreshold"] = "FF",
            ["UnitOverTemperatureSetThreshold"] = "FF",
            ["UnitOverTemperatureClearThreshold"] = "FF",
            ["UserColourSaturation"] = "00 00",
            ["UserColourAngle"] = "00 00",
            ["UserColourSextant"] = "00 00",
            ["SceneCount"] = "0",
            ["SceneOffsets"] = string.Join(" ", Enumerable.Repeat("00", 8)),
            ["SceneBucket"] = string.Join(" ", Enumerable.Repeat("FF", 216)),
        };
        // Overrides replace defaults key by key through the indexer, so a pair with a key already
        // in the table wins, and a new key is simply added.
        foreach (var (key, value) in pp)
        {
            ppattributes[key] = value;
        }
        // The base attributes give the unit an OID, address 20 and a name; the other two attribute
        // maps passed below are empty.
        var unit = new Dictionary<string, string> { ["OID"] = "9", ["Address"] = "20", ["UnitName"] = "KEY6", ["TagName"] = "KEY6" };
        device.InitialiseFromAttributes(
            new Dictionary<AttribueDetail, IDictionary<string, string>> { [AttribueDetail.BaseDbAttribute] = unit },
            ppattributes,
            new Dictionary<string, string>(),
            new Dictionary<int, IDictionary<string, string>>());
        // The device is not registered with any network; tests that need group names set
        // NetworkAddress themselves.
        return device;
    }

    /// <summary>Opens the overview as NccKeyInputDeviceKeyAssignmentSummaryControl does.</summary>
    private static async Task<NccKeyInputKeyAssignmentOverviewViewModel> OpenOverviewAsync(BaseNccKeyInputDevice device)
    {
        // If the command never raises the interaction, this stays null and callers fail on their
        // first use of it.
        NccKeyInputKeyAssignmentOverviewViewModel overview = null;
        // The handler is disposed when this method returns, so it does not catch windows opened
        // later in the same test.
        using var handler = Interactions.DisplaySecondaryWindow.RegisterHandler(interaction =>
        {
            // The overview only needs its arguments; the output is null because the overview
            // returns nothing to the control.
            overview = new NccKeyInputKeyAssignmentOverviewViewModel((NccKeyInputKeyAssignmentOverviewWindowArgs)interaction.Input.WindowParameters[0]);
            interaction.SetOutput(null);
        });
        await device.GlobalSection.KeyAssignments.ManageKeyAssignmentOverviewWindow.Execute();
        return overview;
    }

    [Fact]
    public async Task SequenceManagerOpensOnKeyUnitAndLightingActionAddedThereReachesTheUnit()
    {
        // The unit starts with no sequences, so the sequence the manager edits is a new one.
        var device = KeyUnit();

        // As NccKeyInputSequenceSummaryControl: the manager is built from the window arguments and its OK pressed.
        using var handler = Interactions.DisplaySecondaryWindow.RegisterHandler(async interaction =>
        {
            var manager = new NccKeyInputSequenceManagerViewModel((NccKeyInputSequenceManagerWindowArgs)interaction.Input.WindowParameters[0]);
            // The selection holds a single entry, the Lighting action type, so the add command
            // below adds exactly one lighting item to the selected sequence.
            manager.SelectedActionTypes = new ArrayList { manager.ActionTypesCollection.Single(x => x.SelectedValue == NccKeyInputSequenceItemType.Lighting) };
            await manager.AddSelectedSequenceItemCommand.Execute();
            ((NccKeyInputSequenceItemLightingVM)Assert.Single(manager.SelectedSequence.SequenceItemsCollection)).Level = 200;
            // OK must be enabled after the edit; if it were not, Execute would not run it and the
            // output would be stale.
            Assert.True(await manager.OkCommand.CanExecute.FirstAsync());
            await manager.OkCommand.Execute();
            interaction.SetOutput(manager.GetOutput());
        });
        // The command runs only after the handler has run and returned the manager's output to the
        // unit.
        await device.GlobalSection.UsedSequences.ManageSequencesWindow.Execute();

        // Serialising goes through the same path as saving, so decoding the sequence memory below
        // checks what would be written to the unit and not just the view model.
        device.SerialiseAllAttributes(out _, out var pp, out _, out _);
        var stored = NccKeyInputSequenceMemoryMapper.InitialiseFromBucket(
            pp["SequenceCount"].ConvertToInteger(16), pp["SequenceOffsets"].ConvertHexaIntArrayToIntArray(), pp["SequenceBucket"].ConvertHexaIntArrayToIntArray());
        var lighting = Assert.IsType<NccKeyInputSequenceItemLighting>(Assert.Single(stored.Sequences[0].SequenceItems));
        Assert.Equal(200, lighting.Level);
        // The unit's own count of used sequences follows the sequence the manager added.
        Assert.Equal(1, device.GlobalSection.UsedSequences.UsedSequences);
    }

    [Fact]
    public async Task KeyOverviewOpensOnNewKeyUnit()
    {
        // The new unit has no widget assignments, so this checks that tiles are still made for
        // unassigned keys.
        var overview = await OpenOverviewAsync(KeyUnit());

        // Every key gets a tile, keys without a widget included.
        Assert.Equal(6, overview.KeyAssignmentTiles.Count);
        // Even an unassigned key's tile shows a widget type name, so the tile never shows an empty
        // label.
        Assert.All(overview.KeyAssignmentTiles, tile => Assert.False(string.IsNullOrEmpty(tile.WidgetType)));
    }

    [Fact]
    public async Task KeyOverviewShowsLightingAndSequenceWidgets()
    {
        // Widget 0 lighting on key 1, widget 1 sequence on key 2.
        var device = KeyUnit(("WidgetPropertiesWidgetType", "00 06 FF FF FF FF FF FF FF FF FF FF FF FF FF FF"),
            ("KeyToWidgetAssignmentBitmaskArrayProfile0", "0001 0002 0000 0000 0000 0000"));

        // Tiles are indexed by key, so index 0 is key 1 and index 1 is key 2.
        var tiles = (await OpenOverviewAsync(device)).KeyAssignmentTiles;

        Assert.Equal(NccKeyInputWidgetType.Lighting.ToDisplayNccKeyInputWidgetType(), tiles[0].WidgetType);
        // A sequence widget gets its own tile type, which the overview uses for scenes and
        // sequences.
        Assert.IsType<SceneAndSequenceAssignmentOverviewTileViewModel>(tiles[1]);
        Assert.Equal(NccKeyInputWidgetType.Sequence.ToDisplayNccKeyInputWidgetType(), tiles[1].WidgetType);
    }

    [Fact]
    public async Task KeyOverviewArrowsMoveBetweenTheTwoWidgetsOfAKey()
    {
        // Widgets 0 and 1 (lighting) both on key 1; key 2 has none.
        var device = KeyUnit(("WidgetPropertiesWidgetType", "00 00 FF FF FF FF FF FF FF FF FF FF FF FF FF FF"),
            ("KeyToWidgetAssignmentBitmaskArrayProfile0", "0003 0000 0000 0000 0000 0000"));
        // With two widgets on key 1, the arrows on that tile step between them.
        var overview = await OpenOverviewAsync(device);

        // SelectNextWidget(key, current widget) moves tile 0 from widget 0 to widget 1, and
        // SelectPreviousWidget(0, 1) moves it back.
        overview.SelectNextWidget(0, 0);
        Assert.Equal(1, overview.KeyAssignmentTiles[0].WidgetIndex);
        overview.SelectPreviousWidget(0, 1);
        Assert.Equal(0, overview.KeyAssignmentTiles[0].WidgetIndex);
        // Key 2 has no widget, so asking for its next widget leaves it showing the not-supported
        // type rather than failing.
        overview.SelectNextWidget(1, 0);
        Assert.Equal(NccKeyInputWidgetType.NotSupported.ToDisplayNccKeyInputWidgetType(), overview.KeyAssignmentTiles[1].WidgetType);
    }

    [Fact]
    public async Task ProfileNamesComeFromTheEnableGroupAndAProfileEnabledInTheDialogIsWritten()
    {
        // Profile names are level names of a group, so this test needs a connected project and
        // network 254.
        var networks = await OpenProjectWithNetworkAsync();
        // Applications must be loaded before a group can be created in application 203.
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        await networks.CreateGroupAsync(254, 203, 5, "Profiles");
        string[] names = { "Day", "Night", "Away", "Party" };
        // Levels 0 to 3 of group 5 name the four profiles in order.
        for (var level = 0; level < 4; level++) await networks.CreateLevelAsync(254, 203, 5, level, names[level]);
        var device = KeyUnit();
        device.NetworkAddress = 254;
        // Only profile 1 is enabled on a new unit, so the filtered list holds just the name of
        // level 0.
        device.ProfileEnableGroupSection.ProfileEnableGroup.SelectedGroupAddress = 5;
        Assert.Equal("Day", Assert.Single(device.ProfileEnableGroupSection.FilteredProfileList).DisplayValue);

        // As NccKeyInputProfileEnableGroupControl: the dialog (which applies its values on the dispatcher) is built
        // from the arguments; profile 2 (its third row) is enabled and renamed, then OK.
        using var handler = Interactions.DisplaySecondaryWindow.RegisterHandler(async interaction =>
        {
            var dialog = new EditNccKeyInputUnitProfilesViewModel((NccKeyInputEditProfilesDialogArgs)interaction.Input.WindowParameters[0]);
            // Each wait polls for at most 100 times 50 ms, and does not fail on its own if the
            // value never arrives.
            for (var i = 0; i < 100 && dialog.Profile1Name != "Day"; i++) await Task.Delay(50);
            dialog.IsProfile3Enabled = true;
            dialog.Profile3Name = "Holiday";
            for (var i = 0; i < 100 && dialog.Profile3Name != "Holiday"; i++) await Task.Delay(50);
            await dialog.OkCommand.Execute();
            interaction.SetOutput(dialog.GetOutput());
        });
        // Once the dialog's output comes back, the section applies it and its filtered list shows
        // the enabled profiles.
        await device.ProfileEnableGroupSection.EditProfilesDialog.Execute();

        Assert.Equal(new[] { "Day", "Holiday" }, device.ProfileEnableGroupSection.FilteredProfileList.Select(x => x.DisplayValue));
        device.SerialiseAllAttributes(out _, out var pp, out _, out _);
        // The used masks for profiles 0 to 3 read 1, 0, 1, 0: the first profile as before, and the
        // third one enabled in the dialog.
        Assert.Equal(new[] { "1", "0", "1", "0" }, Enumerable.Range(0, 4).Select(i => pp[$"ProfileUsedMaskProfile{i}"]));
    }

    [Fact]
    public async Task NewCustomLampProfileOpensWithValuesInRangeAndSaves()
    {
        // Channel 0 of an eight-channel dimmer holds the lamp profile editor state tested here.
        var lamp = ((BaseDIMDDX)DeviceFactory.GetDeviceByUnitType("DIMDD8", "DIMDD8")).Channels[0].Advanced.LampProfile;
        // Selecting a custom slot first is needed, because the edit window is built on whatever
        // profile is selected.
        lamp.LampProfileViewModel.ProfileSelection = CBusConstants.Custom1Selection;

        // As LampProfilePropertyEditorCustomControl opens the edit window on the selected slot and saves it.
        var helper = new LampProfileAndDimCurveEditViewModelHelper();
        // The slot is the stored custom details; the test checks later that saving writes back
        // into this same object.
        var slot = lamp.LampProfileViewModel.CustomProfileDetails.Single(x => x.LoadProfileIndex == CBusConstants.Custom1Selection);
        var profile = helper.GetCustomLampProfileViewModel(slot, lamp.ChannelDimmingMode, lamp.LampProfileViewModel.ProfileSelection, lamp.IsNetworkDevice);
        var curve = lamp.DimmingCurveViewModel.CustomCurveDetails.FirstOrDefault(x => x.CurveIndex == lamp.DimmingCurveViewModel.CurveSelection);
        // The edit window pairs the profile and its dimming curve the way the control builds them.
        var edit = new CustomLoadProfileAndDimmingCurveViewModel(lamp.IsNetworkDevice, IxneNor.CBus.Language.PropertyEditor.LoadProfile)
        {
            LoadProfileViewModel = profile,
            DimmingCurveViewModel = helper.GetCustomDimmingCurveViewModel(curve, profile, lamp.DimmingCurveViewModel.CurveSelection),
        };

        // A new custom profile opens with a mains frequency of 50 and soft-turn and brightness
        // values that pass their validators.
        Assert.Equal(50, profile.MainsFrequency);
        Assert.InRange(profile.SoftTurnOn, profile.SoftTurnMinRange, profile.SoftTurnMaxRange);
        Assert.True(profile.SoftTurnOnValidator.IsValid && profile.SoftTurnOffValidator.IsValid && profile.MinBrightnessValidator.IsValid);

        profile.LoadBrand = "Acme";
        profile.LoadModel = "A60";
        profile.LoadQuantity = 4;
        // Save is enabled only when the profile is valid, so this also checks that brand, model
        // and quantity are accepted.
        Assert.True(await edit.SaveToDevice.CanExecute.FirstAsync());
        await edit.SaveToDevice.Execute();
        Assert.True(edit.DialogResult);
        // UpdateDataSource is the control's step after the window closes; without it the edits
        // stay in the view model and never reach the slot.
        lamp.LampProfileViewModel.UpdateDataSource(lamp.LampProfileViewModel.SelectedLampProfile.Index, helper.GetCustomLampProfileDetails(edit.LoadProfileViewModel));

        // Stored again in the unit's units: the step size the slot started with, and its frequency.
        Assert.Equal("Acme", slot.LoadBrand);
        // Step sizes are not edited in the window; after the round trip they keep the default
        // values the slot started with.
        Assert.Equal(CBusConstants.FadeWhenOnStepSizeDefaultValue, slot.FadeWhenOnStepSize);
        Assert.Equal(CBusConstants.StartupFadeToTargetStepSizeDefaultValue, slot.StartupFadeToTargetStepSize);
        Assert.Equal(50, slot.MainsFrequency);
    }

    [Fact]
    public void CustomCurveRescaledByTwoProfileChangesReturnsToItsWindow()
    {
        var lamp = ((BaseDIMDDX)DeviceFactory.GetDeviceByUnitType("DIMDD8", "DIMDD8")).Channels[0].Advanced.LampProfile;
        // Custom profile B dims between 2000 and 6000; custom profile A keeps 1800 to 8000.
        var profileB = lamp.LampProfileViewModel.CustomProfileDetails.Single(x => x.LoadProfileIndex == CBusConstants.Custom2Selection);
        // Only profile B's conduction window is changed; profile A keeps the 1800 to 8000 window
        // it starts with.
        profileB.MinConduction = 2000;
        profileB.MaxConduction = 6000;
        var curve = new CustomDimmingCurveDetails();
        curve.AddCurvePoints(100, 3000);
        curve.AddCurvePoints(200, 7000);
        // The curve is stored in custom slot 1 and selected, so changing the profile selection
        // rescales it.
        lamp.DimmingCurveViewModel.UpdateDataSource(CBusConstants.Custom1Selection, curve);
        lamp.DimmingCurveViewModel.CurveSelection = CBusConstants.Custom1Selection;

        // Selecting profile B and then profile A rescales the curve twice, out to B's window and
        // back to A's.
        lamp.LampProfileViewModel.ProfileSelection = CBusConstants.Custom2Selection;
        lamp.LampProfileViewModel.ProfileSelection = CBusConstants.Custom1Selection;

        var points = lamp.DimmingCurveViewModel.CustomCurveDetails.Single(x => x.CurveIndex == CBusConstants.Custom1Selection).CurvePoints;
        // After both changes the points land at 2978 and 6946, not at the 3000 and 7000 first
        // added, and they stay inside A's 1800 to 8000 window.
        Assert.Equal(new[] { 2978, 6946 }, points.Select(p => p.Y));
    }

    /// <summary>Every scheduler one virtual clock, so the curve's throttled rescale runs when the test moves it.</summary>
    private sealed class VirtualSchedulers(IScheduler clock) : ISchedulerService
    {
        /// <summary>
        /// All five schedulers return the same clock, so throttled or delayed work runs only when
        /// the test advances it.
        /// </summary>
        public IScheduler CurrentThread => clock;
        public IScheduler Dispatcher => clock;
        public IScheduler Immediate => clock;
        public IScheduler NewThread => clock;
        public IScheduler ThreadPool => clock;
    }

    [Fact]
    public void CustomCurveOfAProfileFromZeroBrightnessFollowsANewMinimum()
    {
        var lamp = ((BaseDIMDDX)DeviceFactory.GetDeviceByUnitType("DIMDD8", "DIMDD8")).Channels[0].Advanced.LampProfile;
        // Custom profile A as stored with minimum brightness 0, its curve from 0 to 8000.
        var slot = lamp.LampProfileViewModel.CustomProfileDetails.Single(x => x.LoadProfileIndex == CBusConstants.Custom1Selection);
        // A stored minimum of 0 is the case tested here: the curve starts at brightness 0.
        slot.MinConduction = 0;
        slot.MaxConduction = 8000;
        var profile = new LampProfileAndDimCurveEditViewModelHelper().GetCustomLampProfileViewModel(slot, lamp.ChannelDimmingMode, CBusConstants.Custom1Selection, lamp.IsNetworkDevice);
        var clock = new HistoricalScheduler();
        // As LampProfileAndDimCurveEditViewModelHelper makes the curve, on the virtual clock.
        var curve = new CustomDimmingCurveViewModel(profile, new VirtualSchedulers(clock)) { CurveIndex = CBusConstants.Custom1Selection };
        // The chart runs from x 1 to x 100, starting at the old minimum of 0 and ending at the
        // maximum of 8000.
        curve.DimmingCurveChartPoints = new ObservableCollection<DataPoint>([new DataPoint(1, 0), new DataPoint(100, 8000)]);

        // The user raises the minimum to 1000 in the edit window.
        profile.MinBrightness = 1000;
        // Advancing one virtual second lets the throttled rescale run; without it the points would
        // still read 0 and 8000.
        clock.AdvanceBy(TimeSpan.FromSeconds(1));

        // The first point follows the new minimum of 1000 and the last keeps 8000.
        Assert.Equal(new[] { 1000d, 8000d }, curve.DimmingCurveChartPoints.Select(p => p.Y));
    }

    [Fact]
    public void LampProfileWrittenWithCommaDecimalsReadsOnADotDecimalMachine()
    {
        // The culture is switched for this thread and restored in finally, so later tests see the
        // culture they started with.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var options = new JsonSerializerOptions();
            options.Converters.Add(new LoadProfileDetailsJsonConverter());

            // The values are JSON strings with comma decimals, which the invariant culture would
            // not parse as 0.5 and 1.25.
            var profile = JsonSerializer.Deserialize<CustomLoadProfileDetails>("{\"SoftTurnOn\":\"0,5\",\"KickStartDuration\":\"1,25\"}", options);

            // The converter maps SoftTurnOn to FadeWhenOnStepSize and KickStartDuration to
            // StartupDuration, reading both commas as decimal points.
            Assert.Equal(0.5m, profile.FadeWhenOnStepSize);
            Assert.Equal(1.25m, profile.StartupDuration);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task FanCycleApplicationChangeWhoseHandlerThrowsDoesNotEndTheProcess()
    {
        // The application index changes as the widget's editor changes it. The group is missing from the new
        // application, so the handler asks; with no dialog service here the ask throws, as a failed C-Gate call would.
        var networks = await OpenProjectWithNetworkAsync();
        await networks.LoadApplicationsForNetworkAsync(networks.LookupNetwork(254));
        await networks.CreateGroupAsync(254, 56, 5, "Fan");
        var device = KeyUnit(("Application", "38 CB FF FF"),
            ("WidgetPropertiesWidgetType", "04 FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF"),
            ("WidgetPropertiesSpecificPropertyStructBucket0", "05 FF 00 00 FF FF FF FF FF FF FF FF FF FF"));
        device.NetworkAddress = 254;
        // Widget 0 is read back as a fan-cycle widget, and its group is 5, as the test set it.
        var fan = Assert.IsType<NccKeyInputWidgetFanCycle>(device.ReadonlyWidgetSourceCache.Lookup(0).Value);
        Assert.Equal(5, fan.Group.SelectedGroupAddress);

        // The application index is set the way the widget's editor sets it, which starts the
        // change handler.
        fan.Group.ApplicationIndex = 2;
        // An exception escaping the async void handler would end the test host from the thread pool.
        await Task.Delay(200);
    }

    [Fact]
    public void IndicatorMovedToAnotherWidgetNoLongerFollowsTheFirstWidgetsColour()
    {
        // Widgets 0 and 1 (lighting) both on key 1.
        var device = KeyUnit(("WidgetPropertiesWidgetType", "00 00 FF FF FF FF FF FF FF FF FF FF FF FF FF FF"),
            ("KeyToWidgetAssignmentBitmaskArrayProfile0", "0003 0000 0000 0000 0000 0000"));
        // The indicator of key 1 is first tied to widget 0, then moved to widget 1.
        var indicator = device.KeySection[0].Indicator;
        indicator.IndicatorWidgetIndex = 0;
        indicator.IndicatorWidgetIndex = 1;
        var second = device.ReadonlyWidgetSourceCache.Lookup(1).Value;
        var colour = second.IndicatorOnColour;

        // The new colour is chosen to differ from widget 1's colour: 6 if that colour is 5,
        // otherwise 5.
        device.ReadonlyWidgetSourceCache.Lookup(0).Value.IndicatorOnColour = colour == 5 ? 6 : 5;

        // Widget 1 and the indicator's nightlight colour keep their colour, so the indicator no
        // longer follows widget 0.
        Assert.Equal(colour, second.IndicatorOnColour);
        Assert.Equal(colour, indicator.NightlightOnColour.SelectedNightlightColourProfile.Index);
    }

    [Fact]
    public void KeyUnitOverTemperatureThresholdsOfferDisabledAsTheUnitStoresIt()
    {
        var advanced = KeyUnit().ErrorReportingAdvancedSection;

        // The default threshold byte FF reads back as 255.
        Assert.Equal(255, advanced.UnitOverTemperatureSetThreshold);
        foreach (var threshold in new[] { nameof(advanced.UnitOverTemperatureSetThreshold), nameof(advanced.UnitOverTemperatureClearThreshold) })
        {
            // Both over-temperature thresholds must offer 255 among their choices, so the editor
            // can show the stored value.
            Assert.Contains(advanced.GetStandardValuesForProperty(threshold).Cast<KeyValueSelectionPair>(), choice => choice.SelectedValue == 255);
        }
    }

    [Fact]
    public void KeyUnitWithErasedSequenceMemoryLoadsAndWritesItBack()
    {
        // As the scenes of a new unit: count 0 (no sequences), offsets 0, every byte 0xFF.
        var device = KeyUnit(("SequenceCount", "0"), ("SequenceOffsets", "00 00 00 00"),
            ("SequenceBucket", string.Join(" ", Enumerable.Repeat("FF", 172))));

        device.SerialiseAllAttributes(out _, out var pp, out _, out _);
        // The bucket is written back at the same 172 bytes it was read with.
        Assert.Equal(172, pp["SequenceBucket"].ConvertHexaIntArrayToIntArray().Length);
    }

    [Fact]
    public void KeyUnitSavedWithoutSequencesLoadsBackWithNone()
    {
        // Saving a unit with no sequences gives the count, offsets and bucket that are loaded back
        // in the next line.
        KeyUnit().SerialiseAllAttributes(out _, out var saved, out _, out _);

        var device = KeyUnit(("SequenceCount", saved["SequenceCount"]), ("SequenceOffsets", saved["SequenceOffsets"]), ("SequenceBucket", saved["SequenceBucket"]));

        // A unit loaded from that saved memory counts no used sequences.
        Assert.Equal(0, device.GlobalSection.UsedSequences.UsedSequences);
    }
}
