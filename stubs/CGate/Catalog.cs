// Stand-in for the C-Gate server (see Program.cs): its small unit catalog (PP GET_UNIT_CATALOG), the PP values each
// unit type starts with, and CONVERTUNIT. The entries are this stand-in's own: the unit types the program handles,
// with made-up catalog figures.
using System.Globalization;
using System.Xml.Linq;

namespace CGateStandIn;

public sealed partial class CGateStandInServer
{
    /// <summary>What a catalog entry is, for its PP values: channels with group addresses, dimmer modes, keys.</summary>
    private enum UnitKind { Relay, Dimmer, Key, Interface, Bridge, Controller, Gateway }

    private sealed record CatalogUnit(
        string UnitType, string CatalogNumber, string Description, string Category, UnitKind Kind, int Channels,
        int Impedance, int CurrentDrawn, int CurrentSupplied, bool HasClock, bool HasBurden, string Firmware, string Maker = "C-Bus", bool Hidden = false);

    private static readonly CatalogUnit[] Catalog =
    [
        new("RELDN4A", "5504RDN", "DIN Rail Relay, 4 Channel, switchable C-Bus power supply", "Output - Relay", UnitKind.Relay, 4, 8000, 18, 200, true, true, "2.1.0"),
        new("RELDN8A", "5508RDN", "DIN Rail Relay, 8 Channel, switchable C-Bus power supply", "Output - Relay", UnitKind.Relay, 8, 8000, 20, 200, true, true, "2.1.0"),
        new("RELDN16A", "5516RDN", "DIN Rail Relay, 16 Channel, switchable C-Bus power supply", "Output - Relay", UnitKind.Relay, 16, 8000, 24, 200, true, true, "2.1.0"),
        new("DIMDD4", "5504D2D", "DIN Rail Digital Dimmer, 4 Channel, switchable C-Bus power supply", "Output - Dimmer", UnitKind.Dimmer, 4, 8000, 22, 200, true, true, "3.2.0"),
        new("DIMDD8", "5508D1D", "DIN Rail Digital Dimmer, 8 Channel, switchable C-Bus power supply", "Output - Dimmer", UnitKind.Dimmer, 8, 8000, 25, 200, true, true, "3.2.0"),
        new("DIMDN8", "5508D1A", "DIN Rail Dimmer, 8 Channel (earlier model)", "Output - Dimmer", UnitKind.Dimmer, 8, 8000, 30, 0, false, false, "1.4.0"),
        new("KEYB2A", "5082GF", "Key Input Unit, 2 Key", "Input - Key Unit", UnitKind.Key, 2, 25000, 18, 0, false, false, "1.2.0"),
        new("KEYB4A", "5084GF", "Key Input Unit, 4 Key", "Input - Key Unit", UnitKind.Key, 4, 25000, 18, 0, false, false, "1.2.0"),
        new("KEYB6A", "5086GF", "Key Input Unit, 6 Key", "Input - Key Unit", UnitKind.Key, 6, 25000, 18, 0, false, false, "1.2.0"),
        new("PCINTU", "5500PCU", "DIN Rail USB PC Interface", "System - Interface", UnitKind.Interface, 0, 30000, 15, 0, true, true, "4.3.0"),
        new("PC_CNICD", "5500CN2", "DIN Rail Network Interface", "System - Interface", UnitKind.Interface, 0, 30000, 20, 0, true, true, "1.3.0"),
        new("BRIDGE2N", "5500NB", "Network Bridge, DIN rail", "System - Bridge", UnitKind.Bridge, 0, 30000, 20, 0, true, true, "4.1.0"),
        new("BRIDGE2F", "5500NB", "Network Bridge, far side (on the bridged network)", "System - Bridge", UnitKind.Bridge, 0, 30000, 20, 0, true, true, "4.1.0", Hidden: true),
        new("PC_NAC", "5500NAC", "Network Automation Controller, its PC interface", "System - Controller", UnitKind.Controller, 0, 30000, 0, 0, false, false, "1.10.0", Hidden: true),
        new("SYS_NAC", "5500NAC", "Network Automation Controller", "System - Controller", UnitKind.Controller, 0, 30000, 18, 0, true, false, "1.10.0"),
        new("SYS_DAL2", "5502DAL", "DALI-2 Gateway, 2 lines", "Output - DALI Gateway", UnitKind.Gateway, 2, 30000, 20, 0, true, false, "5.0.4"),
    ];

    /// <summary>By UnitType first: one catalog number may list several unit types (a bridge's two sides).</summary>
    private static CatalogUnit CatalogEntry(string unittype, string catalognumber) =>
        Catalog.FirstOrDefault(c => c.UnitType.Equals(unittype ?? string.Empty, StringComparison.OrdinalIgnoreCase))
        ?? Catalog.FirstOrDefault(c => c.CatalogNumber.Equals(catalognumber ?? string.Empty, StringComparison.OrdinalIgnoreCase));

    /// <summary>PP GET_UNIT_CATALOG: the catalog as XML, one 347 line each, between 343 and 344.</summary>
    private static List<(int, string)> CatalogLines()
    {
        static string Flag(bool b) => b ? "true" : "false";
        var document = new XElement("CBusUnits",
            new XElement("Units", Catalog.Select(c => new XElement("Unit",
                new XElement("UnitTitle", (c.Hidden ? "HideInCatalog=true;" : string.Empty) + $"Category={c.Category}"),
                new XElement("Description", c.Description),
                new XElement("CatalogNumber", c.CatalogNumber),
                new XElement("AlternativeCatalogNumbers", string.Empty),
                new XElement("FirmwareRevisions", new XElement("Revision",
                    new XElement("UnitType", c.UnitType),
                    new XElement("MinVersion", c.Firmware),
                    new XElement("MaxVersion", c.Firmware),
                    new XElement("UnitSpecName", c.UnitType),
                    new XElement("ClassName", c.Kind.ToString()),
                    new XElement("IsInternal", "false"),
                    new XElement("IsDefault", "true"))),
                new XElement("InputCount", c.Kind == UnitKind.Key ? c.Channels : 0),
                new XElement("OutputCount", c.Kind is UnitKind.Relay or UnitKind.Dimmer ? c.Channels : 0),
                new XElement("GroupCount", c.Channels),
                new XElement("Impedance", c.Impedance),
                new XElement("HasClock", Flag(c.HasClock)),
                new XElement("HasBurden", Flag(c.HasBurden)),
                new XElement("CurrentDrawn", c.CurrentDrawn),
                new XElement("CurrentSupplied", c.CurrentSupplied),
                new XElement("IsAddressable", "true"),
                new XElement("HasJumpers", "false")))),
            new XElement("Calculator",
                new XElement("MaxSupplyCurrent", 2000),
                new XElement("MinImpedance", 400),
                new XElement("MaxImpedance", 10000)),
            new XElement("FileVersion", "1.0"),
            new XElement("Author", "C-Gate stand-in"),
            new XElement("Status", "Released"),
            new XElement("ApprovalDate", StartTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));

        var lines = new List<(int, string)> { (343, "Begin XML Snippet") };
        lines.AddRange(document.ToString().Split('\n').Select(l => (347, l.TrimEnd('\r'))));
        lines.Add((344, "End XML Snippet"));
        return lines;
    }

    /// <summary>
    /// The PP values a unit type starts with, in the forms the property models read and write back (so that a unit
    /// just loaded is not modified): Application (four application bytes), per channel i (from 0) Ch{i}GroupAddress
    /// and Ch{i}AppIndexForGroupAddress, Ch{i}DimmerMode for dimmers; for relays and dimmers the error-reporting
    /// values (hex; groups, selectors and thresholds 0xff, none), ErrorReportingEnable and the measurement broadcast
    /// options (0 or 1) and each logic group's LogicGA{g}Variable (bits); CBusPowerSupplyControl (decimal, the models
    /// read it so), ClockGenEnable and Burden (0 or 1) where the unit has them; a digital dimmer's four custom lamp
    /// profiles (DimChProfile{p}*) and user dimming curves (UserDimCurve{A-D}X/Y); a bridge's Application (two bytes),
    /// ApplicationConnectEnabled, BridgeAddress (seven networks) and BridgeCount; a key unit's thresholds, scenes,
    /// sequences, profiles, keys, widgets and colours; a DALI gateway's Project; a live unit also holds its UnitName and
    /// SerialNumber.
    /// </summary>
    private static PpValues PpDefaults(string unittype, string serial, bool live)
    {
        var values = new PpValues();
        var entry = Catalog.FirstOrDefault(c => c.UnitType.Equals(unittype, StringComparison.OrdinalIgnoreCase));
        if (live)
        {
            values.Set("UnitName", "NEWUNIT");
            var split = (serial ?? string.Empty).Split('.', 2);
            var number = split.Length == 2 && long.TryParse(split[0], out var shop) && long.TryParse(split[1], out var part) ? (shop << 12) | part : 0;
            values.Set("SerialNumber", string.Join(' ', Enumerable.Range(0, 4).Select(i => $"0x{(number >> (24 - 8 * i)) & 0xff:x}")));
        }

        if (entry == null) return values;
        if (entry.Kind is UnitKind.Relay or UnitKind.Dimmer or UnitKind.Key) values.Set("Application", "0x38 0xff 0xff 0xff");
        if (entry.Kind is UnitKind.Relay or UnitKind.Dimmer)
        {
            for (var i = 0; i < entry.Channels; i++)
            {
                values.Set($"Ch{i}GroupAddress", "0xff");
                values.Set($"Ch{i}AppIndexForGroupAddress", "0 0");
                if (entry.Kind == UnitKind.Dimmer) values.Set($"Ch{i}DimmerMode", "0");
            }
        }

        if (entry.Kind is UnitKind.Relay or UnitKind.Dimmer)
        {
            foreach (var n in new[] { "DeviceID", "ErrorReportingEnableLevel", "ErrorReportingRegularReportInterval" }) values.Set(n, "0x0");
            foreach (var n in new[]
            {
                "ErrorReportingEnableGroup", "ErrorReportingTriggerGroup", "ErrorReportingResendActionSelector", "ErrorReportingAcknowledgeAllActionSelector",
                "CBusVoltWarningSetThreshold", "CBusVoltWarningClearThreshold", "CBusVoltCriticalSetThreshold", "CBusVoltCriticalClearThreshold",
                "PowerSupplyWarningSetThreshold", "PowerSupplyWarningClearThreshold", "UnitOverTempSetThreshold", "UnitOverTempClearThreshold",
            })
            {
                values.Set(n, "0xff");
            }

            foreach (var n in new[]
            {
                "ErrorReportingEnable", "MeasurementRegularBroadcastOptLampHrs", "MeasurementRegularBroadcastOptPowerSupplyCurrent",
                "MeasurementRegularBroadcastOptCBusVolt", "MeasurementRegularBroadcastOptUnitTemp",
            })
            {
                values.Set(n, "0");
            }

            // Application index 1 (two bits, least significant first), no power recovery, the rest ones.
            for (var g = 1; g <= 4; g++) values.Set($"LogicGA{g}Variable", "0 0 0 1 1 1 1 1");
        }

        // The four custom lamp profiles and user dimming curves of a digital dimmer, at the values a new custom slot
        // starts with (two bytes each, least significant first); a curve is one point then seven unused ones.
        if (entry.UnitType is "DIMDD4" or "DIMDD8")
        {
            for (var p = 1; p <= 4; p++)
            {
                foreach (var (name, value) in new[]
                {
                    ("MinimumConduction", 1800), ("MaximumConduction", 8000), ("FadeWhenOnStepSize", 124), ("FadeToOffStepSize", 124),
                    ("StartupDurationCycles", 0), ("StartupConduction", 3000), ("StartupFadeStepSize", 100), ("StartupFadeToTargetStepSize", 200),
                })
                {
                    values.Set($"DimChProfile{p}{name}", TwoBytes(value));
                }
            }

            foreach (var curve in "ABCD")
            {
                values.Set($"UserDimCurve{curve}X", string.Join(' ', Enumerable.Repeat(TwoBytes(0xffff), 8)));
                values.Set($"UserDimCurve{curve}Y", string.Join(' ', Enumerable.Repeat(TwoBytes(0xffff), 7).Prepend(TwoBytes(0x251c))));
            }
        }

        if (entry.UnitType is "DIMDD4" or "DIMDD8") values.Set("MeasurementRegularBroadcastOptChTemp", "0");

        // A key unit: thresholds none; eight empty scenes and four empty sequences, each an entry of three bytes at
        // its offset at the head of its bucket.
        if (entry.Kind == UnitKind.Key)
        {
            foreach (var n in new[]
            {
                "CBusVoltWarningSetThreshold", "CBusVoltWarningClearThreshold", "CBusVoltCriticalSetThreshold", "CBusVoltCriticalClearThreshold",
                "UnitOverTemperatureSetThreshold", "UnitOverTemperatureClearThreshold",
            })
            {
                values.Set(n, "0xff");
            }

            foreach (var n in new[]
            {
                "ErrorReportingEnableGroup", "ErrorReportingTriggerGroup", "ErrorReportingResendActionSelector", "ErrorReportingAcknowledgeAllActionSelector",
                "MeasurementRequestTriggerGroup", "ProfileEnableGroup", "CorridorLinkingLinkGroup", "CorridorLinkingCorridorGroup", "CorridorLinkingOfficeGroup",
                "IndicatorActiveBrightnessControlGroup", "IndicatorIdleBrightnessControlGroup",
            })
            {
                values.Set(n, "0xff");
            }

            foreach (var n in new[]
            {
                "DeviceID", "ErrorReportingEnableLevel", "ErrorReportingRegularReportInterval", "ProfileEnableGroupRestoreLevel", "IdleTimeout", "CorridorTimer",
                "TemperatureOffset", "TemperatureStabilisationDelay", "IndicatorActiveBrightness", "IndicatorIdleBrightness",
                "ControlGroupOptionsApplicationIndexForCorridorLinkingGroups", "ControlGroupOptionsApplicationIndexForSensorAlarmGroups",
                "ControlGroupOptionsApplicationIndexForIndicatorControlGroups",
            })
            {
                values.Set(n, "0x0");
            }

            values.Set("NetworkPathForErrorReportsAndMeasurements", string.Join(' ', Enumerable.Repeat("0xff", 6)));
            values.Set("FeatureEnableLinkedWidgets", string.Join(' ', Enumerable.Repeat("0x0", 4)));

            // Four profiles (the first one used), no key assigned to a widget and no indicator; four custom functions
            // that do nothing; eight empty sequence labels.
            for (var p = 0; p < 4; p++)
            {
                values.Set($"ProfileUsedMaskProfile{p}", p == 0 ? "1" : "0");
                values.Set($"KeyToWidgetAssignmentBitmaskArrayProfile{p}", string.Join(' ', Enumerable.Repeat("0x0", 8)));
                values.Set($"IndicatorAssignmentProfile{p}", string.Join(' ', Enumerable.Repeat("0xff", 8)));
                values.Set($"CustomKeyFunction{p}", string.Join(' ', Enumerable.Repeat("0x0", 4)));
            }

            for (var l = 0; l < 8; l++) values.Set($"SequenceStringsLabel{l}", string.Empty);

            // Sixteen unused widgets (type 0xff), indicators on colour 1 and off colour 0, restore level 0, each with the
            // unused widget's fourteen setting bytes.
            values.Set("WidgetPropertiesWidgetType", string.Join(' ', Enumerable.Repeat("0xff", 16)));
            values.Set("WidgetPropertiesIndicatorOnColour", string.Join(' ', Enumerable.Repeat("0x1", 16)));
            values.Set("WidgetPropertiesIndicatorOffColour", string.Join(' ', Enumerable.Repeat("0x0", 16)));
            values.Set("WidgetRestoreLevels", string.Join(' ', Enumerable.Repeat("0x0", 16)));
            for (var w = 0; w < 16; w++)
            {
                values.Set($"WidgetPropertiesSpecificPropertyStructBucket{w}", "0xff 0x8 0x2c 0x1 0x0 0x0 0xff 0x2 0x0 0xff 0xff 0xff 0xff 0xff");
            }

            foreach (var n in new[] { "UserColourSaturation", "UserColourAngle", "UserColourSextant" }) values.Set(n, "0x0 0x0");
            values.Set("SceneCount", "0x8");
            values.Set("SceneOffsets", string.Join(' ', Enumerable.Range(0, 8).Select(i => $"0x{3 * i:x}")));
            values.Set("SceneBucket", string.Join(' ', Enumerable.Repeat("0x0 0xff 0x0", 8).Concat(Enumerable.Repeat("0xff", 216 - 24))));
            values.Set("SequenceCount", "0x4");
            values.Set("SequenceOffsets", string.Join(' ', Enumerable.Range(0, 4).Select(i => $"0x{3 * i:x}")));
            values.Set("SequenceBucket", string.Join(' ', Enumerable.Repeat("0x80 0xff 0x0", 4).Concat(Enumerable.Repeat("0xff", 172 - 12))));
        }

        // A bridge passes no application and no network on by default.
        if (entry.Kind == UnitKind.Bridge)
        {
            values.Set("Application", "0xff 0xff");
            values.Set("ApplicationConnectEnabled", "0");
            values.Set("BridgeAddress", string.Join(' ', Enumerable.Repeat("0xff", 7)));
            values.Set("BridgeCount", "0x0");
        }

        // A DALI gateway keeps the name of the project it was programmed from: none yet.
        if (entry.Kind == UnitKind.Gateway) values.Set("Project", string.Empty);

        if (entry.CurrentSupplied > 0) values.Set("CBusPowerSupplyControl", "1");
        if (entry.HasClock) values.Set("ClockGenEnable", "0");
        if (entry.HasBurden) values.Set("Burden", "0");
        return values;
    }

    /// <summary>A two-byte PP value: low byte then high byte, each in hex without leading zeros ("0x8 0x7" for 1800).</summary>
    private static string TwoBytes(int value) => $"0x{value & 0xff:x} 0x{(value >> 8) & 0xff:x}";

    /// <summary>A database unit given its UnitType gets that type's PP values, if it has none yet.</summary>
    private void SetUnitPp(Node unit, string unittype)
    {
        if (unit.Children.Any(c => c.Name == "PP")) return;
        foreach (var (name, value) in PpDefaults(unittype, null, live: false).Items)
        {
            var pp = unit.Add(new Node("PP", NewOid()));
            pp.Set("Name", name);
            pp.Set("Value", value);
        }
    }

    /// <summary>
    /// CONVERTUNIT CONVERT 1 N/p/U UnitType CatalogNumber: the database unit becomes the other type; PP values both
    /// types have are kept, the new type's others start at its defaults, and the old type's others go.
    /// </summary>
    private List<(int, string)> ConvertUnit(string[] t)
    {
        var unit = Unit(Arg(t, 3));
        var entry = Catalog.FirstOrDefault(c => c.UnitType.Equals(Arg(t, 4), StringComparison.OrdinalIgnoreCase)) ?? throw NotFound("unit type " + t[4]);
        var old = unit.Children.Where(c => c.Name == "PP").ToDictionary(c => c.Get("Name"), c => c.Get("Value"));
        unit.Children.RemoveAll(c => c.Name == "PP");
        unit.Set("UnitType", entry.UnitType);
        unit.Set("CatalogNumber", t.Length > 5 ? Rest(t, 5) : entry.CatalogNumber);
        unit.Set("FirmwareVersion", entry.Firmware);
        SetUnitPp(unit, entry.UnitType);
        foreach (var pp in unit.Children.Where(c => c.Name == "PP"))
        {
            if (old.TryGetValue(pp.Get("Name"), out var value)) pp.Set("Value", value);
        }

        return One(200, "OK: " + t[3]);
    }
}
