// Stand-in for the C-Gate server (see Program.cs): the live network. Each network number holds the units that are
// on it, apart from any project database: GET, SET, ID and DO on units, NET SYNC, NET SYNCNEW, NET UNRAVEL,
// NET CHECKUNIT, CALCULATOR TEST, and the error reports and measurements units send.
using System.Globalization;

namespace CGateStandIn;

public sealed partial class CGateStandInServer
{
    private readonly List<LiveUnit> live = new();
    private readonly List<ErrorReport> errorreports = new();

    /// <summary>
    /// Puts units on the live network, before or after Start(). One unit a line:
    /// "&lt;network&gt; &lt;address&gt; &lt;UnitType&gt; &lt;CatalogNumber&gt; &lt;SerialNumber&gt; &lt;FirmwareVersion&gt;", e.g.
    /// "254 12 RELDN8A 5508RDN 1234.56 2.1.0". Blank lines and lines starting with # are skipped. A unit belongs to
    /// its network number, whatever project opens that network; two lines at one address are a duplicate that
    /// NET UNRAVEL moves.
    /// </summary>
    public void AddLiveUnits(string text)
    {
        var units = new List<LiveUnit>();
        var number = 0;
        foreach (var raw in text.Split('\n'))
        {
            number++;
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length != 6 || !int.TryParse(f[0], out var network) || !int.TryParse(f[1], out var address) || network is < 0 or > 255 || address is < 0 or > 255)
            {
                throw new ArgumentException($"Live unit line {number}: expected '<network> <address> <UnitType> <CatalogNumber> <SerialNumber> <FirmwareVersion>', got '{line}'.");
            }

            units.Add(new LiveUnit(network, address, f[2], f[3], f[4], f[5], PpDefaults(f[2], f[4], live: true)));
        }

        lock (gate) live.AddRange(units);
    }

    /// <summary>
    /// Makes live units report, as if from the network: each line is
    /// "&lt;network&gt; &lt;unit&gt; error &lt;application&gt; &lt;device&gt; &lt;channel&gt; &lt;severity 0-4&gt; [&lt;category&gt; [&lt;databyte2&gt;]]" or
    /// "&lt;network&gt; &lt;unit&gt; measurement &lt;application&gt; &lt;device&gt; &lt;channel&gt; &lt;data&gt; &lt;multiplier&gt; &lt;unitcode&gt;".
    /// The unit must be on that network and a project must have the network open; the report goes out on the
    /// status-change port (an error report is kept until EREPORT MESSAGE … CLEAR).
    /// </summary>
    public void UnitReports(string text)
    {
        var events = new List<(bool, string)>();
        lock (gate)
        {
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                var numbers = f.Where((_, i) => i != 2).Select(s => int.TryParse(s, out var n) ? n : (int?)null).ToList();
                var kind = f.Length > 2 ? f[2].ToLowerInvariant() : string.Empty;
                if (!(kind == "error" && f.Length is >= 7 and <= 9 || kind == "measurement" && f.Length == 9) || numbers.Any(n => n == null))
                {
                    throw new ArgumentException($"Unit report: expected '<network> <unit> error <application> <device> <channel> <severity> [<category> [<databyte2>]]' or '<network> <unit> measurement <application> <device> <channel> <data> <multiplier> <unitcode>', got '{line}'.");
                }

                int network = numbers[0].Value, unit = numbers[1].Value, application = numbers[2].Value, device = numbers[3].Value, channel = numbers[4].Value;
                if (!live.Any(u => u.Network == network && u.Address == unit)) throw new ArgumentException($"Unit report: no unit {unit} on network {network}.");
                var project = projects.Values.FirstOrDefault(p => p.OpenNetworks.Contains(network)) ?? throw new ArgumentException($"Unit report: no project has network {network} open.");
                var oid = FindNetwork(project, network)?.Children.FirstOrDefault(a => a.Name == "Application" && a.Get("Address") == application.ToString())?.Oid ?? "0";
                if (kind == "measurement")
                {
                    events.Add((true, $"measurement data //{project.Name}/{network}/{application}/{device}/{channel} {numbers[5]} {numbers[6]} {numbers[7]} #sourceunit={unit} OID={oid}"));
                    continue;
                }

                if (numbers[5] is < 0 or > 4) throw new ArgumentException("Unit report: severity is 0 to 4.");
                errorreports.RemoveAll(r => r.Network == network && r.Application == application && r.Device == device && r.Channel == channel);
                var report = new ErrorReport(network, application, device, channel, unit)
                {
                    Severity = numbers[5].Value,
                    Category = numbers.Count > 6 ? numbers[6].Value : 0,
                    DataByte2 = numbers.Count > 7 ? numbers[7].Value : 0,
                };
                errorreports.Add(report);
                events.Add((true, ErrorReportLine(project, report, "ERROR_REPORT")));
            }
        }

        Publish(events);
    }

    /// <summary>
    /// EREPORT MESSAGE //P/N/A type category recent ack severe severity device channel databyte2. Each goes out on the
    /// status-change port; after an ACK the report goes out again as an acknowledged ERROR_REPORT.
    /// </summary>
    private List<(int, string)> ErrorReportMessage(string[] t, List<(bool, string)> events)
    {
        var parts = Arg(t, 2).Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 3) throw NotFound(t[2]);
        var project = Find(parts[0]);
        int network = int.Parse(parts[1]), application = int.Parse(parts[2]);
        if (FindNetwork(project, network) == null) throw NotFound(t[2]);
        var type = Arg(t, 3).ToUpperInvariant();
        int device = int.Parse(Arg(t, 9)), channel = int.Parse(Arg(t, 10));
        var report = errorreports.FirstOrDefault(r => r.Network == network && r.Application == application && r.Device == device && r.Channel == channel);
        switch (type)
        {
            case "ACK":
                if (report == null) throw NotFound($"error report {t[2]} {device}/{channel}");
                report.Acknowledged = true;
                break;
            case "CLEAR":
                if (report == null) throw NotFound($"error report {t[2]} {device}/{channel}");
                errorreports.Remove(report);
                break;
            case "ERROR_REPORT":
                errorreports.Remove(report);
                report = new ErrorReport(network, application, device, channel, 0)
                {
                    Category = int.Parse(Arg(t, 4)),
                    Acknowledged = Arg(t, 6) is "y" or "1",
                    Severity = int.Parse(Arg(t, 8)),
                    DataByte2 = int.Parse(Arg(t, 11)),
                };
                errorreports.Add(report);
                break;
            default:
                throw new CGateError(400, $"Syntax error: unknown error report message {t[3]}.");
        }

        events.Add((true, ErrorReportLine(project, report, type)));
        // An acknowledged unit reports its error again, now with the acknowledged flag (ERROR_REPORT … y).
        if (type == "ACK") events.Add((true, ErrorReportLine(project, report, "ERROR_REPORT")));
        return One(200, "OK.");
    }

    /// <summary>The status-change line of an error report, in the field order ErrorLogData reads.</summary>
    private string ErrorReportLine(Project project, ErrorReport report, string type)
    {
        var same = errorreports.Where(r => r.Network == report.Network && r.Application == report.Application).ToList();
        var recent = same.Count == 0 || same[^1] == report;
        var severe = same.All(r => r.Severity <= report.Severity);
        static string YesNo(bool b) => b ? "y" : "n";
        var oid = FindNetwork(project, report.Network)?.Children.FirstOrDefault(a => a.Name == "Application" && a.Get("Address") == report.Application.ToString())?.Oid ?? "0";
        return $"ereport error //{project.Name}/{report.Network}/{report.Application} {type} {report.Category} {YesNo(recent)} {YesNo(report.Acknowledged)} {YesNo(severe)} {report.Severity} {report.Device} {report.Channel} {report.DataByte2} #sourceunit={report.Unit} OID={oid}";
    }

    private static bool IsUnitAddress(string text) =>
        text.Split('/', StringSplitOptions.RemoveEmptyEntries).Any(p => p.Equals("p", StringComparison.OrdinalIgnoreCase));

    /// <summary>"//P/N/p/U", "//P/p/N/U", "N/p/U" or "p/N/U" (current project): the network must be open.</summary>
    private (Project project, int network, int address) LiveAddress(string text)
    {
        var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
        var project = text.StartsWith("//") ? Find(parts[0]) : Current();
        if (text.StartsWith("//")) parts.RemoveAt(0);
        if (parts.Count == 3 && parts[0].Equals("p", StringComparison.OrdinalIgnoreCase)) parts = [parts[1], parts[0], parts[2]];
        if (parts.Count != 3 || !parts[1].Equals("p", StringComparison.OrdinalIgnoreCase)) throw NotFound(text);
        int network = int.Parse(parts[0]), address = int.Parse(parts[2]);
        if (FindNetwork(project, network) == null) throw NotFound(text);
        if (!project.OpenNetworks.Contains(network)) throw new CGateError(408, $"Network {network} is not open.");
        return (project, network, address);
    }

    /// <summary>The one live unit at an address; none is 401, two or more answer at once and are refused.</summary>
    private LiveUnit LiveUnitAt(string text)
    {
        var (_, network, address) = LiveAddress(text);
        var units = live.Where(u => u.Network == network && u.Address == address).ToList();
        if (units.Count == 0) throw NotFound(text);
        if (units.Count > 1) throw new CGateError(409, $"Duplicate units answer at {text}.");
        return units[0];
    }

    /// <summary>What a live unit answers to GET: its identity, its network's voltage, and values its PP and channels hold.</summary>
    private List<KeyValuePair<string, string>> UnitValues(LiveUnit unit)
    {
        var values = new List<KeyValuePair<string, string>>
        {
            new("Address", unit.Address.ToString()),
            new("Type", unit.UnitType),
            new("Serial", unit.Serial),
            new("SerialNumber", unit.Serial),
            new("Version", unit.Firmware),
            new("FirmwareVersion", unit.Firmware),
            new("PartName", unit.Pp.Get("UnitName") ?? string.Empty),
            new("UnitName", unit.Pp.Get("UnitName") ?? string.Empty),
            new("CatalogNumber", unit.CatalogNumber),
            new("NetVoltage", NetVoltage(unit.Network).ToString("0.0", CultureInfo.InvariantCulture)),
        };
        foreach (var name in new[] { "Application", "CBusPowerSupplyControl" })
        {
            if (unit.Pp.Get(name) is { } value) values.Add(new(name, value));
        }

        if (unit.Pp.Get("ClockGenEnable") is { } clock) values.Add(new("ClockGenActive", clock));
        var modes = Enumerable.Range(0, 64).Select(i => unit.Pp.Get($"Ch{i}DimmerMode")).TakeWhile(m => m != null).ToList();
        if (modes.Count > 0)
        {
            values.Add(new("DimmerModes", string.Join(' ', modes)));
            values.Add(new("DimmerModeOverriddenFlags", string.Join(' ', modes.Select((_, i) => unit.Pp.Get($"Ch{i}DimmerModeOverriddenFlag") ?? "0"))));
        }

        values.AddRange(unit.Values);
        return values;
    }

    private List<(int, string)> GetUnit(string target, string parameter)
    {
        var unit = LiveUnitAt(target);
        var values = UnitValues(unit);
        // One value is answered under the name asked for ("type" or "Type"), all of them under their own names.
        var selected = parameter == "*"
            ? values
            : values.Where(v => v.Key.Equals(parameter, StringComparison.OrdinalIgnoreCase)).Take(1).Select(v => new KeyValuePair<string, string>(parameter, v.Value)).ToList();
        if (selected.Count == 0 && unit.Pp.Get(parameter) is { } pp) selected = [new(parameter, pp)];
        if (selected.Count == 0) throw NotFound($"{target} {parameter}");
        return selected.Select(v => (300, $"{target}: {v.Key}={v.Value}")).ToList();
    }

    /// <summary>SET on a unit: Address moves the live unit (the database keeps its own); other names set its PP.</summary>
    private List<(int, string)> SetUnit(string target, string parameter, string value)
    {
        var unit = LiveUnitAt(target);
        if (parameter.Equals("Address", StringComparison.OrdinalIgnoreCase))
        {
            var address = int.Parse(value);
            if (address is < 0 or > 254) throw new CGateError(400, "Syntax error: unit address out of range.");
            unit.Address = address;
            unit.Pp.Set("UnitAddress", $"0x{address:x}");
            return One(200, $"OK: {target} Address={address}");
        }

        if (unit.Pp.Get(parameter) == null) throw NotFound($"{target} {parameter}");
        unit.Pp.Set(parameter, value);
        return One(200, $"OK: {target} {parameter}={value}");
    }

    private List<(int, string)> Identify(string target, string type)
    {
        var unit = LiveUnitAt(target);
        var dali = unit.UnitType == "SYS_DAL2";
        var value = type.ToLowerInvariant() switch
        {
            "type" => unit.UnitType,
            "version" => unit.Firmware,
            "manufacturer" or "man" or "0" => CatalogEntry(unit.UnitType, unit.CatalogNumber)?.Maker ?? throw NotFound($"{target} {type}"),
            "summary" => $"type={unit.UnitType} version={unit.Firmware} serial={unit.Serial}",
            "cdg_status" when dali => $"configIsFactoryDefault={(unit.Programmed ? "false" : "true")}",
            "cdg_line_status" when dali => "lineA=ok lineB=ok",
            _ => throw NotFound($"{target} {type}"),
        };
        return One(300, $"{target}: {type}={value}");
    }

    /// <summary>DO on a unit: QSYNC and PSYNC read it again; SetPowerSupply, TestDimmerChannelConduction and
    /// ReadOutputChannelStatus change or read the values it holds.</summary>
    private List<(int, string)> Do(string[] t)
    {
        var target = Arg(t, 1);
        if (!IsUnitAddress(target)) throw NotFound(target);
        var unit = LiveUnitAt(target);
        var method = Arg(t, 2);
        switch (method.ToUpperInvariant())
        {
            case "QSYNC":
            case "PSYNC":
                unit.Synced = DateTime.Now;
                break;
            case "SETPOWERSUPPLY":
                if (unit.Pp.Get("CBusPowerSupplyControl") == null) throw NotFound($"{target} power supply");
                unit.Pp.Set("CBusPowerSupplyControl", Arg(t, 3) == "0" ? "0" : "1");
                break;
            case "TESTDIMMERCHANNELCONDUCTION":
                {
                    var channel = DimmerChannel(unit, Arg(t, 3));
                    var conduction = int.Parse(Arg(t, 4)).ToString();
                    unit.Values[$"RequestedConduction{channel}"] = conduction;
                    unit.Values[$"ActualConduction{channel}"] = conduction;
                    break;
                }
            case "READOUTPUTCHANNELSTATUS":
                {
                    // A unit with no faults: every fault flag of the channel reads 0.
                    var channel = DimmerChannel(unit, Arg(t, 3));
                    foreach (var flag in new[] { "RequestedConduction", "ActualConduction" }) unit.Values.TryAdd($"{flag}{channel}", "0");
                    foreach (var flag in new[] { "OverTempWindBackActive", "NoLoadDetected", "OverCurrentShutdown", "ModeError", "LoadIncompatible", "ChannelOffline", "OverTemperatureShutdown" })
                    {
                        unit.Values[$"{flag}{channel}"] = "0";
                    }

                    break;
                }
            default:
                throw new CGateError(400, $"Syntax error: unknown method {method}.");
        }

        return One(202, $"OK: {target} {method}");
    }

    private static int DimmerChannel(LiveUnit unit, string text)
    {
        var channel = int.Parse(text);
        if (unit.Pp.Get($"Ch{channel}DimmerMode") == null) throw NotFound($"channel {channel}");
        return channel;
    }

    /// <summary>The network's voltage from its live units: the supplies switched on against the current drawn.</summary>
    private double NetVoltage(int network)
    {
        double supplied = 0, drawn = 0;
        foreach (var unit in live.Where(u => u.Network == network))
        {
            var entry = CatalogEntry(unit.UnitType, unit.CatalogNumber);
            if (entry == null) continue;
            drawn += entry.CurrentDrawn;
            if (unit.Pp.Get("CBusPowerSupplyControl") is not ("0" or "0x0")) supplied += entry.CurrentSupplied;
        }

        if (supplied <= 0) return 0;
        return drawn > supplied ? 36 * supplied / drawn : 36 - 4 * drawn / supplied;
    }

    /// <summary>
    /// NET SYNC //P/N: counts the units that answer, reports duplicate addresses, then reads each single unit
    /// ("synchronizing unit at address A", then "address=A type= version= serial= catalog=").
    /// </summary>
    private List<(int, string)> NetSync(string text, Context context)
    {
        var (project, network) = NetworkAddress(text);
        if (FindNetwork(project, network) == null) throw NotFound(text);
        if (!project.OpenNetworks.Contains(network)) throw new CGateError(408, $"Network {network} is not open.");
        var byaddress = live.Where(u => u.Network == network).GroupBy(u => u.Address).OrderBy(g => g.Key).ToList();
        var steps = new List<StreamLine>
        {
            new(120, $"Net Sync: Unit count: {byaddress.Count}"),
            new(120, $"Net Sync: Units at:{string.Join(',', byaddress.Select(g => g.Key))}"),
        };
        var duplicates = byaddress.Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        if (duplicates.Count > 0) steps.Add(new(120, $"Net Sync: Unit errors at:{string.Join(',', duplicates)}"));
        foreach (var unit in byaddress.Where(g => g.Count() == 1).Select(g => g.Single()))
        {
            steps.Add(new(120, $"Net Sync: synchronizing unit at address {unit.Address}"));
            steps.Add(new(120, $"Net Sync: address={unit.Address} type={unit.UnitType} version={unit.Firmware} serial={unit.Serial} catalog={unit.CatalogNumber}", () => unit.Synced = DateTime.Now, 0));
        }

        steps.Add(new(200, $"OK: //{project.Name}/{network}"));
        context.Stream = steps;
        return null;
    }

    /// <summary>NET SYNCNEW //P/p/N U: reads the one unit at U into the network's model, unless it is there already.</summary>
    private List<(int, string)> NetSyncNew(string networktext, string address)
    {
        var (_, network, unitaddress) = LiveAddress($"{networktext}/{address}");
        if (!live.Any(u => u.Network == network && u.Address == unitaddress)) throw new CGateError(408, $"Unit at given address not found: {unitaddress}");
        var unit = LiveUnitAt($"{networktext}/{address}");
        if (unit.Synced != null) throw new CGateError(408, $"Unit already in model: {unitaddress}");
        unit.Synced = DateTime.Now;
        return One(303, $"OK: address={unit.Address} type={unit.UnitType} version={unit.Firmware} serial={unit.Serial} catalog={unit.CatalogNumber}");
    }

    /// <summary>
    /// NET UNRAVEL //P/N [MATCHDB]: at each address two or more units answer, the first stays and the others move to
    /// a free address (with MATCHDB, to the address the database gives their serial number when that is free).
    /// Every unit is then reported where it ended.
    /// </summary>
    private List<(int, string)> NetUnravel(string text, bool matchdb, Context context)
    {
        var (project, network) = NetworkAddress(text);
        var networknode = FindNetwork(project, network) ?? throw NotFound(text);
        if (!project.OpenNetworks.Contains(network)) throw new CGateError(408, $"Network {network} is not open.");
        var units = live.Where(u => u.Network == network).OrderBy(u => u.Address).ToList();
        var byaddress = units.GroupBy(u => u.Address).ToList();
        var duplicates = byaddress.Where(g => g.Count() > 1).ToList();
        var dbunits = networknode.Children.Where(n => n.Name == "Unit").ToList();
        var taken = new HashSet<int>(units.Select(u => u.Address));
        var indatabase = new HashSet<int>(dbunits.Select(n => int.TryParse(n.Get("Address"), out var a) ? a : -1));
        var steps = new List<StreamLine>
        {
            new(120, $"Unravel: Unit count: {units.Count}"),
            new(120, $"Unravel: Units at:{string.Join(',', byaddress.Select(g => g.Key))}"),
        };
        if (duplicates.Count > 0) steps.Add(new(120, $"Unravel: Errors at:{string.Join(',', duplicates.Select(g => g.Key))}"));
        steps.Add(new(120, "Unravel: Unravelling gateway units..."));
        var finals = units.ToDictionary(u => u, u => u.Address);
        foreach (var group in byaddress)
        {
            foreach (var unit in group.Skip(1))
            {
                var serial = Display(unit.Serial);
                var matched = matchdb && serial.Trim('0').Length > 0
                    ? dbunits.Where(n => Display(n.Get("SerialNumber")) == serial)
                        .Select(n => int.TryParse(n.Get("Address"), out var a) ? a : -1).FirstOrDefault(a => a is >= 0 and <= 254 && !taken.Contains(a), -1)
                    : -1;
                var target = matched >= 0 ? matched : Enumerable.Range(1, 254).Where(a => !taken.Contains(a)).OrderBy(indatabase.Contains).FirstOrDefault(-1);
                if (target < 0) throw new CGateError(409, "No free unit address left on the network.");
                taken.Add(target);
                finals[unit] = target;
                steps.Add(new(120, $"Unravel: Readdressed unit {unit.Serial} from address {group.Key} to address {target}", () =>
                {
                    unit.Address = target;
                    unit.Pp.Set("UnitAddress", $"0x{target:x}");
                }));
            }

            // Reported after the moves: the program pairs each move with the result whose address it moves from.
            steps.Add(new(120, $"Unravel: Unit at address {group.Key} left in place."));
        }

        steps.Add(new(120, "Unravel: Complete"));
        foreach (var unit in units.OrderBy(u => finals[u]))
        {
            steps.Add(new(120, $"Unravel: Unit object  address={finals[unit]} type={unit.UnitType} version={unit.Firmware} serial={unit.Serial} catalog={unit.CatalogNumber}"));
        }

        steps.Add(new(200, $"OK: //{project.Name}/{network}"));
        context.Stream = steps;
        return null;
    }

    private static string Display(string serial)
    {
        if (string.IsNullOrEmpty(serial)) return string.Empty;
        var split = serial.Split('.', 2);
        return split.Length == 2 ? split[0].PadLeft(8, '0') + split[1].PadLeft(4, '0') : serial.PadLeft(12, '0');
    }

    /// <summary>NET CHECKUNIT N U[,U…]: how many live units answer at each address.</summary>
    private List<(int, string)> CheckUnit(string networktext, string addresses)
    {
        var (project, network) = NetworkAddress(networktext);
        if (FindNetwork(project, network) == null) throw NotFound(networktext);
        if (!project.OpenNetworks.Contains(network)) throw new CGateError(408, $"Network {network} is not open.");
        return addresses.Split(',').Select(a =>
        {
            var address = int.Parse(a);
            var count = live.Count(u => u.Network == network && u.Address == address);
            var text = count switch { 0 => "No units", 1 => "Single unit", _ => "Duplicate units" };
            return (120, $"{text} detected at address: {address}");
        }).ToList();
    }

    /// <summary>
    /// CALCULATOR TEST N: the network's units in the project database against the catalog: current supplied by the
    /// units whose power supply is on, current drawn, the parallel impedance, and how many units the catalog knows.
    /// </summary>
    private List<(int, string)> Calculator(string networktext)
    {
        var (project, network) = NetworkAddress(networktext);
        var node = FindNetwork(project, network) ?? throw NotFound(networktext);
        if (!project.OpenNetworks.Contains(network)) throw new CGateError(408, $"Network {network} is not open.");
        int supplied = 0, drawn = 0, calculated = 0, notcalculated = 0;
        double admittance = 0;
        foreach (var unit in node.Children.Where(n => n.Name == "Unit"))
        {
            var entry = CatalogEntry(unit.Get("UnitType"), unit.Get("CatalogNumber"));
            if (entry == null)
            {
                notcalculated++;
                continue;
            }

            calculated++;
            drawn += entry.CurrentDrawn;
            var supply = unit.Children.FirstOrDefault(p => p.Name == "PP" && p.Get("Name") == "CBusPowerSupplyControl")?.Get("Value");
            if (supply is not ("0" or "0x0")) supplied += entry.CurrentSupplied;
            if (entry.Impedance > 0) admittance += 1.0 / entry.Impedance;
        }

        var impedance = admittance > 0 ? (int)Math.Round(1 / admittance) : 0;
        return
        [
            (134, $"current_supply={supplied}"),
            (134, $"current_consumption={drawn}"),
            (134, $"impedance={impedance}"),
            (134, $"units_calculated={calculated}"),
            (134, $"units_not_calculated={notcalculated}"),
        ];
    }

    private sealed class LiveUnit(int network, int address, string unittype, string catalognumber, string serial, string firmware, PpValues pp)
    {
        public int Network { get; } = network;
        public int Address { get; set; } = address;
        public string UnitType { get; } = unittype;
        public string CatalogNumber { get; } = catalognumber;
        public string Serial { get; } = serial;
        public string Firmware { get; } = firmware;
        public PpValues Pp { get; } = pp;

        /// <summary>Channel values the unit reports (conduction, fault flags).</summary>
        public Dictionary<string, string> Values { get; } = new();

        public DateTime? Synced { get; set; }

        /// <summary>Set once a PP SAVE has written the unit.</summary>
        public bool Programmed { get; set; }
    }

    private sealed class ErrorReport(int network, int application, int device, int channel, int unit)
    {
        public int Network { get; } = network;
        public int Application { get; } = application;
        public int Device { get; } = device;
        public int Channel { get; } = channel;
        public int Unit { get; } = unit;
        public int Category { get; set; }
        public int Severity { get; set; }
        public int DataByte2 { get; set; }
        public bool Acknowledged { get; set; }
    }
}
