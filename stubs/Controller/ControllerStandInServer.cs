// Stand-in for a C-Bus automation controller's web API (see Program.cs): keeps its tag maps (by address "N/A/G…",
// with network, application, group, subgroup, node and level names), its objects, its routing table and its local
// network in memory, and answers from them the requests the program's controller sync sends: swagger.json,
// cac/cbussetting, cac/network, cac/cbustagmaps, cac/cbustagmap[/address], cac/objs and cac/obj/address. It commands
// no hardware.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace ControllerStandIn;

/// <summary>Listens on 127.0.0.1 over HTTPS (port 0 takes a free one); every request needs basic auth.</summary>
public sealed class ControllerStandInServer : IDisposable
{
    private readonly object gate = new();
    private readonly SortedDictionary<string, JsonObject> tagmaps = new(StringComparer.Ordinal);
    private readonly SortedDictionary<string, JsonObject> objs = new(StringComparer.Ordinal);
    private readonly List<JsonNode> routes = new();
    private readonly int port;
    private readonly string credentials;
    private WebApplication app;

    public ControllerStandInServer(int port, string user, string password)
    {
        this.port = port;
        credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));
    }

    /// <summary>The API title and version swagger.json gives.</summary>
    public string Title { get; set; } = "5500NAC API";

    public string Version { get; set; } = "1.3.0";

    public int LocalNetwork { get; set; } = 254;

    /// <summary>The port listened on, once started.</summary>
    public int Port { get; private set; }

    /// <summary>
    /// Adds to the controller's state, in the shape <see cref="State"/> gives: {"localnetwork": N, "cbustagmaps":
    /// [{"address", "cbustagmap"}], "objs": [objects as cac/objs posts them], "network": [{"destination", "route"}]}.
    /// </summary>
    public void Seed(string json)
    {
        var seed = JsonNode.Parse(json)!.AsObject();
        lock (gate)
        {
            if (seed["localnetwork"] is JsonNode network) LocalNetwork = network.GetValue<int>();
            foreach (var tag in Items(seed["cbustagmaps"])) tagmaps[(string)tag["address"]] = tag["cbustagmap"]!.DeepClone().AsObject();
            foreach (var obj in Items(seed["objs"])) AddObject(obj);
            routes.AddRange(Items(seed["network"]).Select(r => r.DeepClone()));
        }
    }

    /// <summary>The controller's whole state now, in the shape <see cref="Seed"/> takes.</summary>
    public JsonObject State()
    {
        lock (gate)
        {
            return new JsonObject { ["localnetwork"] = LocalNetwork, ["cbustagmaps"] = Tagmaps(), ["objs"] = Objects(), ["network"] = new JsonArray(routes.Select(r => r.DeepClone()).ToArray()) };
        }
    }

    public void Start()
    {
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore().ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(Certificate())));
        app = builder.Build();
        app.Run(Handle);
        app.StartAsync().GetAwaiter().GetResult();
        Port = new Uri(app.Urls.First()).Port;
    }

    public void Dispose()
    {
        app?.StopAsync().GetAwaiter().GetResult();
        (app as IDisposable)?.Dispose();
    }

    private static X509Certificate2 Certificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
    }

    private async Task Handle(HttpContext context)
    {
        if (context.Request.Headers.Authorization.ToString() != $"Basic {credentials}")
        {
            context.Response.StatusCode = 401;
            context.Response.Headers.WWWAuthenticate = "Basic realm=\"controller\"";
            return;
        }

        // "/api/cac/obj/0%2F56%2F1": resource "cac/obj", address "0/56/1" (sent encoded or not).
        var path = context.Request.Path.Value ?? string.Empty;
        var parts = path.StartsWith("/api/") ? path[5..].Split('/', 3) : [];
        var resource = string.Join('/', parts.Take(2));
        var address = parts.Length > 2 ? Uri.UnescapeDataString(parts[2]) : null;
        var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
        var input = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);

        int status;
        JsonNode answer;
        lock (gate)
        {
            (status, answer) = Answer(context.Request.Method, resource, address, input);
        }

        context.Response.StatusCode = status;
        if (answer != null)
        {
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(answer.ToJsonString());
        }
    }

    private (int, JsonNode) Answer(string method, string resource, string address, JsonNode input)
    {
        switch (method, resource, address)
        {
            case ("GET", "swagger.json", null):
                return (200, new JsonObject { ["swagger"] = "2.0", ["info"] = new JsonObject { ["title"] = Title, ["version"] = Version }, ["basePath"] = "/api", ["schemes"] = new JsonArray("https") });
            case ("GET", "cac/cbussetting", null):
                return (200, new JsonObject { ["localnetwork"] = LocalNetwork });
            case ("PUT", "cac/cbussetting", null):
                LocalNetwork = input?["localnetwork"]?.GetValue<int>() ?? LocalNetwork;
                return (200, new JsonObject { ["localnetwork"] = LocalNetwork });
            case ("GET", "cac/network", null):
                return (200, new JsonArray(routes.Select(r => r.DeepClone()).ToArray()));
            case ("DELETE", "cac/network", null):
                routes.Clear();
                return (200, new JsonArray());
            case ("POST", "cac/network", null):
                routes.AddRange(Items(input).Select(r => r.DeepClone()));
                return (200, new JsonArray(routes.Select(r => r.DeepClone()).ToArray()));
            case ("GET", "cac/cbustagmaps", null):
                return (200, Tagmaps());
            case ("POST", "cac/cbustagmap", null) when (input?["address"] is JsonNode added && input["cbustagmap"] is JsonObject tagmap):
                if (tagmaps.ContainsKey((string)added)) return (409, null);
                tagmaps[(string)added] = tagmap.DeepClone().AsObject();
                return (201, input);
            case ("PUT", "cac/cbustagmap", not null) when (input?["cbustagmap"] is JsonObject tagmap):
                if (!tagmaps.TryGetValue(address, out var held)) return (404, null);
                Merge(held, tagmap);
                return (200, new JsonObject { ["address"] = address, ["cbustagmap"] = held.DeepClone() });
            case ("GET", "cac/objs", null):
                return (200, Objects());
            case ("POST", "cac/objs", null):
                foreach (var obj in Items(input)) AddObject(obj);
                return (201, input);
            case ("PUT", "cac/obj", not null) when input is JsonObject changes:
                if (!objs.TryGetValue(address, out var kept)) return (404, null);
                Merge(kept, changes);
                return (200, kept.DeepClone());
            default:
                return (404, null);
        }
    }

    private static IEnumerable<JsonNode> Items(JsonNode array) => array is JsonArray items ? items.Where(i => i != null) : [];

    private static void Merge(JsonObject held, JsonObject changes)
    {
        foreach (var (name, value) in changes)
        {
            held[name] = value?.DeepClone();
        }
    }

    /// <summary>An object as cac/objs posts it; one that carries a tag map also sets the tag map at its address.</summary>
    private void AddObject(JsonNode item)
    {
        var obj = item.DeepClone().AsObject();
        var address = (string)obj["address"];
        if (obj["cbustagmap"] is JsonObject tagmap) tagmaps[address] = tagmap.DeepClone().AsObject();
        obj.Remove("cbustagmap");
        obj.Remove("addtagmap");
        objs[address] = obj;
    }

    private JsonArray Tagmaps() =>
        new(tagmaps.Select(t => (JsonNode)new JsonObject { ["address"] = t.Key, ["cbustagmap"] = t.Value.DeepClone() }).ToArray());

    /// <summary>Each object with the tag map at its address, when there is one.</summary>
    private JsonArray Objects() =>
        new(objs.Select(o =>
        {
            var obj = o.Value.DeepClone().AsObject();
            if (tagmaps.TryGetValue(o.Key, out var tagmap)) obj["cbustagmap"] = tagmap.DeepClone();
            return (JsonNode)obj;
        }).ToArray());
}
