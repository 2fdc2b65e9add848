using System.Net;
using System.Net.Sockets;
using CGateStandIn;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Services;
using Splat;
using Xunit;

namespace CBus.Tests;

/// <summary>CBus.CGate's command classes and connections against the C-Gate stand-in on a free loopback port.</summary>
public sealed class CGateTests : IDisposable
{
    /// <summary>
    /// Each test gets its own instance here, since xUnit builds a new instance for each test.
    /// Dispose stops this server after the connection is closed.
    /// </summary>
    private readonly CGateStandInServer server;
    private readonly CGateServer settings;
    private readonly CommandConnection connection;

    public CGateTests()
    {
        server = StartStandIn();
        settings = new CGateServer("127.0.0.1", server.CommandPort, server.CommandPort, false)
        {
            EventPort = server.CommandPort + 1,
            StatusChangePort = server.CommandPort + 2,
            TimeOut = 10,
        };
        connection = new CommandConnection(settings);
        // A constructor cannot await, so the connect blocks here. Any failure to connect fails the
        // test before its body runs.
        connection.ConnectAsync(settings).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        connection.Disconnect();
        server.Dispose();
    }

    /// <summary>Starts the stand-in on a free loopback port (it needs that port and the next two).</summary>
    internal static CGateStandInServer StartStandIn()
    {
        // The loop has no bound of its own. The exception filter catches a SocketException only
        // while attempt is below 20, so attempts 0 to 19 retry, and a failure on attempt 20 (the
        // 21st try) reaches the caller.
        for (var attempt = 0; ; attempt++)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new CGateStandInServer(port);
            try
            {
                server.Start();
                return server;
            }
            catch (SocketException) when (attempt < 20)
            {
                // The server that failed to start is disposed before a new port is probed.
                server.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns the command it was given once the connection has completed it, so a test can read
    /// Result, ErrorCode, Data or Response straight off the awaited call.
    /// </summary>
    private async Task<T> SendAsync<T>(T command) where T : CGateCommand
    {
        await connection.SendCommandAsync(command);
        return command;
    }

    [Fact]
    public async Task ProjectNewThenProjectListShowsIt()
    {
        // No project yet: 124 is NoRecordsFound, not a failure.
        Assert.Equal(CommandResult.NoRecordsFound, (await SendAsync(new ProjectListCommand())).Result);

        Assert.Equal(CommandResult.Success, (await SendAsync(new ProjectNewCommand("Alpha"))).Result);

        var list = await SendAsync(new ProjectListCommand());
        Assert.Equal(CommandResult.Success, list.Result);
        // Each project is one Data entry beginning "project=Name,", so the check matches Alpha's
        // entry whatever follows the comma.
        Assert.Contains(list.Data, d => d.StartsWith("project=Alpha,"));
    }

    [Fact]
    public async Task ErrorAnswerGivesFailureWithServerCodeAndText()
    {
        await SendAsync(new ProjectNewCommand("Alpha"));

        // A second project named Alpha is refused. The test checks only that the code is 400 or
        // above and that the server's text is kept.
        var again = await SendAsync(new ProjectNewCommand("Alpha"));
        Assert.Equal(CommandResult.Failure, again.Result);
        Assert.True(again.ErrorCode >= 400);
        Assert.False(string.IsNullOrEmpty(again.ErrorMessage));

        // A network the project lacks is 401, the code callers test for "not found".
        var missing = await SendAsync(new NetCloseCommand(254));
        Assert.Equal(CommandResult.Failure, missing.Result);
        Assert.Equal(401, missing.ErrorCode);
    }

    [Fact]
    public async Task ServerClosingTheCommandPortReportsTheConnectionDisrupted()
    {
        // RunContinuationsAsynchronously keeps the test's continuation off the thread that raises
        // CGateConnectionDisrupted. TrySetResult lets the event fire more than once without
        // throwing.
        var disrupted = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        connection.CGateConnectionDisrupted += (_, _) => disrupted.TrySetResult();

        // Stopping the server closes the command port under the still-open connection.
        server.Dispose();

        // WaitAsync throws a TimeoutException if no disruption is reported within five seconds,
        // and that fails the test.
        await disrupted.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task DbSetThenDbGetReturnsEveryLineAndMissingPathIs401()
    {
        await SendAsync(new ProjectNewCommand("Db"));
        // The network must exist in the project's database before its TagName can be set by path.
        await SendAsync(new DBCreateNetCommand(254, "Main", "cni", "127.0.0.1:10001"));
        Assert.Equal(CommandResult.Success, (await SendAsync(new DBSetCommand("//Db/Project/Network[Address=254]/TagName", "Upstairs"))).Result);

        // A multi-line 342 answer completes only on its last line, with every line kept.
        var get = await SendAsync(new DBGetCommand("//Db/Project/Network[Address=254]"));
        Assert.Equal(CommandResult.Success, get.Result);
        Assert.Contains("Project/Network[1]/TagName=Upstairs", get.Data);
        // Each response line of the multi-line answer is kept as one Data entry, so the two counts
        // match. More than three lines shows the answer was not cut off at its first line.
        Assert.Equal(get.Response.Count, get.Data.Count);
        Assert.True(get.Data.Count > 3);

        // Callers read Failure with 401 as "nothing there".
        var missing = await SendAsync(new DBGetCommand("//Db/Project/Network[Address=9]/TagName"));
        Assert.Equal(CommandResult.Failure, missing.Result);
        Assert.Equal(401, missing.ErrorCode);
    }

    [Fact]
    public async Task GroupRampArrivesOnEventConnectionAndReadsBack()
    {
        await SendAsync(new ProjectNewCommand("Home"));
        await SendAsync(new DBCreateNetCommand(254, "Main", "cni", "127.0.0.1:10001"));
        Assert.Equal(CommandResult.Success, (await SendAsync(new NetOpenCommand("Home", 254))).Result);

        // The event connection uses the EventPort set in the constructor. The using declaration
        // disposes it at the end of the test even if an assertion fails.
        using var events = new EventInterfaceConnection(settings);
        var received = new TaskCompletionSource<EventInterfaceMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        events.MessageReceived += (_, message) => received.TrySetResult(message);
        events.Connect();

        // The event client may still be registering; ramp again until the event arrives.
        for (var i = 0; i < 20 && !received.Task.IsCompleted; i++)
        {
            Assert.Equal(CommandResult.Success, (await SendAsync(new RampCommand("//Home/254/56/7", 128, 4, false))).Result);
            // WhenAny returns after at most 250 ms without throwing, so 20 rounds give the event
            // about five seconds before the timed wait below.
            await Task.WhenAny(received.Task, Task.Delay(250));
        }

        var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // The ramp to 128 must come back as an event on the ramped group's path, with the new
        // level in EventInfo.
        Assert.Equal("730", message.EventCode);
        Assert.Equal("//Home/254/56/7", message.Source);
        Assert.Contains("level=128", message.EventInfo);

        // Reading Level back by GetCommand shows that the ramp took effect on the server, not only
        // in the event.
        var get = await SendAsync(new GetCommand("//Home/254/56/7", "Level"));
        Assert.Equal(CommandResult.Success, get.Result);
        Assert.Contains(get.Response, r => r.EndsWith("Level=128"));
        events.Disconnect();
    }

    [Fact]
    public async Task NetSyncReportsProgressUntilItsLastLineAndStopEndsItWith207()
    {
        // Each line describes one live unit as network, address, type, catalog, serial and
        // version. For example, address 17 becomes "254 17 RELDN8A 5508RDN 100.17 2.1.0", which
        // the sync reports below as address=17 type=RELDN8A version=2.1.0 serial=100.17
        // catalog=5508RDN.
        server.AddLiveUnits(string.Join('\n', Enumerable.Range(1, 200).Select(a => $"254 {a} RELDN8A 5508RDN 100.{a} 2.1.0")));
        await SendAsync(new ProjectNewCommand("Home"));
        await SendAsync(new DBCreateNetCommand(254, "Main", "cni", "127.0.0.1:10001"));
        await SendAsync(new NetOpenCommand("Home", 254));

        // 120 progress lines leave the command running; only its last line (200) completes it.
        var progress = new List<string>();
        var sync = new NetSyncCommand("//Home/254", true, 2);
        // CommandProgress receives each intermediate line. SendAsync returns only once the final
        // line has completed the command.
        sync.CommandProgress += (_, e) => progress.Add(e.Response);
        await SendAsync(sync);
        Assert.Equal(CommandResult.Success, sync.Result);
        Assert.Contains(progress, p => p.Contains("120-Net Sync: Unit count: 200"));
        Assert.Contains(progress, p => p.Contains("120-Net Sync: address=17 type=RELDN8A version=2.1.0 serial=100.17 catalog=5508RDN"));

        // STOP answers 207, and the command it stopped ends with 207 as a failure.
        var stopped = new NetSyncCommand("//Home/254", true, 2) { CommandId = connection.NextCommandId };
        // This send is not awaited yet. The sync runs in the background while the 200 ms delay
        // passes and the STOP is sent on the same connection.
        var running = connection.SendCommandAsync(stopped);
        await Task.Delay(200);
        var stop = await SendAsync(new StopCommand(stopped.CommandId));
        // Awaited only after STOP has answered. The stopped command then completes with its 207
        // ending, read as Failure.
        await running;
        Assert.Equal(CommandResult.Success, stop.Result);
        Assert.Equal(CommandResult.Failure, stopped.Result);
        Assert.Equal(207, stopped.ErrorCode);
    }

    [Fact]
    public async Task PpGetAnswersEachValueOnItsOwnLine()
    {
        // One live unit at address 12 on network 254, in the same line format as the sync test.
        server.AddLiveUnits("254 12 DIMDD4 5504D2D 1234.56 3.2.0");
        await SendAsync(new ProjectNewCommand("Home"));
        await SendAsync(new DBCreateNetCommand(254, "Main", "cni", "127.0.0.1:10001"));
        await SendAsync(new NetOpenCommand("Home", 254));
        // The parameter steps go in order: lock L on network 254, start session S under that lock,
        // load unit 12, set one parameter, then save. Each step is checked for Success before the
        // next.
        Assert.Equal(CommandResult.Success, (await SendAsync(new PPLockCommand("L", "254"))).Result);
        Assert.Equal(CommandResult.Success, (await SendAsync(new PPStartCommand("S", "L"))).Result);
        Assert.Equal(CommandResult.Success, (await SendAsync(new PPLoadCommand("S", "//Home/p/254/12", true))).Result);
        Assert.Equal(CommandResult.Success, (await SendAsync(new PPSetCommand("S", "Ch1GroupAddress", "0x7"))).Result);
        Assert.Equal(CommandResult.Success, (await SendAsync(new PPSaveCommand("S", "//Home/254/p/12"))).Result);

        // Asking for "*" returns every parameter, one per line. So Data and Response have the same
        // count, and Data includes the value set above.
        var all = await SendAsync(new PPGetCommand("S", "*"));
        Assert.Equal(CommandResult.Success, all.Result);
        Assert.Contains("Ch1GroupAddress=0x7", all.Data);
        Assert.True(all.Data.Count > 10);
        Assert.Equal(all.Data.Count, all.Response.Count);

        // A name the unit lacks is a failure with the server's code.
        var missing = await SendAsync(new PPGetCommand("S", "NoSuchParameter"));
        Assert.Equal(CommandResult.Failure, missing.Result);
        Assert.Equal(401, missing.ErrorCode);
    }
}

/// <summary>
/// DisableParallelization stops this collection from running alongside any other test collection,
/// because its test replaces the ISettingsService in Splat's shared locator.
/// </summary>
[CollectionDefinition(nameof(CGateStatusChangeTests), DisableParallelization = true)]
public sealed class CGateStatusChangeCollection
{
}

/// <summary>StatusChangeConnection takes its server from the registered settings service, so this runs alone.</summary>
[Collection(nameof(CGateStatusChangeTests))]
public sealed class CGateStatusChangeTests
{
    [Fact]
    public async Task GroupLevelSetArrivesOnStatusChangeConnection()
    {
        using var server = CGateTests.StartStandIn();
        // A fresh folder for each run, named with a GUID in its 32-digit "N" form, so the saved
        // settings never meet another run's.
        var folder = Path.Combine(Path.GetTempPath(), "CBus.CGateTests." + Guid.NewGuid().ToString("N"));
        try
        {
            var settingsservice = new SettingsService(folder);
            var cgatesettings = new CGateSettings { Host = "127.0.0.1", CommandPort = server.CommandPort, StatusChangePort = server.CommandPort + 2, UseSsl = false };
            // Saved and then loaded, so Settings holds the CGate section read back from the folder
            // before the service is registered.
            await settingsservice.Save(new ApplicationSettings { CGate = cgatesettings });
            await settingsservice.Load();
            // From here on, resolving ISettingsService anywhere in the process gives this
            // instance. StatusChangeConnection below reads its server from this registration.
            Locator.CurrentMutable.RegisterConstant<ISettingsService>(settingsservice);

            using var status = new StatusChangeConnection();
            var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            status.StatusChanged += (_, line) => received.TrySetResult(line);
            // The status client connects before the network is opened and set. The retry loop
            // below still covers the time it takes to register with the server.
            await status.ConnectAsync();

            // The command connection is built from its own CGateServer, not from the settings
            // service.
            var cgateserver = new CGateServer("127.0.0.1", server.CommandPort, server.CommandPort, false);
            using var connection = new CommandConnection(cgateserver);
            await connection.ConnectAsync(cgateserver);
            await connection.SendCommandAsync(new ProjectNewCommand("Home"));
            await connection.SendCommandAsync(new DBCreateNetCommand(254, "Main", "cni", "127.0.0.1:10001"));
            await connection.SendCommandAsync(new NetOpenCommand("Home", 254));

            // The status client may still be registering; set again until the change arrives.
            for (var i = 0; i < 20 && !received.Task.IsCompleted; i++)
            {
                var set = new SetCommand("//Home/254/56/3", "255");
                await connection.SendCommandAsync(set);
                Assert.Equal(CommandResult.Success, set.Result);
                await Task.WhenAny(received.Task, Task.Delay(250));
            }

            // Only the start of the line is checked, so whatever follows the group path may vary.
            Assert.StartsWith("lighting on //Home/254/56/3", await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            connection.Disconnect();
            status.Disconnect();
        }
        finally
        {
            // Runs whether or not the test passed, removing the settings folder and everything
            // saved in it.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
