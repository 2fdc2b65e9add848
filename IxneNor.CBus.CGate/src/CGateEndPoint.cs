/*
 * Wraps a TCP socket, optionally inside TLS, as a line-based UTF-8 text channel. AcceptAsync or
 * Connect produces the socket, and the constructor finishes any TLS handshake before starting a
 * background loop that passes each received line to a callback. WriteLine and both Shutdown
 * overloads share one lock and the closing flag, so once shutdown has begun, later writes are
 * dropped. When the peer ends the stream, the read loop shuts down both directions, while the
 * public Shutdown only stops sending.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate.CommandApi;

internal class CGateEndPoint : BaseModel, IDisposable
{
    private bool closing;
    private bool disposed;
    private readonly Socket socket;
    private readonly StreamReader reader;
    private readonly StreamWriter writer;
    private readonly object lockobject = new();

    /// <summary>
    /// The TLS handshake runs synchronously here, so construction blocks until authentication
    /// finishes and throws if it fails. In server mode the certificate comes from a direct call to
    /// SelectLocalCertificate with placeholder arguments.
    /// </summary>
    private CGateEndPoint(Socket socket, bool usessl, bool isserver, Action<CGateEndPoint, string>? readcallback)
    {
        this.socket = socket;
        Stream stream;

        if (usessl)
        {
            Log.Debug("Creating SSL stream connection");
            NetworkStream networkStream = new(socket);

            SslStream sslStream = new(networkStream, false,
                ValidateRemoteCertificate, SelectLocalCertificate);

            if (isserver)
            {
                sslStream.AuthenticateAsServer(SelectLocalCertificate(sslStream, string.Empty, new X509CertificateCollection(), null, Array.Empty<string>())!);
            }
            else
            {
                sslStream.AuthenticateAsClient("Kipper Client");
            }

            stream = sslStream;
        }
        else
        {
            Log.Debug("Creating non-SSL stream connection");
            stream = new NetworkStream(socket);
        }

        // With leaveOpen set to true, disposing the reader or writer leaves the underlying stream
        // open. The socket itself is closed separately in Dispose.
        reader = new StreamReader(stream, System.Text.Encoding.UTF8, false, 1024, true);
        writer = new StreamWriter(stream, System.Text.Encoding.UTF8, 1024, true);

        // This starts last because the loop needs the reader. The callback runs on the loop's
        // continuation for every line received.
        ReadTask = ConsumeSocketAsync(readcallback);
    }

    public IPEndPoint RemoteEndPoint => (IPEndPoint)socket.RemoteEndPoint!;

    public Task ReadTask { get; }

    public static async Task<CGateEndPoint> AcceptAsync(Socket listener, bool usessl, Action<CGateEndPoint, string>? readcallback)
    {
        // FromAsync adapts the Begin/End accept pair into an awaitable Task.
        Socket clientsocket = await Task<Socket>.Factory.FromAsync(listener.BeginAccept, listener.EndAccept, null);
        return new CGateEndPoint(clientsocket, usessl, true, readcallback);
    }

    public static CGateEndPoint Connect(IPEndPoint remoteendpoint, bool usessl, Action<CGateEndPoint, string>? readcallback)
    {
        Socket socket = new(SocketType.Stream, ProtocolType.Tcp);
        socket.Connect(remoteendpoint);

        return new CGateEndPoint(socket, usessl, false, readcallback);
    }

    private async Task ConsumeSocketAsync(Action<CGateEndPoint, string>? callback)
    {
        // ReadLineAsync yields null at end of stream, which ends the loop.
        while ((await reader.ReadLineAsync()) is { } line)
        {
            callback?.Invoke(this, line);
        }

        // If Shutdown() already ran, closing is true and this call does nothing.
        Shutdown(SocketShutdown.Both);
    }

    public void Dispose()
    {
        // Dispose of unmanaged resources.
        Dispose(true);
        // Suppress finalization.
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag turns repeated Dispose calls into no-ops.
        if (!disposed)
        {
            if (disposing)
            {
                // Dispose managed state (managed objects).
                reader.Dispose();
                writer.Dispose();
                socket.Close();
            }

            disposed = true;
        }
    }

    private X509Certificate? SelectLocalCertificate(object sender, string targethost,
        X509CertificateCollection localcertificates, X509Certificate? remotecertificate, string[] acceptableissuers)
    {
        Log.Info("Selecting local certificate for authentication...");
        // Looks for client.p12 in the entry assembly's folder. The null-forgiving operators mean a
        // missing entry assembly or directory throws here.
        string certificatepath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()!.Location)!, "client.p12");
        Log.Debug("Selected certificate: " + certificatepath);

        X509Certificate2 certificate = new(certificatepath, "<certificate-password>");
        return certificate;
    }

    public void Shutdown()
    {
        Shutdown(SocketShutdown.Send);
    }

    private void Shutdown(SocketShutdown itemstodisable)
    {
        lock (lockobject)
        {
            // Only the first shutdown reaches the socket. For example, after Shutdown() disables
            // Send, the read loop's later Both request is ignored.
            if (!closing)
            {
                socket.Shutdown(itemstodisable);
                closing = true;
            }
        }
    }

    public bool ValidateRemoteCertificate(object sender,
        X509Certificate? certificate,
        X509Chain? chain,
        SslPolicyErrors sslPolicyErrors
        )
    {
        Log.Info("Validating remote certificate...");
        Log.Debug($"{nameof(sslPolicyErrors)} = {sslPolicyErrors}");
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            Log.Info("Remote certificate is valid");
            return true;
        }

        Log.Warn("Remote certificate may be invalid");
        return true;
    }

    public void WriteLine(string text)
    {
        lock (lockobject)
        {
            // Lines written after shutdown are dropped silently. Flushing after each line sends it
            // at once rather than waiting for the 1024-character buffer to fill.
            if (!closing)
            {
                Log.Debug($"Sending \"{text}\" to {RemoteEndPoint.Address}:{RemoteEndPoint.Port}");
                writer.WriteLine(text);
                writer.Flush();
            }
        }
    }
}
