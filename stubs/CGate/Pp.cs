// Stand-in for the C-Gate server (see Program.cs): programming (PP) locks and sessions. A session's values are loaded
// from a unit in the project database (its PP elements) or from a live unit, changed with PP SET, and saved back to
// either.
namespace CGateStandIn;

public sealed partial class CGateStandInServer
{
    private readonly Dictionary<string, PpLock> pplocks = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, PpSession> ppsessions = new(StringComparer.OrdinalIgnoreCase);

    private List<(int, string)> PpCommand(string sub, string[] t, Connection connection)
    {
        switch (sub)
        {
            case "GET_UNIT_CATALOG":
                return CatalogLines();
            case "LOCK":
                {
                    // "/db/N" locks network N in the current project's database, "N" the live network N.
                    var name = Arg(t, 2);
                    var address = Arg(t, 3);
                    var database = address.StartsWith("/db/", StringComparison.OrdinalIgnoreCase);
                    var (project, network) = NetworkAddress(database ? address[4..] : address);
                    if (FindNetwork(project, network) == null) throw NotFound(address);
                    if (!database && !project.OpenNetworks.Contains(network)) throw new CGateError(408, $"Network {network} is not open.");
                    if (pplocks.ContainsKey(name)) throw new CGateError(409, $"Lock {name} is already held.");
                    var holder = pplocks.FirstOrDefault(l => l.Value.Project == project && l.Value.Network == network && l.Value.Database == database).Key;
                    if (holder != null) throw new CGateError(409, $"{address} is locked by {holder}.");
                    pplocks[name] = new PpLock(project, network, database, connection);
                    return One(200, $"OK: lock {name} {address}");
                }
            case "UNLOCK":
                {
                    var name = Arg(t, 2);
                    if (!pplocks.Remove(name)) throw NotFound("lock " + name);
                    foreach (var ended in ppsessions.Where(s => s.Value.Lock.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(s => s.Key).ToList())
                    {
                        ppsessions.Remove(ended);
                    }

                    return One(200, $"OK: unlock {name}");
                }
            case "START":
                {
                    var name = Arg(t, 2);
                    var lockname = Arg(t, 3);
                    if (!pplocks.ContainsKey(lockname)) throw NotFound("lock " + lockname);
                    if (ppsessions.ContainsKey(name)) throw new CGateError(409, $"Session {name} already exists.");
                    ppsessions[name] = new PpSession(lockname);
                    return One(200, $"OK: session {name}");
                }
            case "END":
                {
                    var name = Arg(t, 2);
                    if (!ppsessions.Remove(name)) throw NotFound("session " + name);
                    return One(200, $"OK: session {name} ended");
                }
        }

        var session = ppsessions.GetValueOrDefault(Arg(t, 2)) ?? throw NotFound("session " + t[2]);
        switch (sub)
        {
            case "LOAD":
                {
                    var source = Arg(t, 3);
                    session.Values = PpSource(source, out _).Copy();
                    session.Source = source;
                    // Without ALL, the source is asked for each named value when it is read (see GET).
                    session.Asks = !Rest(t, 4).Equals("ALL", StringComparison.OrdinalIgnoreCase);
                    return One(200, $"OK: loaded {session.Values.Count} parameters from {source}");
                }
            case "GET":
                {
                    var name = Arg(t, 3);
                    // A live unit the session asks must still answer at its address (a unit gone or doubled fails the
                    // read); a name the source it asks lacks is not in the database (460). With ALL, the session holds
                    // the whole parameter set, and a name outside it is a bad ID.
                    var asks = session.Asks && name != "*";
                    if (asks && !session.Source.StartsWith("/db/", StringComparison.OrdinalIgnoreCase)) LiveUnitAt(session.Source);
                    var values = name == "*"
                        ? session.Values.Items
                        : session.Values.Items.Where(v => v.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (values.Count == 0 && asks) throw new CGateError(460, $"Parameter not in database: {name}");
                    if (values.Count == 0) throw NotFound($"{t[2]} {name}");
                    return values.Select(v => (315, $"{v.Key}={v.Value}")).ToList();
                }
            case "SET":
                {
                    if (session.Source == null) throw new CGateError(401, $"Session {t[2]} has nothing loaded.");
                    session.Values.Set(Arg(t, 3), t.Length == 5 ? t[4] : Rest(t, 4));
                    return One(200, $"OK: {t[3]} set");
                }
            case "SAVE":
                {
                    if (session.Source == null) throw new CGateError(401, $"Session {t[2]} has nothing loaded.");
                    var destination = Arg(t, 3);
                    var target = PpSource(destination, out var node);
                    foreach (var (name, value) in session.Values.Items)
                    {
                        target.Set(name, value);
                        if (node == null) continue;
                        var pp = node.Children.FirstOrDefault(c => c.Name == "PP" && c.Get("Name") == name);
                        if (pp == null)
                        {
                            pp = node.Add(new Node("PP", NewOid()));
                            pp.Set("Name", name);
                        }

                        pp.Set("Value", value);
                    }

                    var unit = node == null ? live.FirstOrDefault(u => u.Pp == target) : null;
                    if (unit != null) unit.Programmed = true;
                    return One(200, $"OK: saved {session.Values.Count} parameters to {destination}");
                }
        }

        throw new CGateError(400, $"Syntax error: unknown PP command {sub}.");
    }

    /// <summary>
    /// The PP values at a source: "/db/!oid", "/db//P/!oid" or "/db/Project/Network[Address=N]/Unit[Address=U]" name a
    /// unit in the project database (node is set; the values are a copy of its PP elements with its address), any
    /// other form a live unit (its own values).
    /// </summary>
    private PpValues PpSource(string source, out Node node)
    {
        if (!source.StartsWith("/db/", StringComparison.OrdinalIgnoreCase))
        {
            node = null;
            return LiveUnitAt(source).Pp;
        }

        var target = Resolve(source.StartsWith("/db//") ? source[3..] : source[4..]);
        if (target.Attribute != null || target.Nodes.Count != 1 || target.Nodes[0].Name != "Unit") throw NotFound(source);
        node = target.Nodes[0];
        var values = new PpValues();
        foreach (var pp in node.Children.Where(c => c.Name == "PP")) values.Set(pp.Get("Name"), pp.Get("Value") ?? string.Empty);
        if (int.TryParse(node.Get("Address"), out var address)) values.Set("UnitAddress", $"0x{address:x}");
        if (int.TryParse(node.Parent?.Get("Address"), out var network)) values.Set("NetworkAddress", $"0x{network:x}");
        return values;
    }

    private sealed record PpLock(Project Project, int Network, bool Database, Connection Owner);

    /// <summary>A client that goes away leaves no locks or sessions behind.</summary>
    private void ReleasePp(Connection connection)
    {
        foreach (var name in pplocks.Where(l => l.Value.Owner == connection).Select(l => l.Key).ToList())
        {
            pplocks.Remove(name);
            foreach (var session in ppsessions.Where(s => s.Value.Lock.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(s => s.Key).ToList())
            {
                ppsessions.Remove(session);
            }
        }
    }

    private sealed class PpSession(string lockname)
    {
        public string Lock { get; } = lockname;
        public string Source { get; set; }
        public bool Asks { get; set; }
        public PpValues Values { get; set; } = new();
    }

    /// <summary>Named PP values in the order they were first set.</summary>
    private sealed class PpValues
    {
        public List<KeyValuePair<string, string>> Items { get; } = new();

        public int Count => Items.Count;

        public string Get(string name) => Items.FirstOrDefault(i => i.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;

        public void Set(string name, string value)
        {
            var index = Items.FindIndex(i => i.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (index < 0) Items.Add(new(name, value));
            else Items[index] = new(Items[index].Key, value);
        }

        public PpValues Copy()
        {
            var copy = new PpValues();
            copy.Items.AddRange(Items);
            return copy;
        }
    }
}
