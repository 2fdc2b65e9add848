/*
 * Drives the commissioning jobs through the services and view models of CBus.Commission, using the
 * cgate field, server, Get<T> and OpenProjectWithNetworkAsync from JobTestBase. Tests connect,
 * create projects, networks, applications and groups, ramp a group and read it back, and save and
 * reset settings. They also check the exceptions a job throws without a connection and on a server
 * error. The event test keeps only code 730, repeats the ramp until it arrives, and disconnects
 * the event interface in a finally block.
 */
using System.Net;
using System.Net.Sockets;
using CGateStandIn;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.Services;
using System.Reactive.Linq;
using Splat;
using Xunit;

namespace CBus.Tests;

/// <summary>The start, projects, networks and group-level jobs through CBus.Commission's own services (see <see cref="JobTestBase"/>).</summary>
public sealed class CommissionTests : JobTestBase
{
    [Fact]
    public async Task ConnectThenCreateProjectListsIt()
    {
        await cgate.ConnectCommandInterfaceAsync();
        Assert.True(cgate.IsConnected);

        var projects = Get<IProjectService>();
        // Uniqueness is checked against the projects already known. After the create, the same
        // name is no longer unique.
        Assert.True(projects.IsProjectNameUnique("Alpha"));
        await projects.CreateProjectAsync("Alpha");

        Assert.Contains(await projects.GetProjectsAsync(), p => p.Name == "Alpha");
        // Creating the project also adds it to the observable cache, keyed by its name.
        Assert.True(projects.ObservableProjectsCache.Lookup("Alpha").HasValue);
        Assert.False(projects.IsProjectNameUnique("Alpha"));
    }

    [Fact]
    public async Task CreateNetworkThenOpenIt()
    {
        var networks = await OpenProjectWithNetworkAsync();

        // The networks cache is keyed by network address, so 254 finds the network the helper
        // created.
        var network = networks.ObservableNetworksCache.Lookup(254);
        Assert.True(network.HasValue);
        Assert.Equal("Main", network.Value.TagName);

        await networks.OpenNetworkAsync(254);
        // After the open, the same cached network object reports OPEN with no error; no new lookup
        // is needed.
        Assert.Equal(NetworkInterfaceState.OPEN, network.Value.InterfaceState);
        Assert.Null(network.Value.InterfaceOpenError);
    }

    [Fact]
    public async Task AddApplicationAndNamedGroupThenReadBack()
    {
        var networks = await OpenProjectWithNetworkAsync();

        await networks.CreateApplicationAsync(254, 48, "Heating", "Upstairs heating");
        await networks.CreateGroupAsync(254, 48, 7, "Kitchen");

        // Only application 48 is asked for, so exactly one result is expected.
        var application = Assert.Single(await networks.GetApplicationsAsync("Home", 254, new[] { 48 }));
        Assert.Equal("Heating", application.Name);
        // Every new application also gets an "<Unused>" group at 255.
        var groups = (await networks.GetGroupsAsync("Home", 254, 48)).ToDictionary(g => g.Address, g => g.Name);
        Assert.Equal("Kitchen", groups[7]);
        Assert.Equal("<Unused>", groups[255]);
    }

    [Fact]
    public async Task RampGroupLevelArrivesAsEventAndReadsBack()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.OpenNetworkAsync(254);

        var received = new TaskCompletionSource<EventInterfaceMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        cgate.EventInterfaceMessageReceived += (_, message) =>
        {
            // Only events with code 730 complete the wait; any other event message is ignored.
            if (message.EventCode == "730")
            {
                received.TrySetResult(message);
            }
        };
        cgate.ConnectEventInterface();
        try
        {
            // The event client may still be registering with the server; ramp again until the event arrives.
            for (var i = 0; i < 20 && !received.Task.IsCompleted; i++)
            {
                await cgate.RampNetworkGroupLevel("Home", 254, 56, 7, 128, 4, false);
                await Task.WhenAny(received.Task, Task.Delay(250));
            }

            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("//Home/254/56/7", message.Source);
            Assert.Contains("level=128", message.EventInfo);
            // The level is read back as 128 through a separate get, not taken from the event.
            Assert.Equal(128, await cgate.GetNetworkGroupLevel("Home", 254, 56, 7));
        }
        finally
        {
            // Disconnects the event interface even when an assertion above fails.
            cgate.DisconnectEventInterface();
        }
    }

    [Fact]
    public async Task SettingsApplyAndResetKeepTheCGateSection()
    {
        var settingsservice = Get<ISettingsService>();
        var settings = new SettingsViewModel();
        // The test writes the opposite of whatever was stored, so the saved change shows whichever
        // default RememberWindowLayout has.
        var remember = settings.GeneralSettingsViewModel.RememberWindowLayout.Current;
        settings.GeneralSettingsViewModel.RememberWindowLayout.Current = !remember;

        await settings.Apply.Execute();
        // Load reads back what Apply saved, so the assertions test what was stored and not just
        // the view model.
        await settingsservice.Load();
        Assert.Equal(!remember, settingsservice.Settings.General.Layout.RememberWindowLayout);
        Assert.Equal(server.CommandPort, settingsservice.Settings.CGate.CommandPort);
        Assert.False(settingsservice.Settings.CGate.UseSsl);

        // Reset (once its confirmation is answered) returns the other sections to their defaults.
        await settingsservice.ResetAndSave();
        await settingsservice.Load();
        Assert.Equal(remember, settingsservice.Settings.General.Layout.RememberWindowLayout);
        Assert.Equal(server.CommandPort, settingsservice.Settings.CGate.CommandPort);
    }

    [Fact]
    public async Task JobsFailWithoutConnectionAndSurfaceServerErrors()
    {
        var projects = Get<IProjectService>();
        // Before the command interface is connected, a job throws ConnectionException.
        await Assert.ThrowsAsync<ConnectionException>(() => projects.CreateProjectAsync("Alpha"));

        await cgate.ConnectCommandInterfaceAsync();
        await projects.CreateProjectAsync("Alpha");

        // C-Gate refuses a second project of the same name: the server's code and text reach the caller.
        var error = await Assert.ThrowsAsync<CommandException>(() => projects.CreateProjectAsync("Alpha"));
        // The CommandException carries C-Gate's error code and text. The test checks only for a
        // code of 400 or more and a non-empty message.
        Assert.True(error.ServerCode >= 400);
        Assert.False(string.IsNullOrEmpty(error.ServerMessage));
    }
}
