// Stand-in for the C-Gate server (see Program.cs): DBGETJSON, the tag lists a controller is given, built from the
// project database: NAC_TAGMAP (every group with its network, application and level tags), NAC_OBJECTS_LIST (the
// controller's object list) and NAC_ROUTING_TABLE (the networks reached through bridges).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CGateStandIn;

public sealed partial class CGateStandInServer
{
    private List<(int, string)> DbGetJson(string attribute, string target, bool withtagmap)
    {
        var node = JsonTarget(target);
        var project = projects.Values.First(p => p.Root.Descendants().Contains(node) || p.Installation.Descendants().Contains(node));
        JsonNode value = attribute.ToUpperInvariant() switch
        {
            "NAC_TAGMAP" => new JsonArray(Tagmaps(project).Select(t => (JsonNode)new JsonObject { ["address"] = t.Key, ["cbustagmap"] = t.Value }).ToArray()),
            "NAC_OBJECTS_LIST" => ObjectsList(project, node, withtagmap),
            "NAC_ROUTING_TABLE" => RoutingTable(project),
            _ => JsonNode.Parse(node.Get(attribute) ?? throw NotFound($"{target} {attribute}")),
        };
        return One(346, value.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
    }

    /// <summary>Every group of the project, "N/A/G", with its network, application, group and level tags.</summary>
    private static Dictionary<string, JsonObject> Tagmaps(Project project)
    {
        var tagmaps = new Dictionary<string, JsonObject>();
        foreach (var network in project.Root.Children.Where(n => n.Name == "Network"))
        {
            foreach (var application in network.Children.Where(n => n.Name == "Application"))
            {
                foreach (var group in application.Children.Where(n => n.Name == "Group"))
                {
                    var address = $"{network.Get("Address")}/{application.Get("Address")}/{group.Get("Address")}";
                    tagmaps[address] = new JsonObject
                    {
                        ["network"] = network.Get("TagName"),
                        ["application"] = application.Get("TagName"),
                        ["group"] = group.Get("TagName"),
                        ["levels"] = new JsonArray(group.Children.Where(n => n.Name == "Level")
                            .Select(l => (JsonNode)new JsonObject { ["text"] = l.Get("TagName"), ["value"] = int.TryParse(l.Get("Address"), out var v) ? v : 0 }).ToArray()),
                    };
                }
            }
        }

        return tagmaps;
    }

    /// <summary>
    /// The controller's NACObjectList: each object's address ("N/A/G", or "N/A/D/C" for device and channel
    /// applications, "N/238/D/line/object" for DALI), its group address, flags, comment and keywords; with "yes",
    /// also the tags of the group it names.
    /// </summary>
    private static JsonArray ObjectsList(Project project, Node controller, bool withtagmap)
    {
        var tagmaps = withtagmap ? Tagmaps(project) : null;
        var objects = new JsonArray();
        foreach (var item in controller.Children.Where(n => n.Name == "NACObjectList").SelectMany(l => l.Children.Where(n => n.Name == "NACObject")))
        {
            string network = item.Get("NetworkAddress"), application = item.Get("ApplicationAddress"), group = item.Get("GroupAddress");
            var address = application switch
            {
                "238" when item.Get("DaliLine") != null => $"{network}/{application}/{item.Get("DeviceAddress")}/{item.Get("DaliLine")}/{item.Get("DaliObjectId")}",
                "206" or "228" or "238" => $"{network}/{application}/{item.Get("DeviceAddress")}/{item.Get("ChannelAddress")}",
                _ => $"{network}/{application}/{group}",
            };
            var entry = new JsonObject
            {
                ["address"] = address,
                ["groupaddress"] = $"{network}/{application}/{group}",
                ["export"] = bool.TryParse(item.Get("ExportFlag"), out var export) && export,
                ["log"] = bool.TryParse(item.Get("LogFlag"), out var log) && log,
                ["highpriolog"] = bool.TryParse(item.Get("HighPriorityLogFlag"), out var high) && high,
                ["comment"] = item.Get("Comment") ?? string.Empty,
                ["tags"] = new JsonArray((item.Get("Keywords") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(k => (JsonNode)JsonValue.Create(k)).ToArray()),
            };
            if (tagmaps != null && tagmaps.TryGetValue($"{network}/{application}/{group}", out var tagmap)) entry["cbustagmap"] = tagmap.DeepClone();
            objects.Add(entry);
        }

        return objects;
    }

    /// <summary>Networks reached through a bridge: destination network and the route "near network/bridge unit".</summary>
    private static JsonArray RoutingTable(Project project)
    {
        var routes = new JsonArray();
        foreach (var network in project.Root.Children.Where(n => n.Name == "Network"))
        {
            var iface = network.Children.FirstOrDefault(n => n.Name == "Interface");
            if (!string.Equals(iface?.Get("InterfaceType"), "bridge", StringComparison.OrdinalIgnoreCase)) continue;
            var parts = (iface.Get("InterfaceAddress") ?? string.Empty).Split('/');
            if (parts.Length != 3 || !int.TryParse(network.Get("Address"), out var destination)) continue;
            routes.Add(new JsonObject { ["destination"] = destination, ["route"] = $"{parts[0]}/{parts[2]}" });
        }

        return routes;
    }
}
