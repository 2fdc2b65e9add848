// Stand-in for the C-Gate server (see Program.cs): DALI. A DALI gateway is a unit of type SYS_DAL2; on the live network
// it has two lines (A and B) of DALI devices (AddLiveDaliDevices), its own settings (the "extParams" proxy) and the
// object ids it has given the devices, keyed by short address. A session holds a JSON tree: "catalog" is the project
// side (devices added from the DALI library, their channels and settings), "cdg" the network side, which EXTRACT reads
// from the gateway and DEPLOY writes back; SAVE keeps a session's project side with the project's gateway unit and LOAD
// brings it back. GET, MULTIGET and SET read and write the tree (DaliPath.cs); the func: calls and the line commands
// (REASSIGN_ONE, SWAP_TWO, REPLACE_BAD, RECALL_*, WINK_*, ...) act on it and on the live devices. The DALI library
// (CATALOG LIST) is this stand-in's own short list of device types.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CGateStandIn;

public sealed partial class CGateStandInServer
{
    /// <summary>The device types a live DALI device may have (as the program names them).</summary>
    private static readonly string[] DaliTypes = ["LAMP", "EMERGENCY", "LED", "COLOUR_CONTROL", "DALI_DEVICE_TYPE_RELAY", "DALI_DEVICE_TYPE_ACTUATOR"];

    /// <summary>The DALI library: name, description and each channel's feature types.</summary>
    private static readonly (string Name, string Description, string[][] Channels)[] DaliLibrary =
    [
        ("DALI_ECG_GENERIC", "DALI control gear of any type", [[]]),
        ("DALI_ECG_DT6", "LED driver (device type 6)", [["P207_DT6"]]),
        ("DALI_ECG_DT8", "Colour control gear (device type 8)", [["P209_DT8"]]),
        ("DALI_ECG_DT1-GENERIC", "Emergency control gear (device type 1)", [["P202_DT1"]]),
        ("DALI_ECG_DT1-A", "Emergency control gear, switched maintained dimmable", [["P202_DT1-A"]]),
        ("DALI_ECG_GENERIC_x2", "Two channel DALI control gear", [[], []]),
        ("DALI_ECG_DT6_x2", "Two channel LED driver", [["P207_DT6"], ["P207_DT6"]]),
    ];

    /// <summary>The parameters a device keeps that DEPLOY and copyEcgParams write.</summary>
    private static readonly string[] DaliWritable = ["commonParams102", "scene", "ledParams207", "emergencyParams202"];

    /// <summary>What a device reports that transferEcgParams copies to a project channel.</summary>
    private static readonly string[] DaliReported =
        ["deviceTypes", "unmatchedDeviceTypes", "emergencySubType", "commonReadOnlyParams102", "commonParams102", "scene", "ledParams207", "emergencyParams202", "emergencyStatus202", "gtinSerial"];

    private readonly Dictionary<string, DaliSession> sessions = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<LiveDali> dalidevices = new();
    private readonly Dictionary<(int network, int unit), JsonObject> daligateways = new();
    /// <summary>The project side (catalog) of a gateway's session, as SESSION SAVE left it, by the project's gateway unit.</summary>
    private readonly Dictionary<Node, JsonObject> dalisaved = new();

    /// <summary>
    /// Puts DALI devices on gateway lines, before or after Start(). One device a line:
    /// "&lt;network&gt; &lt;gateway unit&gt; &lt;A|B&gt; &lt;short address&gt; &lt;device type&gt; [missing]", e.g. "254 10 A 3 LED";
    /// the type is LAMP, EMERGENCY, LED, COLOUR_CONTROL, DALI_DEVICE_TYPE_RELAY or DALI_DEVICE_TYPE_ACTUATOR. A missing
    /// device is one the gateway knows but that no longer answers; two devices at one address conflict. Blank lines
    /// and lines starting with # are skipped. A gateway (SYS_DAL2) is put on the live network at that unit address
    /// if none is there.
    /// </summary>
    public void AddLiveDaliDevices(string text)
    {
        var devices = new List<LiveDali>();
        var number = 0;
        foreach (var raw in text.Split('\n'))
        {
            number++;
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length is < 5 or > 6 || !int.TryParse(f[0], out var network) || !int.TryParse(f[1], out var unit) || network is < 0 or > 255 || unit is < 0 or > 255
                || f[2].ToUpperInvariant() is not ("A" or "B") || !int.TryParse(f[3], out var address) || address is < 0 or > 63
                || !DaliTypes.Contains(f[4].ToUpperInvariant()) || f.Length == 6 && !f[5].Equals("missing", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"DALI device line {number}: expected '<network> <gateway unit> <A|B> <short address 0-63> <{string.Join('|', DaliTypes)}> [missing]', got '{line}'.");
            }

            devices.Add(new LiveDali(network, unit, f[2].ToUpperInvariant() == "A" ? 0 : 1, address, f[4].ToUpperInvariant(), f.Length == 6));
        }

        lock (gate)
        {
            foreach (var (network, unit) in devices.Select(d => (d.Network, d.Unit)).Distinct())
            {
                var units = live.Where(u => u.Network == network && u.Address == unit).ToList();
                if (units.Any(u => u.UnitType != "SYS_DAL2")) throw new ArgumentException($"DALI devices: unit {unit} on network {network} is not a DALI gateway.");
                if (units.Count > 0) continue;
                var entry = CatalogEntry("SYS_DAL2", null);
                var serial = $"{network:000}{unit:000}.0001";
                live.Add(new LiveUnit(network, unit, entry.UnitType, entry.CatalogNumber, serial, entry.Firmware, PpDefaults(entry.UnitType, serial, live: true)));
            }

            dalidevices.AddRange(devices);
        }
    }

    #region DALI

    private List<(int, string)> DaliCommand(string sub, string[] t, Context context)
    {
        var third = t.Length > 2 ? t[2].ToUpperInvariant() : string.Empty;
        if (sub == "CATALOG")
        {
            // RELOAD changes nothing in this stub and only answers OK, rather than reloading the
            // library as the command asks: the library is the fixed DaliLibrary array, which
            // CATALOG LIST always returns as it stands.
            if (third == "RELOAD") return One(200, "OK: CATALOG RELOAD");
            if (third != "LIST") throw new CGateError(400, $"Syntax error: unknown DALI CATALOG command {third}.");
            var entries = DaliLibrary.Select(e => (130, new JsonObject
            {
                ["name"] = e.Name,
                ["description"] = e.Description,
                ["author"] = "C-Gate stand-in",
                ["channelsFeatureTypes"] = new JsonArray(e.Channels.Select(c => (JsonNode)new JsonArray(c.Select(f => (JsonNode)f).ToArray())).ToArray()),
            }.ToJsonString())).ToList();
            entries.Add((200, "OK."));
            return entries;
        }

        if (sub == "GATEWAY") return DaliGatewayCommand(third, t);
        if (sub == "SESSION") return DaliSessionCommand(third, t, context);
        return DaliLineCommand(sub, t);
    }

    private List<(int, string)> DaliGatewayCommand(string third, string[] t)
    {
        if (third == "SAVE_TO_NVM")
        {
            var address = t.Skip(3).FirstOrDefault(a => a.Contains('/')) ?? throw new CGateError(400, "Syntax error: gateway address expected.");
            DaliLiveGateway(address);
            // Saving to non-volatile memory only marks the live unit as programmed in this stub;
            // the gateway's settings already sit in daligateways and are not written anywhere
            // else.
            LiveUnitAt(address).Programmed = true;
            return One(320, "ResponseStatus=SUCCESS");
        }

        // LIST [//project]; DEVICE_ID_LIST and NAC_SUMMARY_LIST network [//project].
        var listing = third == "LIST";
        if (!listing && third is not ("DEVICE_ID_LIST" or "NAC_SUMMARY_LIST")) throw new CGateError(400, $"Syntax error: unknown DALI GATEWAY command {third}.");
        var projectarg = t.Length > (listing ? 3 : 4) ? t[listing ? 3 : 4] : null;
        var project = Find(projectarg?.TrimStart('/') ?? current);
        var gateways = Gateways(project).Where(g => listing || g.network == int.Parse(Arg(t, 3).Split('/', StringSplitOptions.RemoveEmptyEntries)[^1])).ToList();
        if (gateways.Count == 0) return One(450, "No DALI gateways.");
        var lines = new List<(int, string)>();
        foreach (var (network, unit) in gateways)
        {
            var saved = dalisaved.GetValueOrDefault(unit);
            switch (third)
            {
                case "LIST":
                    lines.Add((130, new JsonObject
                    {
                        ["name"] = unit.Get("TagName"),
                        ["oid"] = unit.Oid,
                        ["unitAddress"] = int.Parse(unit.Get("Address")),
                        ["networkNumber"] = network,
                        ["hasSession"] = sessions.Values.Any(s => s.Unit == unit),
                        ["lines"] = new JsonArray(Enumerable.Range(0, 2).Select(l => DaliValue(saved, $"line[{l + 1}]/dbParams/lineName/value")).ToArray()),
                    }.ToJsonString()));
                    break;
                case "DEVICE_ID_LIST":
                    // One bare id a line: the device id set on the gateway, if any.
                    if (DaliValue(saved, "extParams/proxy/deviceID/id") is JsonValue id && id.TryGetValue<int>(out var deviceid)) lines.Add((130, deviceid.ToString()));
                    break;
                default:
                    lines.Add((130, new JsonObject
                    {
                        ["gatewayName"] = unit.Get("TagName"),
                        ["gatewayUnitOid"] = unit.Oid,
                        ["gatewayUnitAddress"] = int.Parse(unit.Get("Address")),
                        ["lines"] = new JsonArray(Enumerable.Range(0, 2).Select(l => (JsonNode)new JsonObject
                        {
                            ["lineName"] = DaliValue(saved, $"line[{l + 1}]/dbParams/lineName/value") ?? $"Line {(l == 0 ? 'A' : 'B')}",
                            ["channels"] = new JsonArray((saved == null ? new List<DaliHit>() : DaliSelect(saved, DaliSteps($"line[{l + 1}]/device[*]/channels[*]"), true))
                                .Select(h => h.Value).Where(c => DaliTypesOf(c?["daliEcg"]).Contains("EMERGENCY"))
                                .Select(c => (JsonNode)new JsonObject
                                {
                                    ["daliOid"] = c["daliOid"]?.DeepClone(),
                                    ["emergencyName"] = c["dbParams"]?["PARAM_COMMON_NAME"]?["value"]?.DeepClone(),
                                    ["nacGroupAddress"] = c["dbParams"]?["PARAM_NAC_GROUP_ADDRESS"]?["value"]?.ToString(),
                                    ["nacMode"] = c["dbParams"]?["PARAM_NAC_MODE"]?["value"]?.ToString(),
                                    ["nacLightSourceLife"] = c["dbParams"]?["PARAM_NAC_LIGHT_SOURCE_LIFE"]?["value"]?.ToString(),
                                }).ToArray()),
                        }).ToArray()),
                    }.ToJsonString()));
                    break;
            }
        }

        lines.Add((200, "OK."));
        return lines;
    }

    private List<(int, string)> DaliSessionCommand(string third, string[] t, Context context)
    {
        var id = t.Length > 3 ? t[3] : null;
        switch (third)
        {
            case "NEW":
                if (id == null || sessions.ContainsKey(id)) throw new CGateError(405, "Session exists or no session name given.");
                sessions[id] = new DaliSession { Tree = DaliTree() };
                return One(200, "OK: SESSION NEW " + id);
            case "LIST":
                if (sessions.Count == 0) return One(450, "No DALI sessions.");
                var list = sessions.Keys.Select(k => (130, new JsonObject { ["sessionId"] = k }.ToJsonString())).ToList();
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
                {
                    session.Unit = Gateway(Arg(t, 4));
                    if (!dalisaved.TryGetValue(session.Unit, out var saved)) return One(501, $"Nothing saved for {t[4]}.");
                    session.Tree["catalog"] = saved.DeepClone();
                    return One(200, "OK: SESSION LOAD " + id);
                }
            case "SAVE":
                session.Unit = Gateway(Arg(t, 4));
                dalisaved[session.Unit] = (JsonObject)session.Tree["catalog"].DeepClone();
                return One(200, "OK: SESSION SAVE " + id);
            case "EXTRACT":
                {
                    session.Unit = Gateway(Arg(t, 4));
                    var gateway = DaliLiveGateway(t[4]);
                    var line = DaliLineArg(Arg(t, 5), true);
                    var type = Arg(t, 6).ToUpperInvariant();
                    int? address = t.Length > 7 ? DaliAddressArg(t[7]) : null;
                    var name = line < 0 ? "lines A and B" : $"line {(line == 0 ? 'A' : 'B')}";
                    // The search asks each short address of each line in turn: one step delay an address.
                    context.Stream =
                    [
                        new StreamLine(120, $"progress: Searching {name} for DALI devices, plan: Search"),
                        new StreamLine(120, $"progress: Searched {name}, plan: SearchCompleted", () => DaliExtract(session, gateway, line, type, address, devices: true), (address == null ? 64 : 1) * (line < 0 ? 2 : 1)),
                        new StreamLine(120, $"progress: Reading the gateway parameters, plan: CdgParam", () => DaliExtract(session, gateway, line, type, address, devices: false)),
                        new StreamLine(200, "OK: SESSION EXTRACT " + id),
                    ];
                    return [];
                }
            case "DEPLOY":
                {
                    session.Unit = Gateway(Arg(t, 4));
                    var gateway = DaliLiveGateway(t[4]);
                    var line = DaliLineArg(Arg(t, 5), true);
                    var type = Arg(t, 6).ToUpperInvariant();
                    var addresses = t.Length > 7 ? t[7].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(DaliAddressArg).ToList() : null;
                    DaliDeploy(session, gateway, line, type, addresses);
                    LiveUnitAt(t[4]).Programmed = true;
                    return One(200, "OK: SESSION DEPLOY " + id);
                }
            case "SET":
                DaliSet(session.Tree, Arg(t, 4), t.Length == 6 ? t[5] : Rest(t, 5));
                DaliSyncObjects(session.Tree);
                return One(200, "OK: SESSION SET " + id);
            case "GET":
                {
                    var (path, value) = DaliGet(session, Arg(t, 4));
                    DaliSyncObjects(session.Tree);
                    return [(120, path), (120, value), (200, "OK.")];
                }
            case "MULTIGET":
                {
                    var lines = DaliSelect(session.Tree, DaliSteps(Arg(t, 4)), true).Select(h => (120, h.Value?.ToJsonString() ?? "null")).ToList();
                    lines.Add((200, "OK."));
                    return lines;
                }
            case "CATALOG_DEVICE_ADD":
                return DaliCatalogAdd(session, Arg(t, 4), DaliLineArg(Arg(t, 5), false));
            case "CATALOG_DEVICE_REMOVE":
                {
                    var oid = Arg(t, 4);
                    var hit = DaliSelect(session.Tree, DaliSteps("catalog/line[*]/device[*]"), true).FirstOrDefault(h => h.Value?["OID"]?.ToString() == oid) ?? throw NotFound(oid);
                    ((JsonArray)hit.Holder).RemoveAt(hit.Index);
                    return One(200, "OK: SESSION CATALOG_DEVICE_REMOVE " + oid);
                }
        }

        throw new CGateError(400, $"Syntax error: unknown DALI SESSION command {third}.");
    }

    /// <summary>CATALOG_DEVICE_ADD: a device of a library type on a project line, each channel with the lowest free object id.</summary>
    private static List<(int, string)> DaliCatalogAdd(DaliSession session, string type, int line)
    {
        var entry = DaliLibrary.FirstOrDefault(e => e.Name.Equals(type, StringComparison.OrdinalIgnoreCase));
        if (entry.Name == null) throw NotFound(type);
        var devices = (JsonArray)session.Tree["catalog"]["line"][line]["device"];
        var used = devices.SelectMany(d => d?["channels"] as JsonArray ?? []).Select(c => DaliInt(c?["daliOid"])).ToHashSet();
        var free = Enumerable.Range(0, 64).Where(o => !used.Contains(o)).Take(entry.Channels.Length).ToList();
        if (free.Count < entry.Channels.Length) throw new CGateError(502, $"Cannot add {entry.Name}: insufficient free OIDs on line {(line == 0 ? 'A' : 'B')}.");
        var channels = entry.Channels.Select((features, i) => new JsonObject
        {
            ["OID"] = Guid.NewGuid().ToString(),
            ["schema"] = new JsonObject
            {
                ["name"] = entry.Channels.Length == 1 ? entry.Name : $"{entry.Name}_ch{i + 1}",
                ["desc"] = entry.Description,
                ["types"] = new JsonArray(features.Select(f => (JsonNode)f).ToArray()),
            },
            ["daliOid"] = free[i],
            ["shortAddress"] = -1,
            ["reconciled"] = false,
            ["unallocated"] = false,
            ["dbParams"] = new JsonObject(),
            ["daliEcg"] = new JsonObject(),
        }).ToList();
        var device = new JsonObject
        {
            ["OID"] = Guid.NewGuid().ToString(),
            ["schema"] = new JsonObject { ["name"] = entry.Name, ["desc"] = entry.Description },
            ["lineId"] = line,
            ["channelCount"] = channels.Count,
            ["channels"] = new JsonArray(channels.Select(c => (JsonNode)c).ToArray()),
            ["dbParams"] = new JsonObject(),
        };
        devices.Add(device);
        return [(120, $"created: {device["OID"]} with daliOIDs: [{string.Join(',', channels.Select(c => c["OID"]))}]"), (200, "OK.")];
    }

    /// <summary>Line commands: the gateway is the first address argument, the line and its own arguments follow it.</summary>
    private List<(int, string)> DaliLineCommand(string command, string[] t)
    {
        var at = Array.FindIndex(t, 2, a => a.Contains('/'));
        if (at < 0) throw new CGateError(400, "Syntax error: gateway address expected.");
        var (network, unit) = DaliLiveGateway(t[at]);
        var args = t.Skip(at + 1).ToArray();
        var line = DaliLineArg(Arg(args, 0), true);
        var lines = line < 0 ? new[] { 0, 1 } : new[] { line };
        var proxy = DaliGatewayProxy((network, unit));
        List<LiveDali> At(int address, bool answering = true) =>
            dalidevices.Where(d => d.Network == network && d.Unit == unit && lines.Contains(d.Line) && d.Address == address && !(answering && d.Missing)).ToList();
        LiveDali One1(string text)
        {
            var address = DaliAddressArg(text);
            var devices = At(address);
            if (devices.Count == 0) throw NotFound($"DALI device {address} on line {(line == 0 ? 'A' : 'B')} of {t[at]}");
            if (devices.Count > 1) throw new CGateError(409, $"Conflicting DALI devices at {address} on {t[at]}.");
            return devices[0];
        }

        switch (command)
        {
            case "REASSIGN_ONE":
                {
                    var device = One1(Arg(args, 1));
                    var to = int.Parse(Arg(args, 2));
                    if (to is not (>= 0 and <= 63 or 255)) throw new CGateError(400, $"Syntax error: short address {to}.");
                    if (to != 255 && At(to, false).Count > 0) throw new CGateError(405, $"Short address {to} is in use.");
                    DaliMoveObject(DaliMap(proxy, device.Line), device.Address, to);
                    device.Address = to;
                    break;
                }
            case "SWAP_TWO":
                {
                    LiveDali a = One1(Arg(args, 1)), b = One1(Arg(args, 2));
                    DaliSwapObjects(DaliMap(proxy, a.Line), a.Address, b.Address);
                    (a.Address, b.Address) = (b.Address, a.Address);
                    break;
                }
            case "REPLACE_BAD":
                {
                    var bad = DaliAddressArg(Arg(args, 1));
                    var good = One1(Arg(args, 2));
                    var gone = At(bad, false).Where(d => d.Missing).ToList();
                    if (gone.Count == 0) throw NotFound($"missing DALI device {bad} on {t[at]}");
                    gone.ForEach(d => dalidevices.Remove(d));
                    DaliMap(proxy, good.Line).Remove(good.Address.ToString());
                    good.Address = bad;
                    break;
                }
            case "FACTORY_RESET":
                {
                    var device = One1(Arg(args, 1));
                    device.Params = DaliParams(device.Type, device.Serial);
                    break;
                }
            case "RECALL_MAX":
            case "RECALL_MIN":
            case "RECALL_OFF":
            case "RECALL_MAX_MANY":
            case "RECALL_OFF_MANY":
                {
                    foreach (var device in DaliTargets(network, unit, lines, Arg(args, 1), command.EndsWith("_MANY"), t[at]))
                    {
                        device.Level = command.StartsWith("RECALL_MAX") ? DaliInt(device.Params["commonParams102"]?["maximumLevel"]) ?? 254
                            : command == "RECALL_MIN" ? DaliInt(device.Params["commonParams102"]?["minimumLevel"]) ?? 1 : 0;
                    }

                    break;
                }
            case "WINK_ECG_ON":
                // line [address] timeout: without an address every device on the line winks.
                foreach (var device in args.Length > 2 ? new List<LiveDali> { One1(args[1]) } : dalidevices.Where(d => d.Network == network && d.Unit == unit && lines.Contains(d.Line) && !d.Missing).ToList())
                {
                    device.Winking = true;
                }

                break;
            case "WINK_ECG_OFF":
                dalidevices.Where(d => d.Network == network && d.Unit == unit && lines.Contains(d.Line)).ToList().ForEach(d => d.Winking = false);
                break;
            case "REMOVE_MANY":
                // The gateway forgets the devices at these addresses that no longer answer, and their object ids.
                foreach (var address in DaliMask(Arg(args, 1)))
                {
                    dalidevices.RemoveAll(d => d.Network == network && d.Unit == unit && lines.Contains(d.Line) && d.Address == address && d.Missing);
                    foreach (var l in lines) DaliMap(proxy, l).Remove(address.ToString());
                }

                break;
            case "KNOWN":
            case "BROKEN":
            case "MISSING":
            case "CONFLICTING":
            case "ADDRESS_UNKNOWN":
                // These five commands take their arguments unchecked in this stub and change
                // nothing; they only fall through to the same success answer as the commands
                // above.
                break;
            default:
                throw new CGateError(400, $"Syntax error: unknown DALI command {command}.");
        }

        return One(320, "ResponseStatus=SUCCESS");
    }

    /// <summary>The devices a recall reaches: a short address (0-63), a group (64-79) or all (80); _MANY takes a mask.</summary>
    private List<LiveDali> DaliTargets(int network, int unit, int[] lines, string selected, bool mask, string gateway)
    {
        var online = dalidevices.Where(d => d.Network == network && d.Unit == unit && lines.Contains(d.Line) && !d.Missing).ToList();
        if (mask)
        {
            var addresses = DaliMask(selected);
            var absent = addresses.FirstOrDefault(a => online.All(d => d.Address != a), -1);
            if (absent >= 0) throw NotFound($"DALI device {absent} on {gateway}");
            return online.Where(d => addresses.Contains(d.Address)).ToList();
        }

        var target = int.Parse(selected);
        if (target == 80) return online;
        if (target is >= 64 and < 80) return online.Where(d => ((DaliInt(d.Params["commonParams102"]?["groupMembershipBitmask16"]) ?? 0) & (1 << (target - 64))) != 0).ToList();
        var devices = online.Where(d => d.Address == target).ToList();
        return devices.Count > 0 ? devices : throw NotFound($"DALI device {target} on {gateway}");
    }

    /// <summary>A 64-bit address mask in 16 hex digits, byte k (from the left) holding addresses 8k to 8k+7.</summary>
    private static List<int> DaliMask(string hex)
    {
        if (hex.Length != 16 || !ulong.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) throw new CGateError(400, $"Syntax error: address mask {hex}.");
        return Enumerable.Range(0, 64).Where(a => (Convert.ToInt32(hex.Substring(a / 8 * 2, 2), 16) & (1 << (a % 8))) != 0).ToList();
    }

    private static int DaliLineArg(string text, bool both)
    {
        var line = int.Parse(text);
        return line is 0 or 1 || both && line == -1 ? line : throw new CGateError(400, $"Syntax error: DALI line {text}.");
    }

    private static int DaliAddressArg(string text)
    {
        var address = int.Parse(text);
        return address is >= 0 and <= 63 ? address : throw new CGateError(400, $"Syntax error: short address {text}.");
    }

    /// <summary>The project's gateway unit at a DALI gateway address (the unit must be of type SYS_DAL2).</summary>
    private Node Gateway(string address)
    {
        var unit = address.Contains("/p/", StringComparison.OrdinalIgnoreCase) ? Unit(address) : throw NotFound(address);
        return IsGateway(unit) ? unit : throw NotFound(address);
    }

    /// <summary>A project gateway that answers on its open network.</summary>
    private (int network, int unit) DaliLiveGateway(string address)
    {
        Gateway(address);
        var unit = LiveUnitAt(address);
        return unit.UnitType == "SYS_DAL2" ? (unit.Network, unit.Address) : throw NotFound(address);
    }

    private static IEnumerable<(int network, Node unit)> Gateways(Project project) =>
        project.Root.Children.Where(n => n.Name == "Network")
            .SelectMany(n => n.Children.Where(IsGateway).Select(u => (int.Parse(n.Get("Address")), u)));

    private static bool IsGateway(Node unit) => unit.Name == "Unit" && unit.Get("UnitType") == "SYS_DAL2";

    #endregion

    #region Session tree

    private static JsonNode DaliValue(JsonObject tree, string path) =>
        tree == null ? null : DaliSelect(tree, DaliSteps(path), false).FirstOrDefault()?.Value?.DeepClone();

    /// <summary>A new session: both sides with two empty lines and gateway settings at their defaults.</summary>
    private static JsonObject DaliTree() => new()
    {
        ["catalog"] = new JsonObject
        {
            ["dbParams"] = new JsonObject(),
            ["extParams"] = new JsonObject { ["proxy"] = DaliProxy() },
            ["line"] = new JsonArray(DaliCatalogLine(), DaliCatalogLine()),
        },
        ["cdg"] = new JsonObject
        {
            ["extParams"] = new JsonObject { ["proxy"] = DaliProxy() },
            ["line"] = new JsonArray(DaliCdgLine(), DaliCdgLine()),
        },
    };

    private static JsonObject DaliCatalogLine() => new() { ["dbParams"] = new JsonObject(), ["device"] = new JsonArray() };

    private static JsonObject DaliCdgLine() => new() { ["ecg"] = new JsonArray(Enumerable.Range(0, 64).Select(a => (JsonNode)DaliUnknown(a)).ToArray()) };

    private static JsonObject DaliUnknown(int address) => new() { ["shortAddress"] = address, ["isKnown"] = false };

    /// <summary>
    /// A gateway's settings: C-Bus applications, its sixteen logic groups (no group), no network path for its error
    /// reports and measurements, and per line the object id of each
    /// short address, each object's settings and the scene triggers.
    /// </summary>
    private static JsonObject DaliProxy() => new()
    {
        ["configVersion"] = null,
        ["lightingApplications"] = new JsonObject { ["app1"] = 56, ["app2"] = 255, ["app3"] = 255, ["app4"] = 255 },
        ["logicGroups"] = new JsonArray(Enumerable.Range(0, 16).Select(_ => (JsonNode)new JsonObject
        {
            ["restoreToPreviousLevel"] = false, ["applicationIndex"] = 0, ["groupAddress"] = 255,
        }).ToArray()),
        ["networkPathErrorReportAndMeasurements"] = new JsonObject { ["path"] = new JsonArray(Enumerable.Repeat(255, 6).Select(n => (JsonNode)n).ToArray()) },
        ["logicGroupRestoreLevel"] = new JsonArray(Enumerable.Range(0, 16).Select(_ => (JsonNode)new JsonObject { ["level"] = 0 }).ToArray()),
        ["line"] = new JsonArray(DaliProxyLine(), DaliProxyLine()),
    };

    /// <summary>
    /// A line's settings: 97 objects (64 short addresses, 16 groups, broadcast, 16 virtual groups) on no group, and 17
    /// scene triggers (16 groups and broadcast) on no trigger group.
    /// </summary>
    private static JsonObject DaliProxyLine() => new()
    {
        ["shortAddressToOid"] = new JsonObject { ["map"] = new JsonObject() },
        ["objectProperties"] = new JsonArray(Enumerable.Range(0, 97).Select(_ => (JsonNode)new JsonObject
        {
            ["applicationIndex"] = 0,
            ["groupAddress"] = 255,
            ["secondaryGroupAddress"] = 255,
            ["tertiaryGroupAddress"] = 255,
            ["warnBeforeOffTime"] = 0,
            ["warnBeforeOffLevel"] = 1,
            ["logicAssignmentBitmask16"] = 0,
            ["disableDaliToCbus"] = false,
            ["minLogic"] = true,
            ["colourZone"] = 15,
            ["colourType"] = 3,
            ["fadeInstantOff"] = 0,
            ["fadeInstantMax"] = 0,
            ["fadeInstantLvl"] = 3,
        }).ToArray()),
        ["sceneTriggerMap"] = new JsonArray(Enumerable.Range(0, 17).Select(_ => (JsonNode)new JsonObject
        {
            ["actionSelector"] = new JsonObject(), ["triggerGroup"] = 255,
        }).ToArray()),
        ["usedDevices"] = new JsonObject { ["members"] = new JsonArray() },
    };

    /// <summary>What a device of a type reports when it is new or reset.</summary>
    private static JsonObject DaliParams(string type, long serial)
    {
        var values = new JsonObject
        {
            ["deviceTypes"] = new JsonObject { ["deviceTypes"] = new JsonArray(type) },
            ["unmatchedDeviceTypes"] = new JsonObject { ["unmatchedDeviceTypes"] = new JsonArray() },
            ["commonReadOnlyParams102"] = new JsonObject { ["physicalMinimumLevel"] = 1, ["daliVersionSupported"] = 2, ["statusBitmask8"] = 0 },
            ["commonParams102"] = new JsonObject
            {
                ["groupMembershipBitmask16"] = 0, ["sceneMembershipBitmask16"] = 0, ["minimumLevel"] = 1, ["failureLevel"] = 254, ["recoveryLevel"] = 254, ["maximumLevel"] = 254,
            },
            ["scene"] = new JsonArray(Enumerable.Range(0, 16).Select(_ => (JsonNode)new JsonObject { ["level"] = 255 }).ToArray()),
            ["gtinSerial"] = new JsonObject { ["gtin"] = 4000000000000 + Array.IndexOf(DaliTypes, type), ["serial"] = serial },
        };
        if (type == "LED") values["ledParams207"] = new JsonObject { ["statusByte"] = 0, ["dimmCurve"] = "LOGARITHMIC" };
        if (type == "EMERGENCY")
        {
            values["emergencySubType"] = "GENERIC";
            values["emergencyParams202"] = new JsonObject
            {
                ["timeout"] = 240, ["emergencyLevel"] = 254, ["maintained"] = true, ["emergencyMin"] = 1, ["emergencyMax"] = 254, ["featuresByte"] = 2, ["prolongTime"] = 0,
                ["ratedDuration"] = 180, ["switched"] = false,
            };
            values["emergencyStatus202"] = new JsonObject
            {
                ["emergencyStatus"] = 0, ["lampEmergencyTime"] = 0, ["durationTestResult"] = 0, ["emergencyMode"] = 0, ["lampTotalTime"] = 0, ["batteryCharge"] = 254, ["failureStatus"] = 0,
            };
        }

        return values;
    }

    /// <summary>A device as the network side holds it: where it is, what the gateway knows of it, what it reports.</summary>
    private static JsonObject DaliEcg(LiveDali device, bool conflicting)
    {
        var ecg = new JsonObject
        {
            ["shortAddress"] = device.Address,
            ["isKnown"] = true,
            ["isMissing"] = device.Missing,
            ["isBroken"] = false,
            ["isConflicting"] = conflicting,
        };
        foreach (var (key, value) in device.Params) ecg[key] = value?.DeepClone();
        return ecg;
    }

    /// <summary>The device types of a device (from its deviceTypes), as names.</summary>
    private static HashSet<string> DaliTypesOf(JsonNode ecg) =>
        (ecg?["deviceTypes"]?["deviceTypes"] as JsonArray)?.Select(n => n?.ToString()).ToHashSet() ?? [];

    /// <summary>The device types a project channel needs, from the feature types of its schema.</summary>
    private static HashSet<string> DaliNeeds(JsonNode channel) =>
        ((channel?["schema"]?["types"] as JsonArray) ?? []).Select(n => n?.ToString() ?? string.Empty).Select(f =>
            f.StartsWith("P201") ? "LAMP" : f.StartsWith("P202") ? "EMERGENCY" : f.StartsWith("P207") ? "LED" : f.StartsWith("P209") ? "COLOUR_CONTROL" : null)
            .Where(n => n != null).ToHashSet();

    private static int? DaliInt(JsonNode node) =>
        node is JsonValue value && double.TryParse(value.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) && number == Math.Floor(number) ? (int)number : null;

    private static bool DaliKnown(JsonNode ecg) => ecg?["isKnown"] is JsonValue known && known.TryGetValue<bool>(out var k) && k;

    /// <summary>A gateway's own settings, made when it is first used; its config version is that of its firmware.</summary>
    private JsonObject DaliGatewayProxy((int network, int unit) gateway)
    {
        if (daligateways.TryGetValue(gateway, out var proxy)) return proxy;
        daligateways[gateway] = proxy = DaliProxy();
        var firmware = live.First(u => u.Network == gateway.network && u.Address == gateway.unit).Firmware.Split('.');
        proxy["configVersion"] = new JsonObject { ["major"] = int.Parse(firmware[0]), ["minor"] = firmware.Length > 1 ? int.Parse(firmware[1]) : 0 };
        return proxy;
    }

    private static JsonObject DaliMap(JsonNode proxy, int line) =>
        proxy?["line"]?[line]?["shortAddressToOid"]?["map"] as JsonObject ?? new JsonObject();

    private static void DaliMoveObject(JsonObject map, int from, int to)
    {
        if (!map.TryGetPropertyValue(from.ToString(), out var oid)) return;
        map.Remove(from.ToString());
        if (to != 255) map[to.ToString()] = oid;
    }

    private static void DaliSwapObjects(JsonObject map, int a, int b)
    {
        map.TryGetPropertyValue(a.ToString(), out var first);
        map.TryGetPropertyValue(b.ToString(), out var second);
        map.Remove(a.ToString());
        map.Remove(b.ToString());
        if (second != null) map[a.ToString()] = second;
        if (first != null) map[b.ToString()] = first;
    }

    /// <summary>Each known device on the network side carries the object id its line's map gives its short address.</summary>
    private static void DaliSyncObjects(JsonObject tree)
    {
        for (var line = 0; line < 2; line++)
        {
            var map = DaliMap(tree["cdg"]?["extParams"]?["proxy"], line);
            if (tree["cdg"]?["line"]?[line]?["ecg"] is not JsonArray ecgs) continue;
            foreach (var ecg in ecgs.OfType<JsonObject>())
            {
                if (!DaliKnown(ecg))
                {
                    ecg.Remove("objectId");
                    continue;
                }

                ecg["objectId"] = map[ecg["shortAddress"]?.ToString() ?? string.Empty]?.DeepClone();
            }
        }
    }

    /// <summary>
    /// EXTRACT: the devices of the gateway's lines into the session's network side (one short address only, when given),
    /// giving an object id to each device found that has none; then the gateway's settings, for a whole-line extract.
    /// </summary>
    private void DaliExtract(DaliSession session, (int network, int unit) gateway, int line, string type, int? address, bool devices)
    {
        var proxy = DaliGatewayProxy(gateway);
        var lines = line < 0 ? new[] { 0, 1 } : new[] { line };
        if (devices && type != "EXT_ONLY")
        {
            foreach (var l in lines)
            {
                var ecgs = (JsonArray)session.Tree["cdg"]["line"][l]["ecg"];
                foreach (var sa in address is { } one ? new[] { one } : Enumerable.Range(0, 64).ToArray())
                {
                    var found = dalidevices.Where(d => d.Network == gateway.network && d.Unit == gateway.unit && d.Line == l && d.Address == sa).ToList();
                    if (found.Count > 0 && address == null) DaliGiveObject(proxy, l, sa);
                    ecgs[sa] = found.Count == 0 ? DaliUnknown(sa) : DaliEcg(found[0], found.Count > 1);
                }
            }
        }

        if (!devices && address == null) session.Tree["cdg"]["extParams"]["proxy"] = proxy.DeepClone();
        DaliSyncObjects(session.Tree);
    }

    /// <summary>The gateway gives a device it finds the lowest object id not yet given on its line.</summary>
    private static void DaliGiveObject(JsonObject proxy, int line, int address)
    {
        var map = DaliMap(proxy, line);
        if (map.ContainsKey(address.ToString())) return;
        var given = map.Select(p => p.Value?.ToString()).ToHashSet();
        var free = Enumerable.Range(0, 64).FirstOrDefault(o => !given.Contains(o.ToString()), -1);
        if (free >= 0) map[address.ToString()] = free;
    }

    /// <summary>
    /// DEPLOY: the session's network side onto the line(s): each known device (at the given short addresses, when
    /// given) takes its parameters, and the gateway takes the settings.
    /// </summary>
    private void DaliDeploy(DaliSession session, (int network, int unit) gateway, int line, string type, List<int> addresses)
    {
        var lines = line < 0 ? new[] { 0, 1 } : new[] { line };
        var online = dalidevices.Where(d => d.Network == gateway.network && d.Unit == gateway.unit && lines.Contains(d.Line) && !d.Missing).ToList();
        var absent = addresses?.FirstOrDefault(a => online.All(d => d.Address != a), -1) ?? -1;
        if (absent >= 0) throw NotFound($"DALI device {absent} on gateway {gateway.network}/p/{gateway.unit}");
        if (type != "EXT_ONLY")
        {
            foreach (var device in online.Where(d => addresses == null || addresses.Contains(d.Address)))
            {
                var ecg = session.Tree["cdg"]["line"][device.Line]["ecg"][device.Address];
                if (!DaliKnown(ecg)) continue;
                foreach (var key in DaliWritable.Where(k => ecg[k] != null)) device.Params[key] = ecg[key].DeepClone();
            }
        }

        var proxy = DaliGatewayProxy(gateway);
        var source = session.Tree["cdg"]["extParams"]["proxy"].AsObject();
        foreach (var (key, value) in source.Where(p => p.Key != "line").ToList()) proxy[key] = value?.DeepClone();
        foreach (var l in lines) proxy["line"][l] = source["line"][l].DeepClone();
    }

    #endregion

    #region func: calls

    /// <summary>The func: calls GET takes: they read and change the session's tree and answer a JSON value.</summary>
    private string DaliFunction(DaliSession session, string call)
    {
        var open = call.IndexOf('(');
        if (open < 0) throw new CGateError(400, $"Syntax error in func:{call}.");
        var name = call[..open];
        var args = DaliSplit(call[(open + 1)..DaliClose(call, open)], ',').Select(a => a.Trim()).ToList();
        var tree = session.Tree;
        DaliHit Node(int i) => i < args.Count
            ? DaliSelect(tree, DaliSteps(args[i]), false).FirstOrDefault() ?? throw NotFound(args[i])
            : throw new CGateError(400, $"Syntax error: func:{name} takes more arguments.");
        (int line, int slot, JsonArray ecgs) Slot(int i)
        {
            var hit = Node(i);
            var match = Regex.Match(hit.Path, @"^/cdg/line\[(\d)\]/ecg\[(\d+)\]$");
            if (!match.Success || hit.Holder is not JsonArray ecgs) throw NotFound(args[i]);
            return (int.Parse(match.Groups[1].Value) - 1, int.Parse(match.Groups[2].Value) - 1, ecgs);
        }

        JsonObject CdgMap(int line) => DaliMap(tree["cdg"]["extParams"]["proxy"], line);
        string result = "true";
        switch (name)
        {
            case "inMemoryReaddress":
                {
                    var (line, from, ecgs) = Slot(0);
                    var (_, to, _) = Slot(1);
                    if (!DaliKnown(ecgs[from])) throw NotFound(args[0]);
                    var moved = ecgs[from].DeepClone();
                    moved["shortAddress"] = to;
                    ecgs[to] = moved;
                    ecgs[from] = DaliUnknown(from);
                    DaliMoveObject(CdgMap(line), from, to);
                    break;
                }
            case "inMemorySwap":
                {
                    var (line, a, ecgs) = Slot(0);
                    var (_, b, _) = Slot(1);
                    JsonNode first = ecgs[a].DeepClone(), second = ecgs[b].DeepClone();
                    second["shortAddress"] = a;
                    first["shortAddress"] = b;
                    ecgs[a] = second;
                    ecgs[b] = first;
                    DaliSwapObjects(CdgMap(line), a, b);
                    break;
                }
            case "inMemoryReplace":
                {
                    // The good device takes the bad one's short address and object.
                    var (line, bad, ecgs) = Slot(0);
                    var (_, good, _) = Slot(1);
                    if (!DaliKnown(ecgs[good])) throw NotFound(args[1]);
                    var moved = ecgs[good].DeepClone();
                    moved["shortAddress"] = bad;
                    moved["isMissing"] = false;
                    ecgs[bad] = moved;
                    ecgs[good] = DaliUnknown(good);
                    CdgMap(line).Remove(good.ToString());
                    break;
                }
            case "inMemoryReset":
                {
                    var (_, slot, ecgs) = Slot(0);
                    ecgs[slot] = DaliUnknown(slot);
                    break;
                }
            case "supportsAllChannelFeatures":
                result = DaliSupports(Node(0).Value, Node(1).Value) ? "true" : "false";
                break;
            case "checkReconciled":
                {
                    var channel = Node(0).Value as JsonObject ?? throw NotFound(args[0]);
                    var address = DaliInt(channel["shortAddress"]) ?? -1;
                    var ecg = address is >= 0 and <= 63 ? Node(1).Value?["ecg"]?[address] as JsonObject : null;
                    if (!DaliSupports(channel, ecg) || ecg["isMissing"] is JsonValue missing && missing.TryGetValue<bool>(out var gone) && gone)
                    {
                        throw new CGateError(501, $"checkReconciled: no device at short address {address} that has every feature of {args[0]}.");
                    }

                    if (args.Count > 2 && args[2] == "1") channel["reconciled"] = true;
                    break;
                }
            case "copyGatewayParams":
                {
                    var (source, target) = (Node(0).Value as JsonObject ?? throw NotFound(args[0]), Node(1).Value as JsonObject ?? throw NotFound(args[1]));
                    foreach (var (key, value) in source.Where(p => p.Key != "line").ToList()) target[key] = value?.DeepClone();
                    break;
                }
            case "copyGatewayLineParams":
                {
                    var (source, target) = (Node(0).Value ?? throw NotFound(args[0]), Node(1));
                    if (target.Holder is not JsonArray lines) throw NotFound(args[1]);
                    lines[target.Index] = source.DeepClone();
                    break;
                }
            case "copyEcgParams":
                {
                    // Project channel to device; with validation the device must be there with every feature the channel needs.
                    var (channel, ecg) = (Node(0).Value, Node(1).Value as JsonObject ?? throw NotFound(args[1]));
                    if (args.Count > 2 && args[2] == "1" && !DaliSupports(channel, ecg)) throw new CGateError(501, $"copyEcgParams: {args[1]} does not have every feature of {args[0]}.");
                    foreach (var key in DaliWritable.Where(k => channel?["daliEcg"]?[k] != null)) ecg[key] = channel["daliEcg"][key].DeepClone();
                    break;
                }
            case "transferEcgParams":
                {
                    // Device to project channel.
                    var (ecg, channel) = (Node(0).Value, Node(1).Value as JsonObject ?? throw NotFound(args[1]));
                    if (!DaliKnown(ecg)) throw new CGateError(501, $"transferEcgParams: no known device at {args[0]}.");
                    var target = channel["daliEcg"] as JsonObject ?? (JsonObject)(channel["daliEcg"] = new JsonObject());
                    foreach (var key in DaliReported.Where(k => ecg[k] != null)) target[key] = ecg[key].DeepClone();
                    break;
                }
            default:
                throw new CGateError(400, $"Syntax error: unknown function func:{name}.");
        }

        DaliSyncObjects(tree);
        return result;
    }

    /// <summary>Whether a known device has every device type a project channel needs.</summary>
    private static bool DaliSupports(JsonNode channel, JsonNode ecg) => DaliKnown(ecg) && DaliNeeds(channel).IsSubsetOf(DaliTypesOf(ecg));

    #endregion

    /// <summary>A DALI device on a gateway line: where it is, its type, what it holds and whether it answers.</summary>
    private sealed class LiveDali(int network, int unit, int line, int address, string type, bool missing)
    {
        public int Network { get; } = network;
        public int Unit { get; } = unit;
        public int Line { get; } = line;
        public int Address { get; set; } = address;
        public string Type { get; } = type;
        public bool Missing { get; } = missing;
        public long Serial { get; } = 100000L * network + 1000 * unit + 100 * line + address;
        public JsonObject Params { get; set; } = DaliParams(type, 100000L * network + 1000 * unit + 100 * line + address);
        public int Level { get; set; }
        public bool Winking { get; set; }
    }

    /// <summary>A DALI session: its tree, and the project's gateway unit it was last loaded, saved or used with.</summary>
    private sealed class DaliSession
    {
        public JsonObject Tree { get; set; }
        public Node Unit { get; set; }
    }
}
