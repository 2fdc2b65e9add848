// Stand-in for the C-Gate server (see Program.cs): DALI gateways and sessions, as they stood before the C-Bus
// commands were filled in (the DALI commands are completed separately).
using System.Text.Json;

namespace CGateStandIn;

public sealed partial class CGateStandInServer
{
    private readonly Dictionary<string, DaliSession> sessions = new(StringComparer.OrdinalIgnoreCase);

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

    private sealed class DaliSession
    {
        public string Network { get; set; }
        public Dictionary<string, string> Values { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
