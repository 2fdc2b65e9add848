using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Xunit;

namespace CBus.Tests;

public class ModelsServicesTests
{
    [Fact]
    public void ApplicationGroupUpdateDiffsAndCountsAllButAddress255()
    {
        var app = new Application();
        var hall = new Group { Address = 1, Name = "Hall" };
        app.UpdateGroups(new[] { hall, new Group { Address = 2, Name = "Bed" }, new Group { Address = 255, Name = "Unused" } }, new GroupCoreEqualityComparer());
        // Three groups go in, but the count is 2 because the group at address 255 is not counted.
        Assert.Equal(2, app.GroupCount);

        // An unchanged group keeps its instance; a missing one is removed.
        app.UpdateGroups(new[] { new Group { Address = 1, Name = "Hall" }, new Group { Address = 3, Name = "Bath" } }, new GroupCoreEqualityComparer());
        Assert.Same(hall, app.ObservableGroupsCache.Lookup(1).Value);
        Assert.False(app.ObservableGroupsCache.Lookup(2).HasValue);
        Assert.Equal(2, app.GroupCount);
    }

    [Fact]
    public void EdltHardwareVersionChoosesFirmwareImage()
    {
        var args = new EdltUpgradeArgs { TivaPCIFirmwareImage = "tiva.bin", StellarisPCIFirmwareImage = "stellaris.bin" };
        args.HardwareVersion = "2 (TIVA)";
        Assert.Equal("tiva.bin", args.FirmwareImage);
        args.HardwareVersion = "";
        Assert.Equal("stellaris.bin", args.FirmwareImage);
        args.HardwareVersion = "4.0";
        // Hardware "2 (TIVA)" selects the Tiva image and an empty version selects the Stellaris
        // one. "4.0" matches neither, so reading FirmwareImage throws.
        Assert.Throws<FirmwareUpgradeException>(() => args.FirmwareImage);
    }

    [Fact]
    public void SettingsFileWithMissingSectionsLoadsDefaults()
    {
        // As SettingsService reads the settings file.
        var json = """{ "General": { "Logging": { "Level": "Debug", "ExtractDays": "Never" } } }""";
        var settings = System.Text.Json.JsonSerializer.Deserialize<ApplicationSettings>(json);
        Assert.Equal(LoggingLevel.Debug, settings.General.Logging.Level);
        // The file gives "Never" for ExtractDays, yet FiveDays is expected; the absent
        // CBusSettings and CGate sections come back with their default values.
        Assert.Equal(ExtractLog.FiveDays, settings.General.Logging.ExtractDays);
        Assert.True(settings.CBusSettings.LiveLevels);
        Assert.Equal(20023, settings.CGate.CommandPort);
    }

    [Fact]
    public void CopiedGroupsAndNetworksPasteWithSourcePathsAndRemoval()
    {
        var groups = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject("P", 254, 56, new[] { 10, 11 }));
        Assert.Equal(CommissionPasteNodeType.Group, groups.PasteNodeType);
        // Group 10's source path joins project, network, application and group under "//": P, 254,
        // 56, 10.
        Assert.Equal("//P/254/56/10", groups.GetSourceWithFormattedText()[10]);

        var networks = new CommissionPaste(new CBusDataObject { Project = new DOProject { Name = "P", Networks = new[] { new DONetwork { Address = 254 }, new DONetwork { Address = 253 } } } });
        Assert.Equal(CommissionPasteNodeType.Network, networks.PasteNodeType);
        networks.RemoveAddress(new[] { 254 });
        // Removing 254 leaves only 253 in the copy list.
        Assert.Equal(new[] { 253 }, networks.GetCopyAddressList());
    }
}
