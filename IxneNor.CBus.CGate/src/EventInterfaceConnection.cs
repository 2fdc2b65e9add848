/*
 * Connects to a C-Gate event port over TCP, with or without SSL, through CGateEndPoint, and turns
 * each received line into an EventInterfaceMessage raised through MessageReceived. The host and
 * port fields are set first, by a constructor or the Connect overload. Connect then resolves the
 * host, opens the endpoint with ReceiveEventData as its data callback, and starts
 * SafeWaitOnServerRead without awaiting it. That listener and Disconnect both clear the shared
 * eventinterface field, which is what IsConnected reports on.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate.CommandApi
{
	/// <summary>
	/// This object will connect to a C-Bus CGate instance and open an event interface
	/// </summary>
	public class EventInterfaceConnection : BaseModel, IDisposable
	{
		public EventInterfaceConnection()
		{
			// With these defaults UseSsl is true, so Connect dials port 20124 on localhost, not
			// 20024.
			SetConnectionProperties("localhost", 20024, 20124, true);
		}

		public EventInterfaceConnection(CGateServer server)
		{
			if (null == server)
			{
				throw new ArgumentNullException("server");
			}

			Log.Debug($"{nameof(server)} = {server}");
			SetConnectionProperties(server.Host, server.EventPort, server.EventSslPort, server.UseSsl);
		}

		public EventInterfaceConnection(string host, int port, int sslport, bool usessl)
		{
			SetConnectionProperties(host, port, sslport, usessl);
		}

		public string Host
		{
			get => host;
			set => host = value;
		}

		/// <summary>
		/// This turns false only after Disconnect, or after the listener sees an IOException on the
		/// current endpoint.
		/// </summary>
		public bool IsConnected => eventinterface != null;

		public int Port
		{
			get => port;
			set => port = value;
		}

		public int SslPort
		{
			get => sslport;
			set => sslport = value;
		}

		public bool UseSsl
		{
			get => usessl;
			set => usessl = value;
		}

		public void Connect(string host, int port, int sslport, bool usessl)
		{
			SetConnectionProperties(host, port, sslport, usessl);
			Connect();
		}

		public void Connect()
		{
			Log.Info("Connecting to event interface...");

			var hostEntry = Dns.GetHostEntry(Host);
			if (hostEntry.AddressList.Length == 0)
			{
				throw new ConnectionException("Unable to resolve the server address");
			}

			// Only the first resolved address is tried, so the order DNS returns decides whether
			// IPv4 or IPv6 is used.
			var address = hostEntry.AddressList[0];
			var portno = UseSsl ? SslPort : Port;

			var remoteEndPoint = new IPEndPoint(address, portno);
			eventinterface = CGateEndPoint.Connect(remoteEndPoint, UseSsl, ReceiveEventData);
			Log.Info("Event interface connection established");

			// The read task is discarded, so the caller returns at once and read failures surface
			// only through logging and IsConnected.
			_ = SafeWaitOnServerRead(eventinterface);
		}

		public void Disconnect()
		{
			Log.Info("Shutting down event interface...");

			if (eventinterface == null)
			{
				Log.Debug($"{nameof(eventinterface)} is null");
				return;
			}

			// The endpoint is shut down before the field is cleared, so the pending read ends
			// while the listener can still tell it is no longer the current endpoint.
			eventinterface.Shutdown();
			eventinterface = null;

			Log.Info("Shut down of event interface complete");
		}

		#region - Dispose pattern -

		private bool disposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				eventinterface?.Dispose();
			}

			disposed = true;
		}

		#endregion - Dispose pattern -

		#region - Class events -

		public event EventHandler<EventInterfaceMessage> MessageReceived;
		#endregion

		#region - My bits -

		private CGateEndPoint eventinterface;

		private string host;

		private int port;

		private int sslport;

		private bool usessl;

		private void ReceiveEventData(CGateEndPoint server, string data)
		{
			Log.Debug("data = " + data);

			// Event overflow means we don't have all the information
			if (data == "###!!!Event buffer overflow. Events have been missed.!!!###")
			{
				Log.Warn("Event Interface buffer has overflowed");
				return;
			}
			else
			{
				// Process the incoming event
				// First the fixed-length bits at the start
				var split = data.Split(" ");
				// The line is split on single spaces, and the first four fields are taken by
				// position. For "A B C D E F", time is A, code B, source C and object id D. A line
				// with fewer than four fields throws IndexOutOfRangeException inside this
				// callback.
				var eventTime = split[0];
				var eventCode = split[1];
				var source = split[2];
				var oid = split[3];
				// Now the rest of the message, re-concatenated with the missing spaces
				var eventinfoPieces = new StringBuilder();
				// The remaining fields are joined back with a space after each one, so "E F"
				// becomes "E F " with a trailing space. With no fifth field the info is an empty
				// string.
				for (var i = 4; i < split.Length; i++)
				{
					eventinfoPieces.Append(split[i] + " ");
				}

				var eventInfo = eventinfoPieces.ToString();

				// Now create the event
				var payload = new EventInterfaceMessage(eventTime, eventCode, source, oid, eventInfo);
				MessageReceived?.Invoke(this, payload);
			}
		}

		private async Task SafeWaitOnServerRead(CGateEndPoint server)
		{
			Log.Info($"Starting listener for event messages...");
			try
			{
				await server.ReadTask;
			}
			catch (IOException ex)
			{
				Log.Error($"{ex.GetType().Name}: ({server.RemoteEndPoint}) {ex.Message}");
				// The reference check stops a listener for a replaced endpoint from clearing the
				// newer connection after a reconnect.
				if (ReferenceEquals(eventinterface, server))
				{
					eventinterface = null;
				}
			}
		}

		/// <summary>
		/// These values are only stored, so a connection that is already open is not affected until
		/// Connect runs again.
		/// </summary>
		private void SetConnectionProperties(string host, int port, int sslport, bool usessl)
		{
			Host = host;
			Port = port;
			SslPort = sslport;
			UseSsl = usessl;

			Log.Debug($"{nameof(EventInterfaceConnection)}.{nameof(Host)} = {Host}");
			Log.Debug($"{nameof(EventInterfaceConnection)}.{nameof(Port)} = {Port}");
			Log.Debug($"{nameof(EventInterfaceConnection)}.{nameof(SslPort)} = {SslPort}");
			Log.Debug($"{nameof(EventInterfaceConnection)}.{nameof(UseSsl)} = {UseSsl}");
		}

		#endregion - My bits -
	}
}
