// Stand-in for the C-Gate server (no real C-Gate here), written from the calls the program's C-Gate part (CBus.CGate) makes.
// It keeps projects and their databases, each network's live units, group levels, programming (PP) sessions and
// locks, error reports and DALI sessions in memory, and computes every answer from that state. It commands no
// hardware. Each project is also kept as a file, <projects folder>/<Name>/<Name>.db (Database.cs), where the
// program's export and import look for it. The class is split by area: Program.cs (server, connections, dispatch), Database.cs (projects, networks,
// the project database), Units.cs (live units, scan, unravel, reports), Pp.cs (PP sessions), Catalog.cs (the unit
// catalog), Controller.cs (controller tag lists), Dali.cs (DALI gateways, devices and sessions), DaliPath.cs (the paths
// DALI sessions are read and written by).
// The unit catalog (Catalog.cs) holds these UnitTypes: RELDN4A, RELDN8A, RELDN16A (relays), DIMDD4, DIMDD8, DIMDN8
// (dimmers), KEYB2A, KEYB4A, KEYB6A (key units), PCINTU (PC interface), PC_CNICD (network interface), BRIDGE2N and
// BRIDGE2F (network bridge: near side, and far side on the bridged network), SYS_NAC (controller), SYS_DAL2 (DALI
// gateway).
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace CGateStandIn;

public static class Program
{
    /// <summary>
    /// --port N (default 20023) opens N, N+1, N+2; --projects FOLDER keeps the projects there (default
    /// DefaultProjectsFolder); --live FILE loads live units (see AddLiveUnits); --dali FILE puts
    /// DALI devices on gateway lines (see AddLiveDaliDevices); --trace prints
    /// every line received and sent. Each line typed on standard input is a unit report (see UnitReports).
    /// </summary>
    public static void Main(string[] args)
    {
        var port = 20023; // CGateServer.DefaultCommandPort
        string live = null, dali = null, projectsfolder = CGateStandInServer.DefaultProjectsFolder;
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            if (args[i] == "--projects") projectsfolder = args[i + 1];
            if (args[i] == "--live") live = args[i + 1];
            if (args[i] == "--dali") dali = args[i + 1];
        }

        using var server = new CGateStandInServer(port, projectsfolder);
        if (args.Contains("--trace")) server.Trace = Console.WriteLine;
        if (live != null) server.AddLiveUnits(File.ReadAllText(live));
        if (dali != null) server.AddLiveDaliDevices(File.ReadAllText(dali));
        server.Start();
        Console.WriteLine($"C-Gate stand-in on 127.0.0.1: command {port}, event {port + 1}, status change {port + 2}; projects in {projectsfolder}. Ctrl+C stops it.");
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        server.ShutDown += (_, _) => stop.Set();
        _ = Task.Run(() =>
        {
            while (Console.ReadLine() is { } line)
            {
                try { server.UnitReports(line); }
                catch (ArgumentException ex) { Console.WriteLine(ex.Message); }
            }
        });
        stop.Wait();
    }
}

/// <summary>Listens on 127.0.0.1: command port, event port (+1), status-change port (+2).</summary>
public sealed partial class CGateStandInServer : IDisposable
{
    /// <summary>Pause before each line of a long command (NET SYNC, NET UNRAVEL, DALI EXTRACT), so that STOP can reach it.</summary>
    private static readonly TimeSpan StepDelay = TimeSpan.FromMilliseconds(5);

    private readonly TcpListener commandlistener, eventlistener, statuslistener;
    private readonly List<StreamWriter> eventclients = new(), statusclients = new();
    private readonly List<TcpClient> commandclients = new();
    private readonly object gate = new();
    private readonly Dictionary<int, Connection> connections = new();
    private int nextconnection;

    /// <summary>
    /// Projects are kept as files in projectsfolder (created when a project is first written); with none given they
    /// are kept in memory only.
    /// </summary>
    public CGateStandInServer(int commandport, string projectsfolder = null)
    {
        CommandPort = commandport;
        ProjectsFolder = projectsfolder;
        commandlistener = new TcpListener(IPAddress.Loopback, commandport);
        eventlistener = new TcpListener(IPAddress.Loopback, commandport + 1);
        statuslistener = new TcpListener(IPAddress.Loopback, commandport + 2);
    }

    public int CommandPort { get; }

    /// <summary>Where each project is kept as &lt;Name&gt;/&lt;Name&gt;.db; null keeps them in memory only.</summary>
    public string ProjectsFolder { get; }

    /// <summary>
    /// The folder the program exports from and imports to: Documents\C-Bus Commission\Projects. Documents is
    /// Environment.SpecialFolder.MyDocuments: the user's Documents folder on Windows, $HOME/Documents (XDG_DOCUMENTS_DIR)
    /// elsewhere, taken even when it does not exist yet.
    /// </summary>
    public static string DefaultProjectsFolder => System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "C-Bus Commission", "Projects");

    /// <summary>When set, gets every command line received ("&gt; …") and every line sent back ("&lt; …").</summary>
    public Action<string> Trace { get; set; }

    /// <summary>Raised once a client has confirmed SHUTDOWN; the listeners are stopped by then.</summary>
    public event EventHandler ShutDown;

    public void Start()
    {
        commandlistener.Start();
        eventlistener.Start();
        statuslistener.Start();
        _ = AcceptAsync(commandlistener, client => _ = Task.Run(() => ServeCommands(client)));
        _ = AcceptAsync(eventlistener, client => Subscribe(client, eventclients));
        _ = AcceptAsync(statuslistener, client => Subscribe(client, statusclients));
    }

    public void Dispose()
    {
        commandlistener.Stop();
        eventlistener.Stop();
        statuslistener.Stop();
        lock (commandclients)
        {
            foreach (var client in commandclients) client.Close();
            commandclients.Clear();
        }
    }

    private static async Task AcceptAsync(TcpListener listener, Action<TcpClient> onclient)
    {
        try
        {
            while (true) onclient(await listener.AcceptTcpClientAsync());
        }
        catch (Exception) when (!listener.Server.IsBound)
        {
            // listener stopped
        }
        catch (ObjectDisposedException)
        {
        }
        catch (SocketException)
        {
        }
    }

    private void Subscribe(TcpClient client, List<StreamWriter> list)
    {
        var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
        lock (list) list.Add(writer);
    }

    private static void Broadcast(List<StreamWriter> list, string line)
    {
        lock (list)
        {
            foreach (var writer in list.ToList())
            {
                try { writer.WriteLine(line); }
                catch (Exception) { list.Remove(writer); }
            }
        }
    }

    private void Publish(List<(bool status, string line)> events)
    {
        foreach (var (status, line) in events)
        {
            Broadcast(status ? statusclients : eventclients, line);
        }
    }

    /// <summary>A command client: its session id and tag, and the long commands it has running (by command id).</summary>
    private sealed class Connection
    {
        public string SessionId { get; } = Guid.NewGuid().ToString("N")[..8];
        public DateTime Started { get; } = DateTime.Now;
        public string Tag { get; set; }
        public bool ShutdownRequested { get; set; }
        public StreamWriter Writer { get; set; }
        public Dictionary<string, CancellationTokenSource> Running { get; } = new();
    }

    /// <summary>What one command line produced: events to send, and for a long command the lines it streams.</summary>
    private sealed class Context(Connection connection)
    {
        public Connection Connection { get; } = connection;
        public List<(bool status, string line)> Events { get; } = new();
        public List<StreamLine> Stream { get; set; }
    }

    /// <summary>One line of a long command, after Pauses step delays; Apply changes the state the line reports, when the line goes out.</summary>
    private sealed record StreamLine(int Code, string Text, Action Apply = null, int Pauses = 1);

    private void ServeCommands(TcpClient client)
    {
        var connection = new Connection();
        int id;
        lock (gate)
        {
            id = ++nextconnection;
            connections[id] = connection;
        }

        lock (commandclients) commandclients.Add(client);
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            connection.Writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            try
            {
                Write(connection, "201 Service ready: C-Gate stand-in (no hardware) #interface 1.0");
                while (reader.ReadLine() is { } line)
                {
                    var match = Regex.Match(line, @"^\s*(?:&\d+)?\s*(?:\[(\d+)\])?\s*(.*)$");
                    var text = match.Groups[2].Value.Trim();
                    if (text.Length == 0) continue;
                    Trace?.Invoke("> " + line);
                    var commandid = match.Groups[1].Success ? match.Groups[1].Value : null;
                    var prefix = commandid != null ? $"[{commandid}] " : string.Empty;

                    var context = new Context(connection);
                    List<(int code, string text)> replies;
                    lock (gate)
                    {
                        try
                        {
                            replies = Execute(context, Tokenize(text));
                        }
                        catch (CGateError error)
                        {
                            replies = [(error.Code, error.Message)];
                            context.Stream = null;
                        }
                        catch (Exception ex) when (ex is FormatException or ArgumentOutOfRangeException or IndexOutOfRangeException or OverflowException)
                        {
                            replies = [(400, "Syntax error.")];
                            context.Stream = null;
                        }
                        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                        {
                            // A project file that cannot be read or written.
                            replies = [(500, "Projects folder: " + ex.Message)];
                            context.Stream = null;
                        }
                    }

                    if (context.Stream != null)
                    {
                        RunStream(connection, commandid, prefix, context.Stream);
                        continue;
                    }

                    for (var i = 0; i < replies.Count; i++)
                    {
                        var separator = i == replies.Count - 1 ? ' ' : '-';
                        Write(connection, $"{prefix}{replies[i].code}{separator}{replies[i].text}");
                    }

                    Publish(context.Events);
                    if (connection.ShutdownRequested && replies.Count == 1 && replies[0].code == 206)
                    {
                        Dispose();
                        ShutDown?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (IOException)
            {
                // client went away
            }
            catch (ObjectDisposedException)
            {
            }
        }

        lock (commandclients) commandclients.Remove(client);
        lock (gate)
        {
            connections.Remove(id);
            foreach (var running in connection.Running.Values) running.Cancel();
            ReleasePp(connection);
        }
    }

    private void Write(Connection connection, string line)
    {
        Trace?.Invoke("< " + line);
        lock (connection.Writer) connection.Writer.WriteLine(line);
    }

    /// <summary>
    /// Sends a long command's lines one by one, changing the state each reports as it goes. STOP with the command's
    /// id ends it early with 207, leaving what was already done.
    /// </summary>
    private void RunStream(Connection connection, string commandid, string prefix, List<StreamLine> steps)
    {
        var stop = new CancellationTokenSource();
        if (commandid != null)
        {
            lock (gate) connection.Running[commandid] = stop;
        }

        _ = Task.Run(async () =>
        {
            try
            {
                for (var i = 0; i < steps.Count; i++)
                {
                    if (steps[i].Pauses > 0) await Task.WhenAny(Task.Delay(StepDelay * steps[i].Pauses, stop.Token));
                    bool stopped;
                    lock (gate)
                    {
                        stopped = stop.IsCancellationRequested;
                        if (!stopped) steps[i].Apply?.Invoke();
                    }

                    if (stopped)
                    {
                        Write(connection, $"{prefix}207 Stopped.");
                        break;
                    }

                    var separator = i == steps.Count - 1 ? ' ' : '-';
                    Write(connection, $"{prefix}{steps[i].Code}{separator}{steps[i].Text}");
                }
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException)
            {
                // client went away
            }
            finally
            {
                if (commandid != null)
                {
                    lock (gate) connection.Running.Remove(commandid);
                }
            }
        });
    }

    /// <summary>
    /// Splits a command line on spaces. A quoted part is one token without its quotes; inside quotes a backslash
    /// escapes the next character (AttributeStringToCgateString writes \\, \" and "\ ").
    /// </summary>
    private static List<string> Tokenize(string text)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        bool intoken = false, quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                if (c == '\\' && i + 1 < text.Length) current.Append(text[++i]);
                else if (c == '"') quoted = false;
                else current.Append(c);
            }
            else if (c == '"')
            {
                quoted = intoken = true;
            }
            else if (char.IsWhiteSpace(c))
            {
                if (intoken) tokens.Add(current.ToString());
                current.Clear();
                intoken = false;
            }
            else
            {
                current.Append(c);
                intoken = true;
            }
        }

        if (intoken) tokens.Add(current.ToString());
        return tokens;
    }

    private static string Rest(string[] tokens, int from) => string.Join(' ', tokens.Skip(from));

    private static string Arg(string[] tokens, int index) =>
        index < tokens.Length ? tokens[index] : throw new CGateError(400, "Syntax error: missing argument.");

    private static List<(int, string)> One(int code, string text) => [(code, text)];

    private List<(int code, string text)> Execute(Context context, List<string> list)
    {
        var t = list.ToArray();
        var verb = t[0].ToUpperInvariant();
        var sub = t.Length > 1 ? t[1].ToUpperInvariant() : string.Empty;

        switch (verb)
        {
            case "APIVER":
                // The command sets this stand-in answers, with their versions.
                return new[] { ("CommandApi", "1.0"), ("ProgrammingApi", "1.0"), ("DaliApi", "1.0") }
                    .Select(api => (138, sub == "DETAILS" ? $"{api.Item1}={api.Item2} LastChange=\"{StartTime:yyyy-MM-dd}\"" : $"{api.Item1}={api.Item2}")).ToList();
            case "NOOP":
                return One(200, "OK.");
            case "SESSION_ID":
                if (sub == "ALL")
                {
                    // from= is when the session started (yyyyMMdd-HHmmss), the form the session list reads.
                    return connections.Values.Select(c => (300, $"sessionID={c.SessionId} origin=command from={c.Started.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)}" + (c.Tag == null ? string.Empty : $" tag={c.Tag}"))).ToList();
                }

                if (sub == "TAG")
                {
                    context.Connection.Tag = Rest(t, 2);
                    if (context.Connection.Tag.Length == 0) throw new CGateError(400, "Syntax error: tag expected.");
                    return One(200, "OK: tag=" + context.Connection.Tag);
                }

                return One(300, "session_id=" + context.Connection.SessionId);
            case "SHUTDOWN":
                context.Connection.ShutdownRequested = true;
                return One(600, "Shutdown requested: send CONFIRM to shut down.");
            case "CONFIRM":
                if (!context.Connection.ShutdownRequested) throw new CGateError(401, "Nothing to confirm.");
                return One(206, "Shutting down.");
            case "PORT":
                if (sub != "LIST") break;
                return PortList();
            case "PROJECT":
                return ProjectCommand(sub, t, context);
            case "NET":
                return NetCommand(sub, t, context);
            case "GET":
                return Get(Arg(t, 1), t.Length > 2 ? Arg(t, 2) : "*");
            case "ID":
                return Identify(Arg(t, 1), t.Length > 2 ? Arg(t, 2) : "summary");
            case "SET":
                return Set(t, context.Events);
            case "RAMP":
                {
                    var (project, network, application, group) = GroupAddress(Arg(t, 1));
                    var level = ParseLevel(Arg(t, 2));
                    var ramptime = t.Length > 3 && int.TryParse(t[3].TrimEnd('s'), out var seconds) ? seconds : 0;
                    SetLevel(project, network, application, group, level, ramptime, context.Events);
                    return One(200, "OK: " + t[1]);
                }
            case "DO":
                return Do(t);
            case "DBGET":
                return DbGet(Arg(t, 1));
            case "DBSET":
            case "DBSETSAFE":
                return DbSet(Arg(t, 1), t.Length == 3 ? t[2] : Rest(t, 2));
            case "DBADD":
            case "DBADDSAFE":
                return DbAdd(t, verb == "DBADDSAFE");
            case "DBCOPYSAFE":
                return DbCopy(t);
            case "DBDELETE":
                return DbDelete(Arg(t, 1));
            case "DBCREATENET":
                return DbCreateNet(t);
            case "DBGETJSON":
                return DbGetJson(Arg(t, 1), Arg(t, 2), t.Length > 3 && t[3].Equals("yes", StringComparison.OrdinalIgnoreCase));
            case "TRANSFORM":
                {
                    var project = Find(t.Length > 2 ? t[2] : current);
                    var time = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss.fff");
                    context.Events.Add((false, $"{time} 999 XmlToSqlTransformJob - The job has started."));
                    context.Events.Add((false, $"{time} 999 XmlToSqlTransformJob - Start converting a project: {project.Name}"));
                    project.Conversion = "SQL";
                    context.Events.Add((false, $"{time} 999 XmlToSqlTransformJob - Successfully converted a project: {project.Name}"));
                    context.Events.Add((false, $"{time} 999 XmlToSqlTransformJob - The job has ended."));
                    return One(200, "OK.");
                }
            case "PP":
                return PpCommand(sub, t, context.Connection);
            case "DALI":
                return DaliCommand(sub, t, context);
            case "STOP":
                {
                    // Only a long command that is still sending its lines can be stopped.
                    var target = Arg(t, 1);
                    if (!context.Connection.Running.TryGetValue(target, out var running)) throw new CGateError(401, $"No running command {target}.");
                    running.Cancel();
                    return One(207, $"Stopped: {target}");
                }
            case "CONVERTUNIT":
                return ConvertUnit(t);
            case "CALCULATOR":
                if (sub != "TEST") break;
                return Calculator(Arg(t, 2));
            case "EREPORT":
                if (sub != "MESSAGE") break;
                return ErrorReportMessage(t, context.Events);
            case "LOG":
                if (sub != "EXTRACT") break;
                return LogExtract(t);
        }

        throw new CGateError(400, $"Syntax error: unknown command {t[0]}.");
    }

    private static readonly DateTime StartTime = DateTime.Now;

    /// <summary>PORT LIST: the serial ports of this machine.</summary>
    private static List<(int, string)> PortList()
    {
        var ports = System.IO.Ports.SerialPort.GetPortNames().Order().ToList();
        return ports.Count == 0 ? One(126, "No serial ports.") : ports.Select(p => (125, $"port={p} type=serial")).ToList();
    }

    /// <summary>LOG EXTRACT days folder: writes what this stand-in logs (its command count per connection) there.</summary>
    private List<(int, string)> LogExtract(string[] t)
    {
        var days = int.Parse(Arg(t, 2));
        var folder = Rest(t, 3);
        if (days is < 1 or > 30 || folder.Length == 0) throw new CGateError(400, "Syntax error: LOG EXTRACT days folder.");
        var target = System.IO.Path.Combine(folder, $"C-Gate-Log-Extract-{days}-Days.{DateTime.Now:yyyy-MM-dd}");
        try
        {
            Directory.CreateDirectory(target);
            File.WriteAllLines(System.IO.Path.Combine(target, "sessions.txt"), connections.Values.Select(c => $"{c.SessionId} {c.Tag}"));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new CGateError(500, "Cannot write the log extract: " + ex.Message);
        }

        return One(200, "OK: " + target);
    }

    private static CGateError NotFound(string what) => new(401, $"Bad object or device ID: {what}");

    private sealed class CGateError(int code, string message) : Exception(message)
    {
        public int Code { get; } = code;
    }
}
