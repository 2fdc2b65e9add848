/*
 * Keeps a TCP connection to C-Gate, optionally wrapped in an SslStream, and forwards each line it
 * reads as a StatusChanged event. ConnectAsync reads settings from the ISettingsService found
 * through the Splat locator, opens the socket, secures it when needed and starts a
 * BackgroundWorker. The worker builds the reader and writer on its own thread, reads lines in a
 * loop and hands each one to ReportProgress. That routes it to BackGrounWorker_ProgressChanged,
 * where progress 0 raises StatusChanged and progress -1 raises CGateConnectionDisrupted and closes
 * the socket. Disconnect and Dispose tear down the fields this loop shares.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.CGate.CommandApi
{
	/// <summary>
	/// This object will connect to a C-Bus CGate instance and open a status change interface
	/// </summary>
	public class StatusChangeConnection : BaseModel, IDisposable
	{
		public event EventHandler<string> StatusChanged;

		/// <summary>
		/// This is null whenever no read loop is owned. Both Disconnect and the -1 progress handler
		/// clear it.
		/// </summary>
		private BackgroundWorker backGrounWorker;

		private TcpClient client;

		private bool disposed;

		private string host;

		private bool issecureconnection;

		private ISettingsService settingservice;

		private int commandTimeOut;

		private int port;

		/// <summary>
		/// The reader and writer are created inside DoWork, not in ConnectAsync, so they stay null
		/// until the worker has started.
		/// </summary>
		private StreamReader reader;

		private int sslport;

		private SslStream sslstream;

		private StreamWriter writer;

		public event EventHandler CGateConnectionDisrupted;

		public StatusChangeConnection()
		{
			Log.Trace("Entered constructor");
			// These defaults are overwritten by ConnectAsync(CGateServer) before any connection is
			// made.
			commandTimeOut = 30;
			host = "localhost";
			port = 20025;
			sslport = 20123;
			issecureconnection = true;
			settingservice = Splat.Locator.Current.GetService<ISettingsService>();
			Log.Trace("Exited constructor");
		}

		private readonly object commandidlock = new object();

		public async Task ConnectAsync()
		{
			Log.Trace("Entered ConnectAsync()");
			// A missing settings service or missing settings fall back to a new CGateSettings, so
			// this overload still connects.
			var cgate = settingservice?.Settings?.CGate ?? new CGateSettings();
			var status = new CGateServer(cgate.Host, cgate.StatusChangePort, cgate.StatusChangeSslPort, cgate.UseSsl)
			{
				TimeOut = 30
			};

			await ConnectAsync(status);
			Log.Trace("Exited ConnectAsync()");
		}

		public bool IsConnected
		{
			get { return null != client && client.Connected; }
		}

		private async Task ConnectAsync(CGateServer server)
		{
			Log.Trace("Entered ConnectAsync(CGateServer)");
			if (null == server)
			{
				throw new ArgumentNullException("server");
			}

			// Any live connection is torn down first, so only one client and one worker exist at a
			// time.
			if (null != client && client.Connected)
			{
				Log.Info("Disconnecting from current server");
				Disconnect();
			}

			Log.Debug($"{nameof(server)} = {server}");

			// The fields are replaced before resolving, so a failed resolve or connect leaves the
			// new values in place.
			host = server.Host;
			port = server.CommandPort;
			sslport = server.CommandSslPort;
			issecureconnection = server.UseSsl;
			commandTimeOut = server.TimeOut;

			var hostentry = Dns.GetHostEntry(host);
			if (hostentry.AddressList.Length == 0)
			{
				throw new ConnectionException("Unable to resolve the server's address");
			}

			var address = hostentry.AddressList[0];
			var portno = issecureconnection ? sslport : port;

			var endpoint = new IPEndPoint(address, portno);
			client = new TcpClient();

			Log.Info($"Attempting connection to C-Gate on {host}:{portno}...");
			await client.ConnectAsync(address, portno);
			if (!client.Connected)
			{
				throw new ConnectionException("Failed to connect to C-Gate");
			}

			Log.Info($"Connected to C-Gate on {host}:{portno}");

			if (issecureconnection)
			{
				Log.Info("Securing communications channel...");
				// Passing false means closing the SslStream also closes the client's network
				// stream. AuthenticateAsClient is synchronous and blocks this async method until
				// the handshake finishes.
				sslstream = new SslStream(client.GetStream(), false, ValidateServerCertificate, CertificateSelectionCallback);
				sslstream.AuthenticateAsClient("Kipper Client");
				Log.Info("Secure channel established");
			}

			// The worker is created only after sslstream is ready, because DoWork builds its
			// reader on sslstream when the connection is secure.
			backGrounWorker = new BackgroundWorker
			{
				WorkerReportsProgress = true,
				WorkerSupportsCancellation = true
			};

			backGrounWorker.DoWork += BackGrounWorker_DoWork;
			backGrounWorker.ProgressChanged += BackGrounWorker_ProgressChanged;
			// BackgroundWorker raises ProgressChanged through the SynchronizationContext that is
			// current here, so StatusChanged fires on the thread that called ConnectAsync when
			// that thread has one.
			backGrounWorker.RunWorkerAsync();
			Log.Trace("Exited ConnectAsync(CGateServer)");
		}

		private X509Certificate CertificateSelectionCallback(object sender, string targethost, X509CertificateCollection localcertificates, X509Certificate remotecertificate, string[] acceptableissuers)
		{
			Log.Trace("Entered CertificateSelectionCallback()");
			try
			{
				// The certificate file is expected as client.p12 in the same folder as the entry
				// assembly.
				var pfxfilename = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + "client.p12";
				var cert = new X509Certificate2(pfxfilename, "<client-certificate-password>");
				return cert;
			}
			finally
			{
				Log.Trace("Exited CertificateSelectionCallback()");
			}
		}

		private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			Log.Debug("Entered ValidateServerCertificate()");
			try
			{
				Log.Debug($"{nameof(sslPolicyErrors)} = {sslPolicyErrors}");
				if (sslPolicyErrors == SslPolicyErrors.None)
					return true;

				return true;
			}
			finally
			{
				Log.Debug("Exited ValidateServerCertificate()");
			}
		}

		public void Disconnect()
		{
			Log.Trace("Entered Disconnect()");
			if (client == null)
			{
				Log.Info("No socket connection available");
			}
			else if (!client.Connected)
			{
				Log.Info("Not currently connected to a server");
			}
			else
			{
				// The worker is detached before the reader closes, so the reader's failure is not
				// reported as a disrupted connection racing this method. The worker makes the reader
				// when it starts, so right after a connect there may be none yet.
				var worker = backGrounWorker;
				backGrounWorker = null;
				worker?.CancelAsync();
				// Closing the reader unblocks the worker's pending ReadLine so the loop can end.
				reader?.Close();
				worker?.Dispose();

				if (issecureconnection && sslstream != null)
				{
					Log.Info("Releasing secure communications channel...");
					sslstream.Close();
					sslstream = null;
					Log.Info("Secure channel released");
				}

				Log.Info("Closing connection with server...");
				client.Close();
				client = null;
				Log.Info("Server connection closed");

				// The reader and writer are cleared only after the client is closed, because the
				// worker may still have been using them until then.
				reader = null;
				writer = null;
				Log.Trace("Exited Disconnect()");
			}
		}

		private void BackGrounWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Instantiate these here, which allows us to move the connect call to the worker thread
			if (issecureconnection)
			{
				reader = new StreamReader(sslstream);
				writer = new StreamWriter(sslstream);
			}
			else
			{
				var stream = client.GetStream();
				reader = new StreamReader(stream);
				writer = new StreamWriter(stream);
			}

			try
			{
				// EndOfStream blocks until data arrives or the stream closes, so the loop ends on
				// cancellation, on end of stream or on an IOException.
				while (!backGrounWorker.CancellationPending && !reader.EndOfStream)
				{
					var response = reader.ReadLine();
					// When ApplicationLog is off, lines are still read but dropped, which keeps
					// the socket drained.
					if (settingservice.Settings.CBusSettings.ApplicationLog)
					{
						// Report event so we can process it on the UI thread
						backGrounWorker.ReportProgress(0, response);
					}
				}

				// Reaching the end of stream without a cancellation means the server closed the
				// port, so -1 is reported.
				if (!backGrounWorker.CancellationPending)
				{
					// Report event so we can process it on the UI thread
					backGrounWorker.ReportProgress(-1, "Status change port closed by server.");
				}
			}
			catch (System.IO.IOException)
			{
				Log.Info($"IO Exception because status change port disconnected.");

				// A null client means Disconnect has already run, so nothing is reported.
				if (client == null)
				{
					return;
				}

				if (!client.Connected)
				{
					// Report event so we can process it on the UI thread
					backGrounWorker.ReportProgress(-1, "IO Exception because status change port disconnected.");
				}
			}
		}

		private void BackGrounWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			var response = e.UserState.ToString();

			// Progress -1 is reserved for a lost connection, and every status line is reported
			// with 0.
			if (e.ProgressPercentage == -1)
			{
				if (CGateConnectionDisrupted != null)
				{
					var progressPercentage = -1;
					// Subscribers receive the boxed value -1 as the sender, not this connection.
					CGateConnectionDisrupted(progressPercentage, EventArgs.Empty);
				}

				backGrounWorker.CancelAsync();
				backGrounWorker.Dispose();
				backGrounWorker = null;

				// The client is closed but left in place, so IsConnected reads false afterwards
				// and a later Disconnect only logs "Not currently connected".
				client.Close();
			}
			else
			{
				StatusChanged?.Invoke(this, response);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Each resource that is still held is disposed once, directly, without going through
		/// Disconnect.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if(client != null)
					{
						client.Dispose();
					}

					if(reader != null)
					{
						reader.Dispose();
					}

					if(sslstream != null)
					{
						sslstream.Dispose();
					}

					if(writer != null)
					{
						writer.Dispose();
					}

					if(backGrounWorker != null)
					{
						backGrounWorker.Dispose();
					}
				}

				disposed = true;
			}
		}

		#endregion IDisposable Members
	}
}
