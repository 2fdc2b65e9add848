// Stand-in for the C-Gate server (no real C-Gate here): keeps projects, networks, the project database and group levels in memory and answers the line protocol CBus.CGate (003) speaks. It commands no hardware.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CGateStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = 20023; // CGateServer.DefaultCommandPort
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
        }

        using var server = new CGateStandInServer(port);
        server.Start();
        Console.WriteLine($"C-Gate stand-in on 127.0.0.1: command {port}, event {port + 1}, status change {port + 2}. Ctrl+C stops it.");
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
    }
}

/// <summary>Listens on 127.0.0.1: command port, event port (+1), status-change port (+2).</summary>
public sealed class CGateStandInServer : IDisposable
{
    private readonly TcpListener commandlistener, eventlistener, statuslistener;
    private readonly List<StreamWriter> eventclients = new(), statusclients = new();
    private readonly object gate = new();
    private readonly Dictionary<string, Project> projects = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Node> archives = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, DaliSession> sessions = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<int, string> connections = new();
    private string current;
    private int nextoid = 1000, nextconnection;

    public CGateStandInServer(int commandport)
    {
        CommandPort = commandport;
        commandlistener = new TcpListener(IPAddress.Loopback, commandport);
        eventlistener = new TcpListener(IPAddress.Loopback, commandport + 1);
        statuslistener = new TcpListener(IPAddress.Loopback, commandport + 2);
    }

    public int CommandPort { get; }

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

    private void ServeCommands(TcpClient client)
    {
        int connection;
        lock (gate)
        {
            connection = ++nextconnection;
            connections[connection] = Guid.NewGuid().ToString("N")[..8];
        }

        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            try
            {
                writer.WriteLine("201 Service ready: C-Gate stand-in (no hardware) #interface 1.0");
                while (reader.ReadLine() is { } line)
                {
                    var match = Regex.Match(line, @"^\s*(?:&\d+)?\s*(?:\[(\d+)\])?\s*(.*)$");
                    var text = match.Groups[2].Value.Trim();
                    if (text.Length == 0) continue;
                    var prefix = match.Groups[1].Success ? $"[{match.Groups[1].Value}] " : string.Empty;

                    var events = new List<(bool status, string line)>();
                    List<(int code, string text)> replies;
                    lock (gate)
                    {
                        try
                        {
                            replies = Execute(connection, Tokenize(text), events);
                        }
                        catch (CGateError error)
                        {
                            replies = [(error.Code, error.Message)];
                        }
                        catch (Exception ex) when (ex is FormatException or ArgumentOutOfRangeException or IndexOutOfRangeException or OverflowException)
                        {
                            replies = [(400, "Syntax error.")];
                        }
                    }

                    for (var i = 0; i < replies.Count; i++)
                    {
                        var separator = i == replies.Count - 1 ? ' ' : '-';
                        writer.WriteLine($"{prefix}{replies[i].code}{separator}{replies[i].text}");
                    }

                    foreach (var (status, eventline) in events)
                    {
                        Broadcast(status ? statusclients : eventclients, eventline);
                    }
                }
            }
            catch (IOException)
            {
                // client went away
            }
        }

        lock (gate) connections.Remove(connection);
    }

    private static List<string> Tokenize(string text)
    {
        var tokens = new List<string>();
        foreach (Match m in Regex.Matches(text, "\"([^\"]*)\"|(\\S+)"))
        {
            tokens.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
        }

        return tokens;
    }

    private static string Rest(string[] tokens, int from) => string.Join(' ', tokens.Skip(from));

    private static string Arg(string[] tokens, int index) =>
        index < tokens.Length ? tokens[index] : throw new CGateError(400, "Syntax error: missing argument.");

    private static List<(int, string)> One(int code, string text) => [(code, text)];

    private List<(int code, string text)> Execute(int connection, List<string> list, List<(bool, string)> events)
    {
        var t = list.ToArray();
        var verb = t[0].ToUpperInvariant();
        var sub = t.Length > 1 ? t[1].ToUpperInvariant() : string.Empty;

        switch (verb)
        {
            case "APIVER":
                return One(138, "1.0=CommandApi");
            case "NOOP":
                return One(200, "OK.");
            case "SESSION_ID":
                if (sub == "ALL")
                {
                    return connections.Select(c => (300, $"sessionID={c.Value} origin=command from=127.0.0.1")).ToList();
                }

                if (sub == "TAG") return One(200, "OK.");
                return One(300, "session_id=" + connections[connection]);
            case "PORT":
                if (sub != "LIST") break;
                return
                [
                    (125, $"port={CommandPort} type=command"),
                    (125, $"port={CommandPort + 1} type=event"),
                    (125, $"port={CommandPort + 2} type=statuschange"),
                ];
            case "PROJECT":
                return ProjectCommand(sub, t, events);
            case "NET":
                return NetCommand(sub, t);
            case "GET":
            case "ID":
                return Get(Arg(t, 1), t.Length > 2 ? Arg(t, 2) : "*");
            case "SET":
                return Set(t, events);
            case "RAMP":
                {
                    var (project, network, application, group) = GroupAddress(Arg(t, 1));
                    var level = ParseLevel(Arg(t, 2));
                    var ramptime = t.Length > 3 && int.TryParse(t[3].TrimEnd('s'), out var seconds) ? seconds : 0;
                    SetLevel(project, network, application, group, level, ramptime, events);
                    return One(200, "OK: " + t[1]);
                }
            case "DO":
                Unit(Arg(t, 1));
                return One(202, "OK: " + t[1]);
            case "DBGET":
                return DbGet(Arg(t, 1));
            case "DBSET":
            case "DBSETSAFE":
                {
                    var (_, nodes, attribute) = Resolve(Arg(t, 1));
                    if (attribute == null || nodes.Count == 0) throw NotFound(t[1]);
                    foreach (var node in nodes) node.Set(attribute, Rest(t, 2));
                    return One(200, "OK.");
                }
            case "DBADD":
            case "DBADDSAFE":
                {
                    var (project, nodes, _) = Resolve(Arg(t, 1));
                    if (nodes.Count != 1) throw NotFound(t[1]);
                    var node = nodes[0].Add(new Node(Arg(t, 2), NewOid()));
                    return One(301, $"{Path(node)} OID={node.Oid}");
                }
            case "DBCOPYSAFE":
                {
                    var (_, sources, _) = Resolve(Arg(t, 1));
                    var (_, targets, _) = Resolve(Arg(t, 2));
                    if (sources.Count != 1 || targets.Count != 1) throw NotFound(t[1]);
                    var copy = targets[0].Add(sources[0].Copy(NewOid));
                    if (t.Length > 4) copy.Set("TagName", t[4]);
                    return One(200, $"{Path(copy)} OID={copy.Oid}");
                }
            case "DBDELETE":
                {
                    var (_, nodes, attribute) = Resolve(Arg(t, 1));
                    if (nodes.Count == 0) throw NotFound(t[1]);
                    foreach (var node in nodes)
                    {
                        if (attribute != null) node.Attributes.RemoveAll(a => a.Key.Equals(attribute, StringComparison.OrdinalIgnoreCase));
                        else node.Parent?.Children.Remove(node);
                    }

                    return One(200, "OK.");
                }
            case "DBCREATENET":
                {
                    var project = Current();
                    var address = int.Parse(Arg(t, 1));
                    if (FindNetwork(project, address) != null) throw new CGateError(405, $"Network {address} already exists.");
                    var network = project.Root.Add(new Node("Network", NewOid()));
                    network.Set("Address", address.ToString());
                    network.Set("TagName", Arg(t, 2));
                    network.Set("NetworkNumber", address.ToString());
                    var iface = network.Add(new Node("Interface", NewOid()));
                    iface.Set("InterfaceType", Arg(t, 3));
                    iface.Set("InterfaceAddress", t.Length > 4 ? Rest(t, 4) : string.Empty);
                    return One(301, $"//{project.Name}/{address} OID={network.Oid}");
                }
            case "DBGETJSON":
                {
                    var node = JsonTarget(Arg(t, 2));
                    var value = node.Get(Arg(t, 1)) ?? throw NotFound($"{t[2]} {t[1]}");
                    if (t.Length > 3 && t[3].Equals("yes", StringComparison.OrdinalIgnoreCase))
                    {
                        value = JsonSerializer.Serialize(new { value = JsonDocument.Parse(value).RootElement, tagmap = node.Attributes.ToDictionary(a => a.Key, a => a.Value) });
                    }

                    return One(346, value);
                }
            case "TRANSFORM":
                {
                    var project = Find(t.Length > 2 ? t[2] : current);
                    var time = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss.fff");
                    events.Add((false, $"{time} 999 XmlToSqlTransformJob - The job has started."));
                    events.Add((false, $"{time} 999 XmlToSqlTransformJob - Start converting a project: {project.Name}"));
                    project.Conversion = "SQL";
                    events.Add((false, $"{time} 999 XmlToSqlTransformJob - Successfully converted a project: {project.Name}"));
                    events.Add((false, $"{time} 999 XmlToSqlTransformJob - The job has ended."));
                    return One(200, "OK.");
                }
            case "DALI":
                return DaliCommand(sub, t);
            case "STOP":
                // Commands run one at a time here, so the target has always finished already.
                return One(207, $"Stopped: {Arg(t, 1)}");
            case "CONVERTUNIT":
                {
                    var unit = JsonTarget(Arg(t, 3));
                    unit.Set("UnitType", Arg(t, 4));
                    unit.Set("CatalogNumber", Rest(t, 5));
                    return One(200, "OK: " + t[3]);
                }
            case "CALCULATOR":
                {
                    var (project, address) = NetworkAddress(Arg(t, 2));
                    if (FindNetwork(project, address) == null) throw NotFound(t[2]);
                    if (!project.OpenNetworks.Contains(address)) throw new CGateError(408, $"Network {address} is not open.");
                    return One(134, $"Calculator test started on network {address}.");
                }
        }

        throw new CGateError(400, $"Syntax error: unknown command {t[0]}.");
    }

    #region Projects and networks

    private List<(int, string)> ProjectCommand(string sub, string[] t, List<(bool, string)> events)
    {
        var name = t.Length > 2 ? t[2] : current;
        switch (sub)
        {
            case "NEW":
                {
                    if (string.IsNullOrWhiteSpace(name) || t.Length < 3) throw new CGateError(400, "Syntax error: project name expected.");
                    if (projects.ContainsKey(name)) throw new CGateError(405, $"Project {name} already exists.");
                    var project = new Project(name, new Node("Project", NewOid()));
                    Name(project.Root, name);
                    project.Root.Set("Description", string.Empty);
                    projects[name] = project;
                    project.Loaded = true;
                    current = name;
                    return One(200, $"OK: //{name}");
                }
            case "LOAD":
            case "USE":
            case "START":
            case "STOP":
            case "SAVE":
            case "CLOSE":
                {
                    var project = Find(name);
                    if (sub == "LOAD") project.Loaded = true;
                    if (sub != "LOAD" && !project.Loaded) throw new CGateError(401, $"Project {name} is not loaded.");
                    if (sub is "LOAD" or "USE") current = project.Name;
                    if (sub == "START") project.Started = true;
                    if (sub == "STOP") project.Started = false;
                    if (sub == "SAVE") project.Saved = DateTime.Now;
                    if (sub == "CLOSE")
                    {
                        project.Loaded = project.Started = false;
                        project.OpenNetworks.Clear();
                        if (project.Name.Equals(current, StringComparison.OrdinalIgnoreCase)) current = null;
                    }

                    return One(200, $"OK: //{project.Name}");
                }
            case "LIST":
            case "DIR":
                {
                    var all = t.Length > 2 && t[2].Equals("ALL", StringComparison.OrdinalIgnoreCase);
                    var selected = projects.Values.Where(p => sub == "DIR" || p.Loaded).OrderBy(p => p.Name).ToList();
                    if (selected.Count == 0) return One(124, "No projects.");
                    return selected.Select(p => (123, all
                        ? $"name={p.Name} conversion={p.Conversion} date={p.Saved:d/M/yyyy} description={p.Root.Get("Description") ?? string.Empty}"
                        : $"project={p.Name}, state={(p.Started ? "Started" : "Stopped")}")).ToList();
                }
            case "RENAME":
            case "COPY":
                {
                    var project = Find(name);
                    var newname = Arg(t, 3);
                    if (projects.ContainsKey(newname)) throw new CGateError(405, $"Project {newname} already exists.");
                    if (sub == "RENAME")
                    {
                        projects.Remove(project.Name);
                        if (project.Name.Equals(current, StringComparison.OrdinalIgnoreCase)) current = newname;
                        project.Name = newname;
                        Name(project.Root, newname);
                        projects[newname] = project;
                    }
                    else
                    {
                        var copy = new Project(newname, project.Root.Copy(NewOid));
                        Name(copy.Root, newname);
                        projects[newname] = copy;
                    }

                    return One(200, $"OK: //{newname}");
                }
            case "DELETE":
                {
                    var project = Find(name);
                    projects.Remove(project.Name);
                    if (project.Name.Equals(current, StringComparison.OrdinalIgnoreCase)) current = null;
                    return One(200, $"OK: //{project.Name}");
                }
            case "ARCHIVE":
                archives[Arg(t, 3)] = Find(name).Root.Copy(NewOid);
                return One(200, "OK.");
            case "RESTORE":
                {
                    if (!archives.TryGetValue(Arg(t, 3), out var archived)) throw NotFound(t[3]);
                    var project = new Project(name, archived.Copy(NewOid));
                    Name(project.Root, name);
                    projects[name] = project;
                    return One(200, $"OK: //{name}");
                }
        }

        throw new CGateError(400, $"Syntax error: unknown PROJECT command {sub}.");
    }

    private List<(int, string)> NetCommand(string sub, string[] t)
    {
        switch (sub)
        {
            case "LIST":
                {
                    var project = t.Length > 2 && t[2].Length > 0 ? Find(t[2]) : Current();
                    var networks = project.Root.Children.Where(n => n.Name == "Network").ToList();
                    if (networks.Count == 0) return One(132, "No networks are defined.");
                    return networks.Select(n =>
                    {
                        var address = int.Parse(n.Get("Address"));
                        var open = project.OpenNetworks.Contains(address);
                        return (131, $"network={address} State={(open ? "ok" : "closed")} InterfaceState={(open ? "running" : "closed")} Name={n.Get("TagName")}");
                    }).ToList();
                }
            case "OPEN":
            case "CLOSE":
            case "DELETE":
            case "SYNC":
            case "UNRAVEL":
                {
                    var (project, address) = NetworkAddress(Arg(t, 2));
                    var network = FindNetwork(project, address) ?? throw NotFound(t[2]);
                    if (sub == "OPEN") project.OpenNetworks.Add(address);
                    if (sub is "CLOSE" or "DELETE") project.OpenNetworks.Remove(address);
                    if (sub == "DELETE") project.Root.Children.Remove(network);
                    if (sub is "SYNC" or "UNRAVEL" && !project.OpenNetworks.Contains(address)) throw new CGateError(408, $"Network {address} is not open.");
                    return One(200, $"OK: //{project.Name}/{address}");
                }
            case "SYNCNEW":
                {
                    var (project, address) = NetworkAddress(Arg(t, 2));
                    if (FindNetwork(project, address) == null) throw NotFound(t[2]);
                    if (t.Length > 3) Unit($"{t[2]}/p/{t[3]}");
                    if (!project.OpenNetworks.Contains(address)) throw new CGateError(408, $"Network {address} is not open.");
                    return One(303, $"OK: {Rest(t, 2)}");
                }
            case "LOAD":
                {
                    var project = Current();
                    foreach (var n in project.Root.Children.Where(n => n.Name == "Network")) project.OpenNetworks.Add(int.Parse(n.Get("Address")));
                    return One(200, "OK.");
                }
            case "CHECKUNIT":
                {
                    var (project, address) = NetworkAddress(Arg(t, 2));
                    var network = FindNetwork(project, address) ?? throw NotFound(t[2]);
                    return Arg(t, 3).Split(',').Select(u =>
                    {
                        var count = network.Children.Count(c => c.Name == "Unit" && c.Get("Address") == u);
                        var text = count switch { 0 => "No units", 1 => "Single unit", _ => "Duplicate units" };
                        return (120, $"{text} detected at address: {u}");
                    }).ToList();
                }
        }

        throw new CGateError(400, $"Syntax error: unknown NET command {sub}.");
    }

    /// <summary>The project element carries its name as Address and TagName.</summary>
    private static void Name(Node root, string name)
    {
        root.Set("Address", name);
        root.Set("TagName", name);
    }

    private Project Find(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || !projects.TryGetValue(name, out var project)) throw NotFound("//" + name);
        return project;
    }

    private Project Current() => Find(current);

    private static Node FindNetwork(Project project, int address) =>
        project.Root.Children.FirstOrDefault(n => n.Name == "Network" && n.Get("Address") == address.ToString());

    /// <summary>"//P/254", "P/254" or "254" (current project).</summary>
    private (Project, int) NetworkAddress(string text)
    {
        var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var project = parts.Length > 1 ? Find(parts[0]) : Current();
        return (project, int.Parse(parts[^1]));
    }

    /// <summary>Object address "//P/net/app/group" or "net/app/group"; the network must be open.</summary>
    private (Project, int, int, int) GroupAddress(string text)
    {
        var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 3 || parts[^2] == "p") throw NotFound(text);
        var project = text.StartsWith("//") ? Find(parts[0]) : Current();
        int network = int.Parse(parts[^3]), application = int.Parse(parts[^2]), group = int.Parse(parts[^1]);
        if (FindNetwork(project, network) == null || application is < 0 or > 255 || group is < 0 or > 255) throw NotFound(text);
        if (!project.OpenNetworks.Contains(network)) throw new CGateError(408, $"Network {network} is not open.");
        return (project, network, application, group);
    }

    /// <summary>Unit address "//P/net/p/unit" or "net/p/unit".</summary>
    private Node Unit(string text)
    {
        var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 3 || !parts[^2].Equals("p", StringComparison.OrdinalIgnoreCase)) throw NotFound(text);
        var project = text.StartsWith("//") ? Find(parts[0]) : Current();
        var network = FindNetwork(project, int.Parse(parts[^3])) ?? throw NotFound(text);
        return network.Children.FirstOrDefault(u => u.Name == "Unit" && u.Get("Address") == parts[^1]) ?? throw NotFound(text);
    }

    #endregion

    #region Levels

    private static int ParseLevel(string text)
    {
        var value = text.ToLowerInvariant() switch
        {
            "on" => 255,
            "off" => 0,
            var s when s.EndsWith('%') => (int)Math.Round(double.Parse(s.TrimEnd('%')) * 255 / 100),
            var s => int.Parse(s),
        };
        if (value is < 0 or > 255) throw new CGateError(400, "Syntax error: level out of range.");
        return value;
    }

    private void SetLevel(Project project, int network, int application, int group, int level, int ramptime, List<(bool, string)> events)
    {
        project.Levels[(network, application, group)] = level;
        var address = $"//{project.Name}/{network}/{application}/{group}";
        var oid = GroupNode(project, network, application, group)?.Oid ?? "0";
        var time = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss.fff");
        events.Add((false, $"{time} 730 {address} {oid} new level={level} sourceunit=0 ramptime={ramptime}"));
        var change = ramptime == 0 && level is 0 or 255 ? (level == 0 ? "off" : "on") + $" {address}" : $"ramp {address} {level} {ramptime}";
        events.Add((true, $"lighting {change} #sourceunit=0 OID={oid}"));
    }

    private static Node GroupNode(Project project, int network, int application, int group) =>
        FindNetwork(project, network)?.Children.FirstOrDefault(a => a.Name == "Application" && a.Get("Address") == application.ToString())
            ?.Children.FirstOrDefault(g => g.Name == "Group" && g.Get("Address") == group.ToString());

    private List<(int, string)> Get(string target, string parameter)
    {
        if (target.Equals("cgate", StringComparison.OrdinalIgnoreCase))
        {
            string value = parameter.ToLowerInvariant() switch
            {
                "version" => "v3.4.0 (build 1)",
                "memoryused" => GC.GetTotalMemory(false).ToString(),
                "memorymaximum" => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes.ToString(),
                _ => throw NotFound("cgate " + parameter),
            };
            return One(300, $"{target}: {parameter}={value}");
        }

        var parts = target.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 3 && parts[^2].Equals("p", StringComparison.OrdinalIgnoreCase))
        {
            var unit = Unit(target);
            var attributes = parameter == "*"
                ? unit.Attributes
                : unit.Attributes.Where(a => a.Key.Equals(parameter, StringComparison.OrdinalIgnoreCase)).ToList();
            if (attributes.Count == 0) throw NotFound($"{target} {parameter}");
            return attributes.Select(a => (300, $"{target}: {a.Key}={a.Value}")).ToList();
        }

        if (parts.Length >= 3)
        {
            var (project, network, application, group) = GroupAddress(target);
            if (!parameter.Equals("level", StringComparison.OrdinalIgnoreCase)) throw NotFound($"{target} {parameter}");
            return One(300, $"{target}: {parameter}={project.Levels.GetValueOrDefault((network, application, group))}");
        }

        var (netproject, address) = NetworkAddress(target);
        var net = FindNetwork(netproject, address) ?? throw NotFound(target);
        var open = netproject.OpenNetworks.Contains(address);
        var state = parameter.ToLowerInvariant() switch
        {
            "interfacestate" => open ? "running" : "closed",
            "state" => open ? "ok" : "closed",
            _ => net.Get(parameter) ?? throw NotFound($"{target} {parameter}"),
        };
        return One(300, $"{target}: {parameter}={state}");
    }

    private List<(int, string)> Set(string[] t, List<(bool, string)> events)
    {
        var target = Arg(t, 1);
        var parts = target.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 3 && parts[^2].Equals("p", StringComparison.OrdinalIgnoreCase))
        {
            var unit = Unit(target);
            var parameter = Arg(t, 2);
            unit.Set(parameter, Rest(t, 3));
            return One(200, "OK: " + target);
        }

        var (project, network, application, group) = GroupAddress(target);
        var value = t.Length > 3 && Arg(t, 2).Equals("level", StringComparison.OrdinalIgnoreCase) ? t[3] : Arg(t, 2);
        SetLevel(project, network, application, group, ParseLevel(value.Replace("level=", string.Empty, StringComparison.OrdinalIgnoreCase)), 0, events);
        return One(200, "OK: " + target);
    }

    #endregion

    #region Project database

    private string NewOid() => (++nextoid).ToString();

    private static string Path(Node node)
    {
        if (node.Parent == null) return node.Name;
        var index = node.Parent.Children.Where(c => c.Name == node.Name).ToList().IndexOf(node) + 1;
        return $"{Path(node.Parent)}/{node.Name}[{index}]";
    }

    /// <summary>
    /// "//P/Project/Network[Address=254]/Unit[*]/TagName", "//P/!oid/TagName", "!oid/TagName" or "254/56/1/TagName" (current project).
    /// The last step names an attribute when no child element has that name.
    /// </summary>
    private (Project, List<Node>, string) Resolve(string text)
    {
        Project project;
        var path = text;
        if (path.StartsWith("//"))
        {
            var end = path.IndexOf('/', 2);
            project = Find(end < 0 ? path[2..] : path[2..end]);
            path = end < 0 ? "Project" : path[(end + 1)..];
        }
        else
        {
            project = Current();
        }

        var steps = Regex.Matches(path, @"[^/\[]+(?:\[[^\]]*\])?").Select(m => m.Value).ToList();
        if (steps.Count > 0 && int.TryParse(steps[0], out _))
        {
            // C-Bus address form: network[/application[/group]] or network/p/unit.
            string[] levels = steps.Count > 2 && steps[1].Equals("p", StringComparison.OrdinalIgnoreCase) ? ["Network", null, "Unit"] : ["Network", "Application", "Group"];
            var mapped = new List<string> { "Project" };
            var level = 0;
            for (; level < steps.Count && level < 3 && (levels[level] == null || int.TryParse(steps[level], out _)); level++)
            {
                if (levels[level] != null) mapped.Add($"{levels[level]}[Address={steps[level]}]");
            }

            steps = mapped.Concat(steps.Skip(level)).ToList();
        }

        if (steps.Count == 0) throw NotFound(text);
        List<Node> nodes;
        if (steps[0].StartsWith('!'))
        {
            var oid = steps[0][1..];
            nodes = project.Root.Descendants().Where(n => n.Oid == oid).ToList();
        }
        else if (Step(steps[0]).name.Equals("Project", StringComparison.OrdinalIgnoreCase))
        {
            nodes = [project.Root];
        }
        else
        {
            throw NotFound(text);
        }

        for (var i = 1; i < steps.Count; i++)
        {
            var (name, predicate) = Step(steps[i]);
            var children = nodes.SelectMany(n => n.Children.Where(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                .Where((c, index) => Matches(c, index, predicate))).ToList();
            if (children.Count == 0 && i == steps.Count - 1 && predicate == null)
            {
                return (project, nodes, name);
            }

            nodes = children;
        }

        return (project, nodes, null);
    }

    private static (string name, string predicate) Step(string step)
    {
        var open = step.IndexOf('[');
        return open < 0 ? (step, null) : (step[..open], step[(open + 1)..^1]);
    }

    private static bool Matches(Node node, int index, string predicate)
    {
        if (predicate == null || predicate == "*") return true;
        if (int.TryParse(predicate, out var position)) return position == index + 1;
        var equals = predicate.IndexOf('=');
        if (equals < 0) return false;
        var attribute = predicate[..equals].Trim().TrimStart('@');
        var value = predicate[(equals + 1)..].Trim().Trim('\'', '"');
        return string.Equals(node.Get(attribute), value, StringComparison.OrdinalIgnoreCase);
    }

    private List<(int, string)> DbGet(string text)
    {
        var (_, nodes, attribute) = Resolve(text);
        var lines = new List<(int, string)>();
        foreach (var node in nodes)
        {
            if (attribute != null)
            {
                var value = node.Get(attribute);
                if (value != null) lines.Add((342, $"{Path(node)}/{node.Attributes.First(a => a.Key.Equals(attribute, StringComparison.OrdinalIgnoreCase)).Key}={value}"));
            }
            else
            {
                foreach (var descendant in node.Descendants())
                {
                    var path = Path(descendant);
                    lines.AddRange(descendant.Attributes.Select(a => (342, $"{path}/{a.Key}={a.Value}")));
                }
            }
        }

        if (lines.Count == 0) throw NotFound(text);
        return lines;
    }

    /// <summary>A unit as "net/p/unit" or one database element by path (DBGETJSON, CONVERTUNIT).</summary>
    private Node JsonTarget(string text)
    {
        var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 3 && parts[^2].Equals("p", StringComparison.OrdinalIgnoreCase)) return Unit(text);
        var (_, nodes, attribute) = Resolve(text);
        return attribute == null && nodes.Count == 1 ? nodes[0] : throw NotFound(text);
    }

    #endregion

    #region DALI

    private List<(int, string)> DaliCommand(string sub, string[] t)
    {
        var third = t.Length > 2 ? t[2].ToUpperInvariant() : string.Empty;
        if (sub == "CATALOG") return One(200, "OK.");
        if (sub == "GATEWAY" && third == "SAVE_TO_NVM")
        {
            Gateway(t.Skip(3).First(a => a.Contains('/')));
            return One(320, "ResponseStatus=SUCCESS");
        }

        if (sub == "GATEWAY")
        {
            var gateways = third == "LIST"
                ? projects.Values.Where(p => p.Name.Equals(t.Length > 3 ? t[3] : current, StringComparison.OrdinalIgnoreCase)).SelectMany(Gateways).ToList()
                : Gateways(Find(t.Length > 4 ? t[4] : current)).Where(g => g.network == int.Parse(Arg(t, 3).Split('/', StringSplitOptions.RemoveEmptyEntries)[^1])).ToList();
            if (gateways.Count == 0) return One(450, "No DALI gateways.");
            var lines = gateways.Select(g => (130, third switch
            {
                "LIST" => JsonSerializer.Serialize(new
                {
                    name = g.unit.Get("TagName"), oid = g.unit.Oid, unitAddress = int.Parse(g.unit.Get("Address")), networkNumber = g.network,
                    hasSession = sessions.Values.Any(s => s.Network == $"{g.network}/p/{g.unit.Get("Address")}"), lines = new[] { "A", "B" },
                }),
                "DEVICE_ID_LIST" => JsonSerializer.Serialize(new { unitAddress = int.Parse(g.unit.Get("Address")), deviceID = g.unit.Get("DeviceID") ?? g.unit.Oid }),
                _ => JsonSerializer.Serialize(new { gatewayName = g.unit.Get("TagName"), gatewayUnitOid = g.unit.Oid, gatewayUnitAddress = int.Parse(g.unit.Get("Address")), lines = Array.Empty<object>() }),
            })).ToList();
            lines.Add((200, "OK."));
            return lines;
        }

        if (sub == "SESSION")
        {
            var id = t.Length > 3 ? t[3] : null;
            switch (third)
            {
                case "NEW":
                    if (id == null || sessions.ContainsKey(id)) throw new CGateError(405, "Session exists or no session name given.");
                    sessions[id] = new DaliSession();
                    return One(200, "OK: SESSION NEW " + id);
                case "LIST":
                    if (sessions.Count == 0) return One(450, "No DALI sessions.");
                    var list = sessions.Keys.Select(k => (130, JsonSerializer.Serialize(new { sessionId = k }))).ToList();
                    list.Add((200, "OK."));
                    return list;
            }

            var session = id != null && sessions.TryGetValue(id, out var found) ? found : throw NotFound("session " + id);
            switch (third)
            {
                case "END":
                    sessions.Remove(id);
                    return One(200, "OK: SESSION END " + id);
                case "LOAD":
                case "SAVE":
                case "EXTRACT":
                case "DEPLOY":
                    Gateway(Arg(t, 4));
                    var gatewayparts = t[4].Split('/', StringSplitOptions.RemoveEmptyEntries);
                    session.Network = $"{gatewayparts[^3]}/p/{gatewayparts[^1]}";
                    return One(200, $"OK: SESSION {third} {id}");
                case "SET":
                    session.Values[Arg(t, 4)] = Rest(t, 5);
                    return One(200, $"OK: SESSION SET {id}");
                case "GET":
                case "MULTIGET":
                    {
                        var keys = t.Skip(4).ToList();
                        var lines = keys.Where(session.Values.ContainsKey).Select(k => (200, $"OK: SESSION_ID GET {id} {k} {session.Values[k]}")).ToList();
                        return lines.Count > 0 ? lines : One(120, "OK: SESSION_ID GET NOT_IN_SESSION");
                    }
                case "CATALOG_DEVICE_ADD":
                case "CATALOG_DEVICE_REMOVE":
                    return One(200, $"OK: SESSION {third} {id}");
            }

            throw new CGateError(400, $"Syntax error: unknown DALI SESSION command {third}.");
        }

        // Line commands (RECALL_MAX, WINK_ECG_ON, KNOWN, SWAP_TWO ...): the gateway is the first address argument.
        var gatewayaddress = t.Skip(2).FirstOrDefault(a => a.Contains('/')) ?? throw new CGateError(400, "Syntax error: gateway address expected.");
        Gateway(gatewayaddress);
        return One(320, "ResponseStatus=SUCCESS");
    }

    private static IEnumerable<(int network, Node unit)> Gateways(Project project) =>
        project.Root.Children.Where(n => n.Name == "Network")
            .SelectMany(n => n.Children.Where(IsGateway).Select(u => (int.Parse(n.Get("Address")), u)));

    private static bool IsGateway(Node unit) =>
        unit.Name == "Unit" && $"{unit.Get("UnitType")} {unit.Get("CatalogNumber")}".Contains("DALI", StringComparison.OrdinalIgnoreCase);

    private Node Gateway(string address)
    {
        var unit = address.Contains("/p/", StringComparison.OrdinalIgnoreCase) ? Unit(address) : throw NotFound(address);
        return IsGateway(unit) ? unit : throw NotFound(address);
    }

    #endregion

    private static CGateError NotFound(string what) => new(401, $"Bad object or device ID: {what}");

    private sealed class CGateError(int code, string message) : Exception(message)
    {
        public int Code { get; } = code;
    }

    private sealed class Project(string name, Node root)
    {
        public string Name { get; set; } = name;
        public Node Root { get; } = root;
        public bool Loaded { get; set; }
        public bool Started { get; set; }
        public DateTime Saved { get; set; } = DateTime.Now;
        public string Conversion { get; set; } = "SQL";
        public HashSet<int> OpenNetworks { get; } = new();
        public Dictionary<(int, int, int), int> Levels { get; } = new();
    }

    private sealed class DaliSession
    {
        public string Network { get; set; }
        public Dictionary<string, string> Values { get; } = new(StringComparer.OrdinalIgnoreCase);
    }

    private sealed class Node
    {
        public Node(string name, string oid)
        {
            Name = name;
            Set("OID", oid);
        }

        public string Name { get; }
        public Node Parent { get; private set; }
        public List<KeyValuePair<string, string>> Attributes { get; } = new();
        public List<Node> Children { get; } = new();
        public string Oid => Get("OID");

        public string Get(string key) =>
            Attributes.FirstOrDefault(a => a.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Value;

        public void Set(string key, string value)
        {
            var index = Attributes.FindIndex(a => a.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (index < 0) Attributes.Add(new(key, value));
            else Attributes[index] = new(Attributes[index].Key, value);
        }

        public Node Add(Node child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        public Node Copy(Func<string> newoid)
        {
            var copy = new Node(Name, newoid());
            foreach (var a in Attributes.Where(a => a.Key != "OID")) copy.Set(a.Key, a.Value);
            foreach (var child in Children) copy.Add(child.Copy(newoid));
            return copy;
        }

        public IEnumerable<Node> Descendants() => new[] { this }.Concat(Children.SelectMany(c => c.Descendants()));
    }
}
