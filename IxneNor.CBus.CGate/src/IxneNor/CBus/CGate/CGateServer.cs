/*
 * Describes how to reach a C-Gate server: the host, connection type, timeout and SSL flag. It also
 * holds a plain and an SSL port for each of the command, event, status-change and config-change
 * channels. Every field starts from a public Default constant, so a parameterless instance is
 * already complete. Setters clamp out-of-range values instead of rejecting them, and raise change
 * notifications through ReactiveUI. ToString combines the connection type, SSL flag, host and
 * command port into one address.
 */
using System.ComponentModel.DataAnnotations;

using ReactiveUI;

using IxneNor.CBus.Core;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate;

public class CGateServer : BaseModel
{
    public const string DefaultHost = "localhost";
    public const int DefaultCommandPort = 20023;
    public const int DefaultCommandSslPort = 20123;
    public const int DefaultEventPort = 20024;
    public const int DefaultEventSslPort = 20124;
    public const int DefaultStatusChangePort = 20025;
    public const int DefaultStatusChangeSslPort = 20125;
    public const int DefaultConfigChangePort = 20026;
    public const int DefaultConfigChangeSslPort = 20126;
    public const CGateConnectionType DefaultConnectionType = CGateConnectionType.CommandApi;
    public const int DefaultRestPort = 3200;
    public const int DefaultRestSslPort = 3201;
    public const int DefaultTimeOut = 30;
    public const bool DefaultUseSsl = true;

    /// <summary>
    /// These backing fields take the Default constants, which is what the constructors that set
    /// only some values rely on for the rest.
    /// </summary>
    private int commandport = DefaultCommandPort;
    private int commandsslport = DefaultCommandSslPort;
    private int configchangeport = DefaultConfigChangePort;
    private int configchangesslport = DefaultConfigChangeSslPort;
    private CGateConnectionType connectiontype = DefaultConnectionType;
    private int eventport = DefaultEventPort;
    private int eventsslport = DefaultEventSslPort;
    private string host = DefaultHost;
    private int statuschangeport = DefaultStatusChangePort;
    private int statuschangesslport = DefaultStatusChangeSslPort;
    private int timeout = DefaultTimeOut;
    private bool usessl = DefaultUseSsl;

    public CGateServer()
    {
    }

    // Create a C-Bus interface
    public CGateServer(string host)
    {
        Log.Debug("host = " + host);
        Host = host;
    }

    // Create a C-Bus interface
    public CGateServer(string host, int commandport, int commandsslport, bool usessl)
    {
        Log.Debug("host = " + host);
        Log.Debug($"{nameof(commandport)} = {commandport}");
        Log.Debug($"{nameof(commandsslport)} = {commandsslport}");
        Log.Debug($"{nameof(usessl)} = {usessl}");
        Host = host;
        CommandPort = commandport;
        CommandSslPort = commandsslport;
        UseSsl = usessl;
    }

    /// <summary>
    /// The Range attribute only describes the limits for validators. The setter enforces them
    /// itself by clamping: -5 becomes 0, and anything above MAX_NETWORK_PORT becomes
    /// MAX_NETWORK_PORT.
    /// </summary>
    [Range(0, CBusConstants.MAX_NETWORK_PORT)]
    public int CommandPort
    {
        get => commandport;
        set
        {
            CheckPortNumber(ref value);
            this.RaiseAndSetIfChanged(ref commandport, value);
        }
    }

    [Range(0, CBusConstants.MAX_NETWORK_PORT)]
    public int CommandSslPort
    {
        get => commandsslport;
        set
        {
            CheckPortNumber(ref value);
            this.RaiseAndSetIfChanged(ref commandsslport, value);
        }
    }

    [Range(0, CBusConstants.MAX_NETWORK_PORT)]
    public int ConfigChangePort
    {
        get => configchangeport;
        set
        {
            CheckPortNumber(ref value);
            this.RaiseAndSetIfChanged(ref configchangeport, value);
        }
    }

    [Range(0, CBusConstants.MAX_NETWORK_PORT)]
    public int ConfigChangeSslPort
    {
        get => configchangesslport;
        set
        {
            CheckPortNumber(ref value);
            this.RaiseAndSetIfChanged(ref configchangesslport, value);
        }
    }

    public CGateConnectionType ConnectionType
    {
        get => connectiontype;
        set => this.RaiseAndSetIfChanged(ref connectiontype, value);
    }

    [Range(0, CBusConstants.MAX_NETWORK_PORT)]
    public int EventPort
    {
        get => eventport;
        set
        {
            CheckPortNumber(ref value);
            this.RaiseAndSetIfChanged(ref eventport, value);
        }
    }

    [Range(0, CBusConstants.MAX_NETWORK_PORT)]
    public int EventSslPort
    {
        get => eventsslport;
        set
        {
            CheckPortNumber(ref value);
            this.RaiseAndSetIfChanged(ref eventsslport, value);
        }
    }

    public string Host
    {
        get => host;
        set => this.RaiseAndSetIfChanged(ref host, value);
    }

    [Range(0, CBusConstants.MAX_NETWORK_PORT)]
    public int StatusChangePort
    {
        get => statuschangeport;
        set
        {
            CheckPortNumber(ref value);
            this.RaiseAndSetIfChanged(ref statuschangeport, value);
        }
    }

    [Range(0, CBusConstants.MAX_NETWORK_PORT)]
    public int StatusChangeSslPort
    {
        get => statuschangesslport;
        set
        {
            CheckPortNumber(ref value);
            this.RaiseAndSetIfChanged(ref statuschangesslport, value);
        }
    }

    /// <summary>
    /// The setter clamps to 0..10800, matching the Range attribute: 20000 is stored as 10800 and -1
    /// as 0.
    /// </summary>
    [Range(0, 10800)]
    public int TimeOut
    {
        get => timeout;
        set
        {
            if (value < 0)
            {
                value = 0;
            }
            else if (value > 10800)
            {
                value = 10800;
            }
            this.RaiseAndSetIfChanged(ref timeout, value);
        }
    }

    public bool UseSsl
    {
        get => usessl;
        set => this.RaiseAndSetIfChanged(ref usessl, value);
    }

    /// <summary>
    /// Takes the value by reference so each setter stores the clamped number; values already in
    /// range pass through unchanged.
    /// </summary>
    private static void CheckPortNumber(ref int value)
    {
        if (value < 0)
        {
            value = 0;
        }
        else if (value > CBusConstants.MAX_NETWORK_PORT)
        {
            value = CBusConstants.MAX_NETWORK_PORT;
        }
    }

    public override string ToString()
    {
        string scheme;
        if (ConnectionType == CGateConnectionType.CommandApi)
        {
            scheme = UseSsl ? "tcps://" : "tcp://";
        }
        else
        {
            scheme = UseSsl ? "https://" : "http://";
        }

        int port = UseSsl ? CommandSslPort : CommandPort;

        return $"{scheme}{Host}:{port}";
    }
}
