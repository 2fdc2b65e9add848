using System.Reactive.Linq;
using IxneNor.CBus.Commission.ViewModels;
using Xunit;

namespace CBus.Tests;

/// <summary>The application-log job through ApplicationLogViewModel and the log processors (see <see cref="JobTestBase"/>).</summary>
public sealed class ApplicationLogTests : JobTestBase
{
    [Fact]
    public async Task GroupRampBecomesRowAndPauseSuppressesNextEvent()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateGroupAsync(254, 56, 7, "Kitchen");
        await networks.OpenNetworkAsync(254);
        // The view model starts this load without waiting; the group's name comes from it.
        await networks.PreLoadCacheForNetworkAsync(254);
        await cgate.ConnectStatusChangePortAsync();
        var log = new ApplicationLogViewModel(254);

        // The status client may still be registering with the server; ramp again until the row arrives.
        for (var i = 0; i < 20 && log.GridDataSource.Count == 0; i++)
        {
            await cgate.RampNetworkGroupLevel("Home", 254, 56, 7, 128, 4, false);
            await Task.Delay(250);
        }

        var row = Assert.Single(log.GridDataSource);
        Assert.Equal("56 Lighting", row.Application);
        Assert.Equal("007 Kitchen", row.Group);
        Assert.Contains("128 (50%)", row.Event);
        Assert.True(DateTime.TryParse(row.DateAndTime, out _));

        // Pause adds its own row; the ramp after it adds none.
        await log.PauseCommand.Execute();
        var rows = log.GridDataSource.Count;
        await cgate.RampNetworkGroupLevel("Home", 254, 56, 7, 0, 0, false);
        await Task.Delay(1000);
        Assert.Equal(rows, log.GridDataSource.Count);
        Assert.EndsWith("paused", log.GridDataSource[^1].Event);
    }

    /// <summary>A humidity schedule entry's level (raw flag 0) is shown as a humidity, as a zone humidity is.</summary>
    [Fact]
    public void HumidityScheduleEntryShowsItsLevelAsAPercentage()
    {
        var row = IxneNor.CBus.Commission.Classes.LogProcessorProvider.GetApplicationLogService("aircon")
            .ProcessLogData("aircon humidity_schedule_entry //Home/254/172 254 3 1 0 3 0 0 0 0 0 4525 #sourceunit=12 OID=1");

        Assert.StartsWith("Schedule entry: 45.2%, 3, 1,", row.Event);
    }
}
