/*
 * Static helpers for finding, probing, starting and stopping a C-Gate server.
 * StartLocalCGateInstance depends on GetCGateInstallFolder, which reads the Windows registry.
 * IsCGateServerRunning checks reachability with a short TCP connect, and IsLocalIpAddress compares
 * resolved addresses with the machine's own. ShutdownCGateInstance talks the command protocol
 * directly over a raw socket. All of them log through one NLog logger for the class.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Microsoft.Win32;

using IxneNor.CBus.Core;

using NLog;

namespace IxneNor.CBus.CGate;
public static class CGateUtilities
{
    private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Checks the uninstall key in the native registry view first, then under Wow6432Node, and the
    /// first InstallLocation that is a string wins. When neither holds one, the empty string it
    /// returns makes StartLocalCGateInstance fail its Directory.Exists check.
    /// </summary>
    public static string GetCGateInstallFolder()
    {
        // Check for the 64-bit version first
        string? cgatefolder = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\C-Gate_is1", "InstallLocation", null) as string;
        if (cgatefolder is not null)
        {
            log.Debug(@"Found C-Gate installation folder in HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\C-Gate_is1");
            log.Debug("InstallLocation = " + cgatefolder);
            return cgatefolder;
        }

        // Check for the 32-bit version
        cgatefolder = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\C-Gate_is1", "InstallLocation", null) as string;
        if (cgatefolder is not null)
        {
            log.Debug(@"Found C-Gate installation folder in HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\C-Gate_is1");
            log.Debug("InstallLocation = " + cgatefolder);
            return cgatefolder;
        }

        log.Warn("Failed to find C-Gate installation folder");
        return string.Empty;
    }

    public static bool IsCGateServerRunning(CGateServer server)
    {
        if (server == null)
        {
            throw new ArgumentNullException(nameof(server));
        }

        log.Debug("Resolving host details for " + server.Host);
        // Name resolution runs before the try block, so a failed lookup surfaces as an exception
        // rather than as false, and an empty result throws ConnectionException. Only the first
        // resolved address and the non-SSL CommandPort are probed.
        IPHostEntry hostentry = Dns.GetHostEntry(server.Host);
        if (hostentry.AddressList.Length == 0)
        {
            throw new ConnectionException("Unable to resolve the server address");
        }

        IPAddress address = hostentry.AddressList[0];
        int port = server.CommandPort;

        log.Debug($"{nameof(address)} = {address}, {nameof(port)} = {port}");

        try
        {
            using TcpClient client = new();
            // If the connect has not finished within 1000 ms, Wait returns false and this reports
            // not running. A refused connect faults the task, so Wait throws an AggregateException
            // wrapping a SocketException, which is handled below.
            if (!client.ConnectAsync(address, port).Wait(1000))
            {
                return false;
            }

            log.Info($"Server at {address}:{port} is reachable. C-Gate is running.");
            return true;
        }
        catch (SocketException)
        {
            log.Info($"Server at {address}:{port} is unreachable. C-Gate is not running.");
            return false;
        }
        catch (AggregateException ex) when (ex.InnerException is SocketException)
        {
            log.Info($"Server at {address}:{port} is unreachable. C-Gate is not running.");
            return false;
        }
    }

    /// <summary>
    /// Returns true at the first resolved address that is loopback or equals one of this machine's
    /// addresses, e.g. "localhost" resolving to 127.0.0.1.
    /// </summary>
    public static bool IsLocalIpAddress(string host)
    {
        log.Debug("host = " + host);
        IPAddress[] hostaddresses = Dns.GetHostAddresses(host);
        IPAddress[] localaddresses = Dns.GetHostAddresses(Dns.GetHostName());
        foreach (IPAddress hostaddress in hostaddresses)
        {
            // Check if this is a loopback address
            if (IPAddress.IsLoopback(hostaddress))
            {
                log.Debug("Host " + host + " represents a local IP address (loopback)");
                return true;
            }

            if (localaddresses.FirstOrDefault(localaddress => localaddress.Equals(hostaddress)) is not null)
            {
                log.Debug($"Host {host} represents a local IP address ({hostaddress})");
                return true;
            }
        }
        log.Debug("Host " + host + " does not represent a local IP address");
        return false;
    }

    public static ushort PortStringToUInt16(string value)
    {
        log.Debug("value = " + value);
        // TryParse fails both for non-numeric text and for numbers outside the ushort range such
        // as "70000", and either case becomes a FormatException.
        if (!ushort.TryParse(value, out ushort port))
        {
            throw new FormatException("\"" + value + "\" is not a valid port value");
        }

        if ((int)port is < 0 or > CBusConstants.MAX_NETWORK_PORT)
        {
            throw new ArgumentOutOfRangeException("value", "" + port + " is outside the valid port range 0..65535");
        }

        return port;
    }

    /// <summary>
    /// Runs a fixed exchange: read the greeting, send SHUTDOWN, read the confirmation prompt, send
    /// CONFIRM. Each check uses a single Read of at most 1024 bytes, so the expected text must
    /// arrive in that one read. A mismatch throws a plain Exception, and only a SocketException is
    /// logged before being rethrown.
    /// </summary>
    public static void ShutdownCGateInstance(string host, ushort port)
    {
        if (string.IsNullOrWhiteSpace(host))
        {
            // Null, empty and whitespace-only hosts are all rejected with ArgumentNullException.
            throw new ArgumentNullException(nameof(host));
        }

        if ((int)port is < 0 or > CBusConstants.MAX_NETWORK_PORT)
        {
            throw new ArgumentOutOfRangeException($"{port} is outside the valid port range 0..65535");
        }

        try
        {
            byte[] shutdownmessage = Encoding.ASCII.GetBytes("SHUTDOWN\r\n");
            byte[] confirmmessage = Encoding.ASCII.GetBytes("CONFIRM\r\n");
            byte[] buffer = new byte[1024];
            string receivedmessage = string.Empty;
            int bytesreceived;

            string expectedgreeting = "201 Service ready:";
            string expectedconfirmrequest = "600 Critical operation. Type CONFIRM to continue.";

            using TcpClient tcpclient = new(host, port);
            NetworkStream ns = tcpclient.GetStream();

            // Read greeting message
            bytesreceived = ns.Read(buffer, 0, buffer.Length);
            receivedmessage = Encoding.ASCII.GetString(buffer, 0, bytesreceived);
            // The test is a case-insensitive substring search, so extra text around the greeting
            // is accepted.
            if (!receivedmessage.Contains(expectedgreeting, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("C-Gate did not respond in the expected manner");
            }

            // Send the shutdown command
            ns.Write(shutdownmessage, 0, shutdownmessage.Length);

            // Read and verify the shutdown response
            bytesreceived = ns.Read(buffer, 0, buffer.Length);
            receivedmessage = Encoding.ASCII.GetString(buffer, 0, bytesreceived);
            if (!receivedmessage.Contains(expectedconfirmrequest, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("C-Gate did not respond to shutdown command in the expected manner");
            }

            // Send the confirmation
            ns.Write(confirmmessage, 0, confirmmessage.Length);
        }
        catch (SocketException ex)
        {
            log.Error(ex.GetType().Name + " - " + ex.Message);
            throw;
        }
    }

    public static bool StartLocalCGateInstance()
    {
        // Find the C-Gate installation folder
        string cgatefolder = GetCGateInstallFolder();
        log.Debug("cgatefolder = " + cgatefolder);
        // When no installation was found the folder is the empty string, which Directory.Exists
        // reports as missing, so this throws.
        if (!Directory.Exists(cgatefolder))
        {
            throw new DirectoryNotFoundException("C-Gate installation folder does not exist");
        }

        // Confirm the C-Gate executable exists
        string cgateexe = Path.Combine(cgatefolder, "CGate.exe");
        log.Debug("cgateexe = " + cgateexe);
        if (!File.Exists(cgateexe))
        {
            throw new FileNotFoundException(null, cgateexe);
        }

        log.Info("Found C-Gate installation in " + cgatefolder);
        log.Info("Running " + cgateexe);
        // Shell execution is needed for the runas verb, which asks Windows to start CGate.exe
        // elevated from its install folder.
        ProcessStartInfo startinfo = new()
        {
            FileName = cgateexe,
            UseShellExecute = true, // We need to do this so we can pass the "Verb" value
            Verb = "runas",
            WorkingDirectory = cgatefolder
        };

        Process cgateprocess = new()
        {
            StartInfo = startinfo
        };

        // Start returns false when no new process was started, and that is reported as failure
        // rather than thrown.
        bool started = cgateprocess.Start();
        if (started)
        {
            log.Info("Local C-Gate process started successfully.");
            return true;
        }
        else
        {
            log.Info("Local C-Gate process failed to start.");
            return false;
        }
    }
}
