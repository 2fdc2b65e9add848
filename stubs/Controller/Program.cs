// Stand-in for a C-Bus automation controller's web API (no controller here), started on the command line.
// --port N (default 443) --user U --password P (default admin / admin); --seed FILE loads tags, objects, routes and
// the local network from a JSON file (see ControllerStandInServer.Seed). Listens on 127.0.0.1 only, over HTTPS with a
// self-signed certificate made at start; every request needs basic auth with the user and password given.
namespace ControllerStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        string Option(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;

        using var server = new ControllerStandInServer(int.Parse(Option("--port", "443")), Option("--user", "admin"), Option("--password", "admin"));
        var seed = Option("--seed", null);
        if (seed != null) server.Seed(File.ReadAllText(seed));
        server.Start();
        Console.WriteLine($"Controller stand-in on https://127.0.0.1:{server.Port}/api ({server.Title} {server.Version}). Ctrl+C stops it.");
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
    }
}
