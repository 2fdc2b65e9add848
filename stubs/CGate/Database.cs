// Stand-in for the C-Gate server (see Program.cs): projects, their networks, the project database (DB* commands) and
// group levels, with GET and SET on C-Gate, networks and groups. With a projects folder, each project is kept as the
// file <folder>/<Name>/<Name>.db: one line for each attribute of its tree, as DBGET prints it
// ("Project/Network[1]/TagName=Main"), and one "DALI <unit path> <json>" line for each DALI gateway's saved project
// side. PROJECT NEW and SAVE write the file, LOAD reads it, DIR lists the folders that hold one, RENAME and DELETE act
// on the folder; a closed project is dropped from memory.
using System.Globalization;
using System.Text.RegularExpressions;

namespace CGateStandIn;

public sealed partial class CGateStandInServer
{
    /// <summary>Elements that stand once under their parent; paths print them without an index.</summary>
    private static readonly HashSet<string> SingleElements = new(StringComparer.OrdinalIgnoreCase)
    {
        "Interface", "CustomProperties", "NACObjectList", "InstallationDetail", "Owner",
    };

    /// <summary>Attributes print in this order, the rest in the order they were first set (Name before Value).</summary>
    private static readonly string[] AttributeOrder = ["OID", "Address", "TagName", "Name"];

    private readonly Dictionary<string, Project> projects = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, (Node project, Node installation)> archives = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Group levels belong to the network, whatever project opened it.</summary>
    private readonly Dictionary<(int network, int application, int group), int> levels = new();

    private string current;
    private int nextoid = 1000;

    #region Projects and networks

    private List<(int, string)> ProjectCommand(string sub, string[] t, Context context)
    {
        var name = t.Length > 2 ? t[2] : current;
        switch (sub)
        {
            case "NEW":
                {
                    if (string.IsNullOrWhiteSpace(name) || t.Length < 3) throw new CGateError(400, "Syntax error: project name expected.");
                    if (projects.ContainsKey(name) || IsStored(name)) throw new CGateError(405, $"Project {name} already exists.");
                    var project = new Project(name, new Node("Project", NewOid()), new Node("Installation", NewOid()));
                    Name(project.Root, name);
                    project.Root.Set("Description", string.Empty);
                    project.Installation.Add(new Node("InstallationDetail", NewOid()));
                    projects[name] = project;
                    project.Loaded = true;
                    current = name;
                    WriteProject(project);
                    return One(200, $"OK: //{name}");
                }
            case "LOAD":
            case "USE":
            case "START":
            case "STOP":
            case "SAVE":
            case "CLOSE":
                {
                    // LOAD reads the project's file unless the project is loaded already.
                    var project = sub == "LOAD" && !(projects.TryGetValue(name ?? string.Empty, out var loaded) && loaded.Loaded) && IsStored(name) ? ReadProject(name) : Find(name);
                    if (sub == "LOAD")
                    {
                        project.Loaded = true;
                        projects[project.Name] = project;
                    }

                    if (sub != "LOAD" && !project.Loaded) throw new CGateError(401, $"Project {name} is not loaded.");
                    if (sub is "LOAD" or "USE") current = project.Name;
                    if (sub == "START") project.Started = true;
                    if (sub == "STOP") project.Started = false;
                    if (sub == "SAVE")
                    {
                        project.Saved = DateTime.Now;
                        WriteProject(project);
                    }

                    if (sub == "CLOSE")
                    {
                        project.Loaded = project.Started = false;
                        project.OpenNetworks.Clear();
                        if (project.Name.Equals(current, StringComparison.OrdinalIgnoreCase)) current = null;
                        if (ProjectsFolder != null) projects.Remove(project.Name);
                    }

                    return One(200, $"OK: //{project.Name}");
                }
            case "LIST":
            case "DIR":
                {
                    var all = t.Length > 2 && t[2].Equals("ALL", StringComparison.OrdinalIgnoreCase);
                    var selected = (sub == "DIR" && ProjectsFolder != null
                        ? StoredNames().Select(n => projects.TryGetValue(n, out var p) && p.Loaded ? p : ReadProject(n))
                        : projects.Values.Where(p => sub == "DIR" || p.Loaded)).OrderBy(p => p.Name).ToList();
                    if (selected.Count == 0) return One(124, "No projects.");
                    return selected.Select(p => (123, all
                        ? $"name={p.Name} conversion={p.Conversion} date={p.Saved.ToString("d/M/yyyy", CultureInfo.InvariantCulture)} description={p.Root.Get("Description") ?? string.Empty}"
                        : $"project={p.Name}, state={(p.Started ? "Started" : "Stopped")}")).ToList();
                }
            case "RENAME":
            case "COPY":
                {
                    var project = Source(name);
                    var newname = Arg(t, 3);
                    if (projects.ContainsKey(newname) || IsStored(newname) || ProjectsFolder != null && Directory.Exists(Folder(newname))) throw new CGateError(405, $"Project {newname} already exists.");
                    if (sub == "RENAME")
                    {
                        // The folder and its file take the new name; the file's lines are read under its name.
                        if (IsStored(project.Name))
                        {
                            Directory.Move(Folder(project.Name), Folder(newname));
                            File.Move(System.IO.Path.Combine(Folder(newname), project.Name + ".db"), DbFile(newname));
                        }

                        var inmemory = projects.Remove(project.Name);
                        if (project.Name.Equals(current, StringComparison.OrdinalIgnoreCase)) current = newname;
                        project.Name = newname;
                        Name(project.Root, newname);
                        if (inmemory) projects[newname] = project;
                    }
                    else
                    {
                        var copy = new Project(newname, project.Root.Copy(NewOid), project.Installation.Copy(NewOid));
                        Name(copy.Root, newname);
                        Keep(copy);
                    }

                    return One(200, $"OK: //{newname}");
                }
            case "DELETE":
                {
                    var project = Source(name);
                    projects.Remove(project.Name);
                    if (project.Name.Equals(current, StringComparison.OrdinalIgnoreCase)) current = null;
                    if (IsStored(project.Name)) Directory.Delete(Folder(project.Name), true);
                    return One(200, $"OK: //{project.Name}");
                }
            case "ARCHIVE":
                {
                    var project = Source(name);
                    archives[Arg(t, 3)] = (project.Root.Copy(NewOid), project.Installation.Copy(NewOid));
                    return One(200, "OK.");
                }
            case "RESTORE":
                {
                    if (!archives.TryGetValue(Arg(t, 3), out var archived)) throw NotFound(t[3]);
                    var project = new Project(name, archived.project.Copy(NewOid), archived.installation.Copy(NewOid));
                    Name(project.Root, name);
                    Keep(project);
                    return One(200, $"OK: //{name}");
                }
        }

        throw new CGateError(400, $"Syntax error: unknown PROJECT command {sub}.");
    }

    private List<(int, string)> NetCommand(string sub, string[] t, Context context)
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
                {
                    // NET DELETE only takes the network out of service; the client deletes its database entry.
                    var (project, address) = NetworkAddress(Arg(t, 2));
                    if (FindNetwork(project, address) == null) throw NotFound(t[2]);
                    // Opening or closing only adds the address to or removes it from the project's
                    // set of open networks. Unlike the real server, no connection to a C-Bus
                    // interface is made or dropped, so any network in the database opens at once
                    // and its state reads "ok" and "running".
                    if (sub == "OPEN") project.OpenNetworks.Add(address);
                    else project.OpenNetworks.Remove(address);
                    return One(200, $"OK: //{project.Name}/{address}");
                }
            case "SYNC":
                return NetSync(Arg(t, 2), context);
            case "UNRAVEL":
                return NetUnravel(Arg(t, 2), t.Skip(3).Any(a => a.Equals("MATCHDB", StringComparison.OrdinalIgnoreCase)), context);
            case "SYNCNEW":
                return NetSyncNew(Arg(t, 2), Arg(t, 3));
            case "LOAD":
                {
                    // Networks are read from the database; NET LOAD opens none of them.
                    var project = Current();
                    return One(200, $"OK: {project.Root.Children.Count(n => n.Name == "Network")} networks loaded.");
                }
            case "CHECKUNIT":
                return CheckUnit(Arg(t, 2), Arg(t, 3));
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
        if (parts.Length < 3 || parts.Any(p => p.Equals("p", StringComparison.OrdinalIgnoreCase))) throw NotFound(text);
        var project = text.StartsWith("//") ? Find(parts[0]) : Current();
        int network = int.Parse(parts[^3]), application = int.Parse(parts[^2]), group = int.Parse(parts[^1]);
        if (FindNetwork(project, network) == null || application is < 0 or > 255 || group is < 0 or > 255) throw NotFound(text);
        if (!project.OpenNetworks.Contains(network)) throw new CGateError(408, $"Network {network} is not open.");
        return (project, network, application, group);
    }

    /// <summary>A unit in the project database, as "net/p/unit" or "//P/net/p/unit".</summary>
    private Node Unit(string text)
    {
        var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 3 || !parts[^2].Equals("p", StringComparison.OrdinalIgnoreCase)) throw NotFound(text);
        var project = text.StartsWith("//") ? Find(parts[0]) : Current();
        var network = FindNetwork(project, int.Parse(parts[^3])) ?? throw NotFound(text);
        return network.Children.FirstOrDefault(u => u.Name == "Unit" && u.Get("Address") == parts[^1]) ?? throw NotFound(text);
    }

    #endregion

    #region Project files

    private string Folder(string name) => System.IO.Path.Combine(ProjectsFolder, name);

    private string DbFile(string name) => System.IO.Path.Combine(ProjectsFolder, name, name + ".db");

    /// <summary>Whether the projects folder holds the project's file.</summary>
    private bool IsStored(string name) => ProjectsFolder != null && !string.IsNullOrWhiteSpace(name) && File.Exists(DbFile(name));

    /// <summary>The folders of the projects folder that hold a project file.</summary>
    private IEnumerable<string> StoredNames() =>
        Directory.Exists(ProjectsFolder) ? Directory.GetDirectories(ProjectsFolder).Select(System.IO.Path.GetFileName).Where(IsStored) : [];

    /// <summary>A project as it stands: loaded (or kept in memory), else as its file holds it.</summary>
    private Project Source(string name) =>
        !string.IsNullOrWhiteSpace(name) && projects.TryGetValue(name, out var project) ? project : IsStored(name) ? ReadProject(name) : throw NotFound("//" + name);

    /// <summary>A project made by COPY or RESTORE: its file, or with no projects folder, in memory.</summary>
    private void Keep(Project project)
    {
        if (ProjectsFolder == null) projects[project.Name] = project;
        else WriteProject(project);
    }

    private void WriteProject(Project project)
    {
        if (ProjectsFolder == null) return;
        var lines = new List<string>();
        foreach (var node in project.Root.Descendants().Concat(project.Installation.Descendants()))
        {
            lines.AddRange(node.OrderedAttributes().Select(a => $"{Path(node)}/{a.Key}={a.Value}"));
        }

        foreach (var unit in project.Root.Descendants().Where(dalisaved.ContainsKey))
        {
            lines.Add($"DALI {Path(unit)} {dalisaved[unit].ToJsonString()}");
        }

        Directory.CreateDirectory(Folder(project.Name));
        File.WriteAllLines(DbFile(project.Name), lines);
    }

    /// <summary>The project in its file, under the file's name, not loaded; its OIDs stay, and new ones follow them.</summary>
    private Project ReadProject(string name)
    {
        var file = DbFile(name);
        var project = new Project(name, new Node("Project", NewOid()), new Node("Installation", NewOid())) { Saved = File.GetLastWriteTime(file) };
        foreach (var line in File.ReadLines(file))
        {
            if (line.StartsWith("DALI "))
            {
                var fields = line.Split(' ', 3);
                dalisaved[NodeAt(project, fields[1])] = System.Text.Json.Nodes.JsonNode.Parse(fields[2]).AsObject();
                continue;
            }

            var equals = line.IndexOf('=');
            if (equals < 0) continue;
            var slash = line.LastIndexOf('/', equals);
            if (slash < 0) continue;
            NodeAt(project, line[..slash]).Set(line[(slash + 1)..equals], line[(equals + 1)..]);
        }

        Name(project.Root, name);
        foreach (var node in project.Root.Descendants().Concat(project.Installation.Descendants()))
        {
            if (int.TryParse(node.Oid, out var oid) && oid > nextoid) nextoid = oid;
        }

        return project;
    }

    /// <summary>The element at a path as Path prints it ("Project/Network[2]/Interface"), made with the ones before it.</summary>
    private Node NodeAt(Project project, string path)
    {
        var steps = path.Split('/');
        var node = steps[0] == "Installation" ? project.Installation : project.Root;
        foreach (var step in steps.Skip(1))
        {
            var (element, index) = Step(step);
            var position = index == null ? 1 : int.Parse(index);
            var same = node.Children.Where(c => c.Name == element).ToList();
            while (same.Count < position) same.Add(node.Add(new Node(element, NewOid())));
            node = same[position - 1];
        }

        return node;
    }

    #endregion

    #region GET and SET on C-Gate, networks and groups

    private List<(int, string)> Get(string target, string parameter)
    {
        if (target.Equals("cgate", StringComparison.OrdinalIgnoreCase) || target.Equals("vm", StringComparison.OrdinalIgnoreCase))
        {
            // The version is a fixed string here, where the real server reports its own build. The
            // memory figures come from this process's .NET garbage collector rather than a Java
            // heap.
            string value = (target.ToLowerInvariant() + " " + parameter.ToLowerInvariant()) switch
            {
                "cgate version" => "v3.4.0 (build 1)",
                "cgate memoryused" => GC.GetTotalMemory(false).ToString(),
                "cgate memorymaximum" => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes.ToString(),
                // The stand-in runs on .NET, not Java: it names the runtime it runs on.
                "vm java.version" => Environment.Version.ToString(),
                _ => throw NotFound($"{target} {parameter}"),
            };
            return One(300, $"{target}: {parameter}={value}");
        }

        if (IsUnitAddress(target)) return GetUnit(target, parameter);

        var parts = target.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 3 && int.TryParse(parts[^3], out _))
        {
            var (_, network, application, group) = GroupAddress(target);
            if (!parameter.Equals("level", StringComparison.OrdinalIgnoreCase)) throw NotFound($"{target} {parameter}");
            return One(300, $"{target}: {parameter}={levels.GetValueOrDefault((network, application, group))}");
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
        if (IsUnitAddress(target)) return SetUnit(target, Arg(t, 2), Rest(t, 3));

        var (project, network, application, group) = GroupAddress(target);
        var value = t.Length > 3 && Arg(t, 2).Equals("level", StringComparison.OrdinalIgnoreCase) ? t[3] : Arg(t, 2);
        SetLevel(project, network, application, group, ParseLevel(value.Replace("level=", string.Empty, StringComparison.OrdinalIgnoreCase)), 0, events);
        return One(200, "OK: " + target);
    }

    private static int ParseLevel(string text)
    {
        var value = text.ToLowerInvariant() switch
        {
            "on" => 255,
            "off" => 0,
            var s when s.EndsWith('%') => (int)Math.Round(double.Parse(s.TrimEnd('%'), CultureInfo.InvariantCulture) * 255 / 100),
            var s => int.Parse(s),
        };
        if (value is < 0 or > 255) throw new CGateError(400, "Syntax error: level out of range.");
        return value;
    }

    /// <summary>
    /// Sets a group level: a 730 event on the event port and a status-change line that names the application by its
    /// type (lighting for 48 to 127, trigger, enable, or the type's name with "set").
    /// </summary>
    private void SetLevel(Project project, int network, int application, int group, int level, int ramptime, List<(bool, string)> events)
    {
        // The level is only kept in this process's memory and announced as events. Unlike the real
        // server, no command goes out on a C-Bus network. The levels are keyed by network alone,
        // so a later GET reads back exactly what was set, even after the project that set it is
        // closed.
        levels[(network, application, group)] = level;
        var address = $"//{project.Name}/{network}/{application}/{group}";
        var oid = GroupNode(project, network, application, group)?.Oid ?? "0";
        var time = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss.fff");
        events.Add((false, $"{time} 730 {address} {oid} new level={level} sourceunit=0 ramptime={ramptime}"));
        var type = ApplicationType(application);
        var change = type switch
        {
            "lighting" when ramptime == 0 && level is 0 or 255 => (level == 0 ? "off" : "on") + $" {address}",
            "lighting" => $"ramp {address} {level} {ramptime}",
            "trigger" => $"event {address} {level}",
            _ => $"set {address} {level}",
        };
        events.Add((true, $"{type} {change} #sourceunit=0 OID={oid}"));
    }

    /// <summary>The word status-change lines use for an application (the program's log processors key on it).</summary>
    private static string ApplicationType(int application) => application switch
    {
        >= 48 and <= 127 => "lighting",
        172 => "aircon",
        173 => "shortmessage",
        192 => "mediatransport",
        202 => "trigger",
        203 => "enable",
        205 => "audio",
        206 => "ereport",
        208 => "security",
        223 => "clock",
        224 => "telephony",
        228 => "measurement",
        25 => "temperature",
        _ => "application",
    };

    private static Node GroupNode(Project project, int network, int application, int group) =>
        FindNetwork(project, network)?.Children.FirstOrDefault(a => a.Name == "Application" && a.Get("Address") == application.ToString())
            ?.Children.FirstOrDefault(g => g.Name == "Group" && g.Get("Address") == group.ToString());

    #endregion

    #region Project database

    private string NewOid() => (++nextoid).ToString();

    /// <summary>
    /// A path as C-Gate prints it: from the top element ("Project/Network[1]/Unit[2]"), or from the element a query
    /// named by OID or by C-Bus address, as it was named ("!1234/NACObject[1]", "254/p/5/UnitType"). Elements that
    /// stand once print without an index.
    /// </summary>
    private static string Path(Node node, Node anchor = null, string anchortext = null)
    {
        if (node == anchor) return anchortext;
        if (node.Parent == null) return node.Name;
        var step = SingleElements.Contains(node.Name)
            ? node.Name
            : $"{node.Name}[{node.Parent.Children.Where(c => c.Name == node.Name).ToList().IndexOf(node) + 1}]";
        return $"{Path(node.Parent, anchor, anchortext)}/{step}";
    }

    /// <summary>
    /// What a database path names: nodes, the attribute when the last step names one, and the element the path
    /// started from when it named one by OID or C-Bus address (answers print from there).
    /// </summary>
    private sealed record Target(Project Project, List<Node> Nodes, string Attribute, Node Anchor, string AnchorText)
    {
        public string PathOf(Node node) => Path(node, Anchor, AnchorText);
    }

    /// <summary>
    /// "//P/Project/Network[Address=254]/Unit[*]/TagName", "//P/Installation/InstallationDetail/Owner",
    /// "//P/!oid/TagName", "!oid/*", "Project/Address" (current project) or a C-Bus address: "254/56/1/TagName"
    /// (network/application/group/level) or "254/p/3" (a unit). The last step names an attribute when no child
    /// element has that name; "[Name=]" matches an element without a Name.
    /// </summary>
    private Target Resolve(string text)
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
        string anchortext = null;
        var anchorstep = -1;
        if (steps.Count > 0 && int.TryParse(steps[0], out _))
        {
            string[] names = steps.Count > 2 && steps[1].Equals("p", StringComparison.OrdinalIgnoreCase)
                ? ["Network", null, "Unit"]
                : ["Network", "Application", "Group", "Level"];
            var mapped = new List<string> { "Project" };
            var level = 0;
            for (; level < steps.Count && level < names.Length && (names[level] == null || int.TryParse(steps[level], out _)); level++)
            {
                if (names[level] != null) mapped.Add($"{names[level]}[Address={steps[level]}]");
            }

            anchortext = string.Join('/', steps.Take(level));
            anchorstep = mapped.Count - 1;
            steps = mapped.Concat(steps.Skip(level)).ToList();
        }

        if (steps.Count == 0) throw NotFound(text);
        List<Node> nodes;
        Node anchor = null;
        if (steps[0].StartsWith('!'))
        {
            var oid = steps[0][1..];
            anchor = project.Root.Descendants().Concat(project.Installation.Descendants()).FirstOrDefault(n => n.Oid == oid) ?? throw NotFound(text);
            anchortext = steps[0];
            nodes = [anchor];
        }
        else if (Step(steps[0]).name.Equals("Project", StringComparison.OrdinalIgnoreCase))
        {
            nodes = [project.Root];
        }
        else if (Step(steps[0]).name.Equals("Installation", StringComparison.OrdinalIgnoreCase))
        {
            nodes = [project.Installation];
        }
        else
        {
            throw NotFound(text);
        }

        for (var i = 1; i < steps.Count; i++)
        {
            var (name, predicate) = Step(steps[i]);
            if (name == "*" && i == steps.Count - 1) break;
            var children = nodes.SelectMany(n => n.Children.Where(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                .Where((c, index) => Matches(c, index, predicate))).ToList();
            if (children.Count == 0 && i == steps.Count - 1 && predicate == null)
            {
                return new Target(project, nodes, name, anchor, anchortext);
            }

            nodes = children;
            if (i == anchorstep)
            {
                if (nodes.Count != 1) throw NotFound(text);
                anchor = nodes[0];
            }
        }

        return new Target(project, nodes, null, anchor, anchortext);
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
        return string.Equals(node.Get(attribute) ?? string.Empty, value, StringComparison.OrdinalIgnoreCase);
    }

    private List<(int, string)> DbGet(string text)
    {
        var target = Resolve(text);
        var lines = new List<(int, string)>();
        foreach (var node in target.Nodes)
        {
            if (target.Attribute != null)
            {
                var attribute = node.Attributes.FirstOrDefault(a => a.Key.Equals(target.Attribute, StringComparison.OrdinalIgnoreCase));
                if (attribute.Key != null) lines.Add((342, $"{target.PathOf(node)}/{attribute.Key}={attribute.Value}"));
            }
            else
            {
                foreach (var descendant in node.Descendants())
                {
                    var path = target.PathOf(descendant);
                    lines.AddRange(descendant.OrderedAttributes().Select(a => (342, $"{path}/{a.Key}={a.Value}")));
                }
            }
        }

        if (lines.Count == 0) throw NotFound(text);
        return lines;
    }

    private List<(int, string)> DbSet(string path, string value)
    {
        var target = Resolve(path);
        if (target.Attribute == null || target.Nodes.Count == 0) throw NotFound(path);
        foreach (var node in target.Nodes)
        {
            node.Set(target.Attribute, value);
            if (node.Name == "Unit" && target.Attribute.Equals("UnitType", StringComparison.OrdinalIgnoreCase)) SetUnitPp(node, value);
        }

        return One(200, "OK.");
    }

    /// <summary>DBADD parent Element, DBADDSAFE parent Element [address tag…]: the new element's OID.</summary>
    private List<(int, string)> DbAdd(string[] t, bool safe)
    {
        var parent = Resolve(Arg(t, 1));
        if (parent.Nodes.Count != 1 || parent.Attribute != null) throw NotFound(t[1]);
        var element = Arg(t, 2);
        var existing = parent.Nodes[0].Children.FirstOrDefault(c => c.Name.Equals(element, StringComparison.OrdinalIgnoreCase));
        if (safe && existing != null && SingleElements.Contains(element)) return One(301, $"{Path(existing)} OID={existing.Oid}");
        if (existing != null && SingleElements.Contains(element)) throw new CGateError(405, $"{Path(existing)} already exists.");
        var node = parent.Nodes[0].Add(new Node(element, NewOid()));
        if (t.Length > 3)
        {
            node.Set("Address", t[3]);
            node.Set("TagName", Rest(t, 4));
        }

        return One(301, $"{Path(node)} OID={node.Oid}");
    }

    /// <summary>DBCOPYSAFE source destinationparent [address tag…]: a copy with new OIDs, at the address and tag given.</summary>
    private List<(int, string)> DbCopy(string[] t)
    {
        var source = Resolve(Arg(t, 1));
        var destination = Resolve(Arg(t, 2));
        if (source.Nodes.Count != 1 || source.Attribute != null) throw NotFound(t[1]);
        if (destination.Nodes.Count != 1 || destination.Attribute != null) throw NotFound(t[2]);
        var copy = destination.Nodes[0].Add(source.Nodes[0].Copy(NewOid));
        if (t.Length > 3)
        {
            copy.Set("Address", t[3]);
            copy.Set("TagName", Rest(t, 4));
        }

        return One(200, $"{Path(copy)} OID={copy.Oid}");
    }

    private List<(int, string)> DbDelete(string path)
    {
        var target = Resolve(path);
        if (target.Nodes.Count == 0) throw NotFound(path);
        foreach (var node in target.Nodes)
        {
            if (target.Attribute != null)
            {
                if (node.Get(target.Attribute) == null) throw NotFound(path);
                node.Attributes.RemoveAll(a => a.Key.Equals(target.Attribute, StringComparison.OrdinalIgnoreCase));
            }
            else if (node.Parent != null)
            {
                node.Parent.Children.Remove(node);
            }
            else
            {
                throw new CGateError(401, $"Cannot delete {path}.");
            }
        }

        return One(200, "OK.");
    }

    private List<(int, string)> DbCreateNet(string[] t)
    {
        var project = Current();
        var address = int.Parse(Arg(t, 1));
        if (address is < 0 or > 255) throw new CGateError(400, "Syntax error: network address out of range.");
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

    /// <summary>A unit as "net/p/unit" or one database element by path (DBGETJSON, CONVERTUNIT).</summary>
    private Node JsonTarget(string text)
    {
        var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 3 && parts[^2].Equals("p", StringComparison.OrdinalIgnoreCase)) return Unit(text);
        var target = Resolve(text);
        return target.Attribute == null && target.Nodes.Count == 1 ? target.Nodes[0] : throw NotFound(text);
    }

    #endregion

    private sealed class Project(string name, Node root, Node installation)
    {
        public string Name { get; set; } = name;
        public Node Root { get; } = root;
        public Node Installation { get; } = installation;
        public bool Loaded { get; set; }
        public bool Started { get; set; }
        public DateTime Saved { get; set; } = DateTime.Now;
        public string Conversion { get; set; } = "SQL";
        public HashSet<int> OpenNetworks { get; } = new();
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

        public IEnumerable<KeyValuePair<string, string>> OrderedAttributes() =>
            Attributes.OrderBy(a =>
            {
                var rank = Array.FindIndex(AttributeOrder, o => o.Equals(a.Key, StringComparison.OrdinalIgnoreCase));
                return rank < 0 ? AttributeOrder.Length : rank;
            });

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
