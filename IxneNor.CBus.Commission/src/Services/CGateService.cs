using NLog;
using ReactiveMarbles.ObservableEvents;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Splat;

namespace IxneNor.CBus.Commission.Services
{
    public partial class CGateService : BaseService, ICGateService
    {
        #region Constants / Private Members

        /// <summary>
        ///     Timeout in seconds specific to some functions.
        /// </summary>
        private const int timeout90 = 90;

        /// <summary>
        ///     The pattern used to determine if a catalog get device.json command was sent successfully
        /// </summary>
        private const string DALI_SESSION_CATALOG_DEVICE_PATTERN =
            "^created: [a-zA-Z0-9\\-]{36} with daliOIDs: .+$";

        /// <summary>
        ///     The JSON values identifying the output of a catalog get device.json you would require from a DALI Persistent
        ///     Address
        /// </summary>
        private const string DALI_IDENTIFY__IS_FACTORY_DEFAULT_TRUE = "configIsFactoryDefault=true";

        #endregion Constants / Private Members

        public bool IsConnected => Connection != null && Connection.IsConnected;
        /// <summary>
        /// Unlike IsConnected, these properties read the connections without a null check, so
        /// EventConnection and StatusConnection must exist before they are read.
        /// </summary>
        public bool IsEventInterfaceConnected => EventConnection.IsConnected;
        public bool IsStatusChangeCoonected => StatusConnection.IsConnected;        
        public Version MinimumRequiredCGateVersion => new Version(3, 1, 0, 1);

        /// <summary>
        /// A null field means no subscription is held. The ??= in the connect methods depends on
        /// the disconnect methods setting these fields back to null.
        /// </summary>
        private IDisposable eventsubscription;
        private IDisposable commandconnectiondisposable;
        private IDisposable statusconnectiondisposable;
        /// <summary>
        ///     Event triggered when message is received from C-Gate server.
        /// </summary>
        public event EventHandler<string> ApplicationLogRecieved
        {
            // OnStatusChangeRecieved is attached to StatusConnection only when the first
            // subscriber arrives, not once per subscriber. StatusConnection must be non-null at
            // that point.
            add
            {
                if (applicationLogRecieved == null)
                {
                    StatusConnection.StatusChanged += OnStatusChangeRecieved;
                }

                applicationLogRecieved += value;
            }

            remove
            {
                applicationLogRecieved -= value;

                // This is checked after the removal, so that the last unsubscribe detaches
                // OnStatusChangeRecieved from StatusConnection.
                if (applicationLogRecieved == null)
                {
                    StatusConnection.StatusChanged -= OnStatusChangeRecieved;
                }
            }
        }
        private event EventHandler<string> applicationLogRecieved;
        #region Connection

        /// <summary>
        ///     Asynchronously establishes a connection to the command interface on the local instance of CGate.
        /// </summary>
        /// <exception cref="ConnectionException">Connection not available.</exception>
        public async Task ConnectCommandInterfaceAsync()
        {
            Log.Trace("Entered ConnectCommandInterfaceAsync()");

            // The server comes from the C-Gate settings. TimeOut is set only on this
            // command-interface default. The event-interface default below leaves it unset.
            var server = ConfiguredServer();
            server.TimeOut = 30;

            await ConnectCommandInterfaceAsync(server);

            Log.Trace("Exited ConnectCommandInterfaceAsync()");
        }

        /// <summary>
        ///     Asynchronously establishes a connection to a CGate server.
        /// </summary>
        /// <param name="server">Server connection properties.</param>
        /// <exception cref="ConnectionException">Connection not available.</exception>
        public async Task ConnectCommandInterfaceAsync(CGateServer server)
        {
            Log.Trace(
                $"Entered {nameof(ConnectCommandInterfaceAsync)}({typeof(CGateServer).Name})");

            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            Log.Debug($"{nameof(server)} = {server}");

            if (Connection == null)
            {
                throw new ConnectionException(Language.CGate.Error_Connection_NotAvailable);
            }

            // The ??= keeps a single forwarding subscription across repeated connect calls, so
            // handlers are not stacked. DisconnectCommandInterface resets the field to null so
            // that the next connect subscribes again. The subscription is made before ConnectAsync
            // and stays in place if ConnectAsync throws.
            commandconnectiondisposable ??= Connection.Events()
                     .CGateConnectionDisrupted
                     .Subscribe((msg) =>
                     {
                         CGateConnectionDisrupted?.Invoke(this, msg);
                     }, (ex) =>
                     {
                         Log.Error(ex, ex.Message);
                     });

            await Connection.ConnectAsync(server);

            Log.Trace(
                $"Exited {nameof(ConnectCommandInterfaceAsync)}({typeof(CGateServer).Name})");
        }

        public event EventHandler CGateConnectionDisrupted;

        /// <summary>
        ///     Establishes a connection to the event interface on the local instance of CGate.
        /// </summary>
        public void ConnectEventInterface()
        {
            // This uses the same host, ports and SSL flag as the command default, plus the event
            // ports that ConnectEventInterface(CGateServer) reads, all from the C-Gate settings.
            var server = ConfiguredServer();

            ConnectEventInterface(server);
        }

        /// <summary>
        ///     Establishes a connection to a CGate server.
        /// </summary>
        /// <param name="server">Server connection properties.</param>
        public void ConnectEventInterface(CGateServer server)
        {
            Log.Info("Connecting to Event Interface...");

            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            Log.Debug($"{nameof(server)} = {server}");

            // Unlike the command interface, a missing EventConnection is logged and ignored
            // instead of throwing, while a null server still throws.
            if (EventConnection == null)
            {
                Log.Warn("Event Interface connection unavailable");
                return;
            }

            // This uses the same one-subscription rule as the command interface.
            // DisconnectEventInterface sets the field back to null so a later connect
            // resubscribes.
            eventsubscription ??= EventConnection.Events()
                     .MessageReceived
                     .Subscribe((msg) =>
                     {
                         EventInterfaceMessageReceived?.Invoke(this, msg);
                     }, (ex) =>
                     {
                         Log.Error(ex, ex.Message);
                     });

            EventConnection.Connect(server.Host, server.EventPort, server.EventSslPort, server.UseSsl);

            Log.Info("Event Interface connection established");
        }

        /// <summary>
        ///     The C-Gate server that the settings name (host, ports, SSL). Without a settings
        ///     service the built-in defaults (localhost, 20023/20123, SSL) are used.
        /// </summary>
        private static CGateServer ConfiguredServer()
        {
            var cgate = Splat.Locator.Current.GetService<ISettingsService>()?.Settings?.CGate ?? new CGateSettings();
            return new CGateServer(cgate.Host, cgate.CommandPort, cgate.CommandSslPort, cgate.UseSsl)
            {
                EventPort = cgate.EventPort,
                EventSslPort = cgate.EventSslPort,
                StatusChangePort = cgate.StatusChangePort,
                StatusChangeSslPort = cgate.StatusChangeSslPort,
            };
        }

        /// <summary>
        ///     Event triggered when a message is received on the event port.
        /// </summary>
        public event EventHandler<EventInterfaceMessage> EventInterfaceMessageReceived;

        /// <summary>
        ///     Establishes a connection to the status change port of CGate.
        /// </summary>
        /// <exception cref="ConnectionException">Connection not available.</exception>
        public async Task ConnectStatusChangePortAsync()
        {
            Log.Trace("Entered ConnectStatusChangePortAsync()");

            if (StatusConnection == null)
            {
                throw new ConnectionException(Language.CGate.Error_Connection_NotAvailable);
            }

            statusconnectiondisposable ??= System.Reactive.Linq.Observable.FromEvent<EventHandler, EventArgs>(
                        h => (sender, e) => h(e), h => StatusConnection.CGateConnectionDisrupted += h, h => StatusConnection.CGateConnectionDisrupted -= h)
                    .Subscribe((msg) =>
                    {
                        CGateConnectionDisrupted?.Invoke(this, msg);
                    }, (ex) =>
                    {
                        Log.Error(ex, ex.Message);
                    });

            await StatusConnection.ConnectAsync();

            Log.Trace("Exited ConnectStatusChangePortAsync()");
        }

        /// <summary>
        ///     Disconnects from the CGate command interface.
        /// </summary>
        /// <exception cref="ConnectionException">Connection not available.</exception>
        public void DisconnectCommandInterface()
        {
            Log.Trace("Entered DisconnectCommandInterface()");

            if (Connection == null)
            {
                throw new ConnectionException(Language.CGate.Error_Connection_NotAvailable);
            }

            // The forwarding subscription is removed before Disconnect, so anything the connection
            // raises while disconnecting is not passed on as CGateConnectionDisrupted.
            commandconnectiondisposable?.Dispose();
            commandconnectiondisposable = null;

            Connection.Disconnect();

            Log.Trace("Exited DisconnectCommandInterface()");
        }

        /// <summary>
        ///     Disconnects from the CGate event interface.
        /// </summary>
        public void DisconnectEventInterface()
        {
            Log.Info("Disconnecting Event Interface connection...");

            if (EventConnection == null)
            {
                Log.Info("Event Interface not connected");
                return;
            }

            // The subscription is disposed before Disconnect, so messages raised during
            // disconnection are not forwarded.
            eventsubscription?.Dispose();
            eventsubscription = null;

            EventConnection.Disconnect();

            Log.Info("Event Interface disconnection complete");
        }

        /// <summary>
        ///     Disconnects from the CGate status change port connection.
        /// </summary>
        public void DisconnectStatusChangePort()
        {
            Log.Info("Disconnecting Status Change Port connection...");

            if (StatusConnection == null)
            {
                Log.Info("Status Change Port not connected");
                return;
            }

            statusconnectiondisposable?.Dispose();
            statusconnectiondisposable = null;

            StatusConnection.Disconnect();

            Log.Info("Status Change Port disconnection complete");
        }

        #endregion

        #region Response helpers

        /// <summary>
        ///     Sends the ApiVer CGate command.
        /// </summary>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<IEnumerable<ApiVersion>> GetCGateApiVersionsAsync()
        {
            var command = new ApiVerCommand(true);
            await SendCommandAsync(command);

            switch (command.Result)
            {
                case CommandResult.Success:

                    // Select is lazy, so each response line is parsed only when the caller
                    // enumerates the result, and every enumeration parses it again. A malformed
                    // line therefore throws while the result is being enumerated, not inside this
                    // await.
                    return command.Response.Select(response =>
                    {
                        var lastchangeindex = response.IndexOf("LastChange=",
                                                               StringComparison.OrdinalIgnoreCase);
                        var versionstring = string.Empty;
                        var lastchange = string.Empty;
                        var apiname = string.Empty;

                        if (lastchangeindex == -1)
                        {
                            // Without LastChange, everything after the first four characters must
                            // be "<version>=<api name>".
                            versionstring = response[4..];
                        }
                        else
                        {
                            // The -1 drops the one separator character before "LastChange=". For
                            // abcd2.3=Lights LastChange="x" the version part is "2.3=Lights" and
                            // the last change is x.
                            versionstring = response[4..(lastchangeindex - 1)];
                            lastchange = response[lastchangeindex..];

                            var sections = lastchange.Split("=");
                            // Only the text between the first and second '=' is kept, with quotes
                            // removed, so a value containing '=' is cut off at it.
                            lastchange = sections[1]
                                .Replace("\"", "");
                        }

                        // parts[0] is the version and parts[1] is the API name. A version part
                        // without '=' throws IndexOutOfRangeException when the result is
                        // enumerated.
                        var parts = versionstring.Split("=");
                        versionstring = parts[0];
                        apiname = parts[1];

                        return new ApiVersion(versionstring, apiname, lastchange);
                    });

                // UnableToStart gives an empty sequence, and every other result falls through to
                // the exception below.
                case CommandResult.Failure:

                    return Enumerable.Empty<ApiVersion>();
            }

            throw new CommandException(Language.CGate.Error_ApiVer, command.ErrorCode,
                                       command.ErrorMessage);
        }

        /// <summary>
        ///     Sends the GetVersionCommand to CGate and returns the CGate version.
        /// </summary>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<Version> GetCGateVersionAsync()
        {
            var command = new GetCommand("cgate", "version");
            await SendCommandAsync(command);

            if (command.Result == CommandResult.Success)
            {
                // Only the first response line is read, and an empty response throws here.
                var response = command.Response[0];
                // CGate Version = 3.01.00 (build 98)
                var versionstring = response[(response.IndexOf("=", StringComparison.OrdinalIgnoreCase) + 2)..];

                versionstring = versionstring.Replace(" (build ", ".")
                                             .Replace(")", "");

                var parts = versionstring.Split(".");
                return new Version(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[3]),
                                   Convert.ToInt32(parts[2]));
            }

            throw new CommandException(Language.CGate.Error_Get, command.ErrorCode, command.ErrorMessage);
        }

        /// <summary>
        ///     Determines if C-Gate is running.
        /// </summary>
        /// <returns><c>True</c> if C-Gate is running, otherwise <c>False</c>.</returns>
        public bool IsCGateRunning()
        {
            if (Connection == null)
            {
                Log.Warn("Connection object is null");
                return false;
            }

            // The host and ports are taken from the current connection, but the SSL flag is always
            // false here.
            var server = new CGateServer(Connection.Host, Connection.Port, Connection.SslPort, false);

            Log.Debug($"{nameof(server)} = {server}");

            return CGateUtilities.IsCGateServerRunning(server);
        }

        /// <summary>
        ///     Determines if C-Gate is running.
        /// </summary>
        /// <param name="server">Server connection details.</param>
        /// <returns><c>True</c> if C-Gate is running, otherwise <c>False</c>.</returns>
        public bool IsCGateRunning(CGateServer server)
        {
            if (server == null)
            {
                Log.Warn("Server connection is null");
                return false;
            }

            Log.Debug($"{nameof(server)} = {server}");

            return CGateUtilities.IsCGateServerRunning(server);
        }

        /// <summary>
        ///     Determines if the connection is to a local copy of C-Gate.
        /// </summary>
        /// <returns><c>True</c> if the connection is to a local copy of C-Gate, otherwise <c>False</c>.</returns>
        public bool IsLocalCGate()
        {
            if (Connection == null)
            {
                Log.Warn("Connection object is null");
                return false;
            }

            // An empty or whitespace host counts as not local.
            if (string.IsNullOrWhiteSpace(Connection.Host))
            {
                Log.Warn("Connection details are empty");
                return false;
            }

            Log.Debug("Host = " + Connection.Host);

            return CGateUtilities.IsLocalIpAddress(Connection.Host);
        }

        /// <summary>
        ///     Determines if the connection is to a local copy of C-Gate.
        /// </summary>
        /// <param name="server">Server connection details.</param>
        /// <returns><c>True</c> if the connection is to a local copy of C-Gate, otherwise <c>False</c>.</returns>
        public bool IsLocalCGate(CGateServer server)
        {
            if (server == null)
            {
                Log.Warn("Server connection is null");
                return false;
            }

            Log.Debug($"{nameof(server)} = {server}");

            return CGateUtilities.IsLocalIpAddress(server.Host);
        }

        /// <summary>
        ///     Starts the local instance of CGate.
        /// </summary>
        /// <returns><c>True</c> if the local instance of CGate could be started, otherwise <c>False</c>.</returns>
        public bool StartLocalCGateServer()
        {
            return CGateUtilities.StartLocalCGateInstance();
        }

        #endregion

        #region Send Command

        /// <summary>
        ///     Asynchronously sends a command to CGate and awaits a response.
        /// </summary>
        /// <param name="command">The command to send.</param>
        /// <exception cref="ConnectionException">Connection not available.</exception>
        public async Task SendCommandAsync(CGateCommand command)
        {
            Log.Trace("Entered SendCommandAsync()");

            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (Connection == null)
            {
                throw new ConnectionException(Language.CGate.Error_Connection_NotAvailable);
            }

            // The outcome is written onto the command object, and callers read Result, Response,
            // ErrorCode and ErrorMessage after this await.
            await Connection.SendCommandAsync(command);

            Log.Trace("Exited SendCommandAsync()");
        }

        #endregion

        #region Project Builder Specific

        /// <summary>
        ///     Asynchronously sends an DBADD command to CGate and awaits a response.
        /// </summary>
        /// <param name="dbaddress">Database address where the element is to be added.</param>
        /// <param name="elementtype">The element type (station, app, group, pir)</param>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<string> SendDBAddCommandAsync(string dbaddress, string elementtype)
        {
            Log.Trace("Entered SendDBAddCommandAsync()");

            if (string.IsNullOrWhiteSpace(dbaddress))
            {
                throw new ArgumentNullException(nameof(dbaddress));
            }

            Log.Debug($"{nameof(dbaddress)} = {dbaddress}, {nameof(elementtype)} = {elementtype}");

            if (string.IsNullOrWhiteSpace(elementtype))
            {
                throw new ArgumentNullException(nameof(elementtype));
            }

            var command = new DBAddCommand(dbaddress, elementtype);

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBAdd, command.ErrorCode,
                                           command.ErrorMessage);
            }

            // Only the first response line is read. The OID is everything after the first "OID=",
            // so a line ending "OID=42" gives "42".
            var response = command.Response.FirstOrDefault();

            if (response is not null)
            {
                var oid = response[(response.IndexOf("OID=") + 4)..];

                Log.Trace("Exited SendDBAddCommandAsync");

                return oid;
            }

            // With no response line this overload throws, whereas the DBADDSAFE overload returns
            // null and the DBCOPYSAFE overloads return an empty string.
            Log.Warn("Unable to determine oid in SendDBAddCommandAsync");
            throw new CommandException(Language.CGate.Error_DBAdd, command.ErrorCode,
                                           command.ErrorMessage);
        }

        /// <summary>
        ///     Asynchronously sends an DBADDSAFE command to CGate and awaits a response.
        /// </summary>
        /// <param name="dbaddress">Database address where the element is to be added.</param>
        /// <param name="elementtype">The element type (station, app, group, pir)</param>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task SendDBAddSafeCommandAsync(string dbaddress, string elementtype)
        {
            Log.Trace("Entered");

            if (string.IsNullOrWhiteSpace(dbaddress))
            {
                throw new ArgumentNullException(nameof(dbaddress));
            }

            Log.Debug($"{nameof(dbaddress)} = {dbaddress}, {nameof(elementtype)} = {elementtype}");

            if (string.IsNullOrWhiteSpace(elementtype))
            {
                throw new ArgumentNullException(nameof(elementtype));
            }

            try
            {
                var command = new DBAddSafeCommand(dbaddress, elementtype);

                await SendCommandAsync(command);

                if (command.Result != CommandResult.Success)
                {
                    throw new CommandException(Language.CGate.Error_DBAdd, command.ErrorCode,
                                               command.ErrorMessage);
                }
            }
            finally
            {
                Log.Trace("Exited");
            }
        }

        /// <summary>
        ///     Asynchronously sends an DBADDSAFE command with an element address and tag name to CGate and returns the
        ///     OID of the new element.
        /// </summary>
        /// <param name="dbaddress">Database address where the element is to be added.</param>
        /// <param name="elementtype">The element type (station, app, group, pir)</param>
        /// <param name="elementaddress">Address of the new element.</param>
        /// <param name="tagname">Tag name of the new element.</param>
        /// <returns>The OID of the new element, or <c>null</c> if no response was received.</returns>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<string> SendDBAddSafeCommandAsync(string dbaddress, string elementtype,
                                                            string elementaddress, string tagname)
        {
            Log.Trace("Entered");

            Log.Debug(
                $"{nameof(dbaddress)} = {dbaddress}, {nameof(elementtype)} = {elementtype}, {nameof(elementaddress)} = {elementaddress}, {nameof(tagname)} = {tagname} ");

            if (string.IsNullOrWhiteSpace(dbaddress))
            {
                throw new ArgumentNullException(nameof(dbaddress));
            }

            if (string.IsNullOrWhiteSpace(elementtype))
            {
                throw new ArgumentNullException(nameof(elementtype));
            }

            if (string.IsNullOrWhiteSpace(elementaddress))
            {
                throw new ArgumentNullException(nameof(elementaddress));
            }

            if (string.IsNullOrWhiteSpace(tagname))
            {
                throw new ArgumentNullException(nameof(tagname));
            }

            try
            {
                var command = new DBAddSafeCommand(dbaddress, elementtype, elementaddress, tagname);

                await SendCommandAsync(command);

                if (command.Result != CommandResult.Success)
                {
                    throw new CommandException(Language.CGate.Error_DBAdd, command.ErrorCode,
                                               command.ErrorMessage);
                }

                var response = command.Response.FirstOrDefault();

                if (response is not null)
                {
                    return response[(response.IndexOf("OID=") + 4)..];
                }

                // No response line gives null here rather than an exception.
                return null;
            }
            finally
            {
                Log.Trace("Exited");
            }
        }

        /// <summary>
        ///     Asynchronously sends an DBDELETE command to CGate and awaits a response.
        /// </summary>
        /// <param name="dbpath">Database address of the element to be deleted.</param>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task SendDBDeleteCommandAsync(string dbpath)
        {
            Log.Trace("Entered SendDBDeleteCommandAsync");

            if (string.IsNullOrWhiteSpace(dbpath))
            {
                throw new ArgumentNullException(nameof(dbpath));
            }

            try
            {
                var command = new DBDeleteCommand(dbpath);

                await SendCommandAsync(command);

                if (command.Result != CommandResult.Success)
                {
                    throw new CommandException(Language.CGate.Error_DBDelete, command.ErrorCode,
                                               command.ErrorMessage);
                }
            }
            finally
            {
                Log.Trace("Exited SendDBDeleteCommandAsync");
            }
        }

        /// <summary>
        ///     Asynchronously sends a DBCopySafe command to CGate and awaits a response.
        /// </summary>
        /// <param name="sourceaddress">Database address where the source is taken from.</param>
        /// <param name="destinationparentaddress">Database address of the new parent for the copied item.</param>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<string> SendDBCopySafeCommandAsync(string sourceaddress,
                                                             string destinationparentaddress)
        {
            Log.Trace("Entered SendDBCopySafeCommandAsync()");

            if (string.IsNullOrWhiteSpace(sourceaddress))
            {
                throw new ArgumentNullException(nameof(sourceaddress));
            }

            if (string.IsNullOrWhiteSpace(destinationparentaddress))
            {
                throw new ArgumentNullException(nameof(destinationparentaddress));
            }

            Log.Debug(
                $"{nameof(sourceaddress)} = {sourceaddress}, {nameof(destinationparentaddress)} = {destinationparentaddress}");

            var command = new DBCopySafeCommand(sourceaddress, destinationparentaddress);

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBCopySafe, command.ErrorCode,
                                           command.ErrorMessage);
            }

            var response = command.Response.FirstOrDefault();

            if (response is not null)
            {
                var oid = response[(response.IndexOf("OID=") + 4)..];

                Log.Trace("Exited SendDBCopySafeCommandAsync");

                return oid;
            }

            Log.Warn("Unable to determine oid in SendDBCopySafeCommandAsync");
            // No response line gives an empty string rather than an exception or null.
            return string.Empty;
        }

        /// <summary>
        ///     Asynchronously sends a DBCopySafe command with a destination element address and tag name to CGate and
        ///     returns the OID of the copied element.
        /// </summary>
        /// <param name="sourceaddress">Database address where the source is taken from.</param>
        /// <param name="destinationparentaddress">Database address of the new parent for the copied item.</param>
        /// <param name="destinationelementaddress">Address of the copied element.</param>
        /// <param name="destinationtagname">Tag name of the copied element.</param>
        /// <returns>The OID of the copied element, or an empty string if no response was received.</returns>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<string> SendDBCopySafeCommandAsync(string sourceaddress,
                                                             string destinationparentaddress,
                                                             string destinationelementaddress,
                                                             string destinationtagname)
        {
            Log.Trace("Entered SendDBCopySafeCommandAsync()");

            if (string.IsNullOrWhiteSpace(sourceaddress))
            {
                throw new ArgumentNullException(nameof(sourceaddress));
            }

            if (string.IsNullOrWhiteSpace(destinationparentaddress))
            {
                throw new ArgumentNullException(nameof(destinationparentaddress));
            }

            if (string.IsNullOrWhiteSpace(destinationelementaddress))
            {
                throw new ArgumentNullException(nameof(destinationelementaddress));
            }

            if (string.IsNullOrWhiteSpace(destinationtagname))
            {
                throw new ArgumentNullException(nameof(destinationtagname));
            }

            Log.Debug($"{nameof(sourceaddress)} = {sourceaddress}, " +
                $"{nameof(destinationparentaddress)} = {destinationparentaddress}, " +
                $"{nameof(destinationelementaddress)} = {destinationelementaddress}, " +
                $"{nameof(destinationtagname)} = {destinationtagname}");

            var command = new DBCopySafeCommand(sourceaddress, destinationparentaddress,
                                                destinationelementaddress, destinationtagname);

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBCopySafe, command.ErrorCode,
                                           command.ErrorMessage);
            }

            var response = command.Response.FirstOrDefault();

            if (response is not null)
            {
                var oid = response[(response.IndexOf("OID=") + 4)..];

                Log.Trace("Exited SendDBCopySafeCommandAsync");

                return oid;
            }

            Log.Warn("Unable to determine oid in SendDBCopySafeCommandAsync");
            return string.Empty;
        }
   
        /// <summary>
        ///     Asynchronously sends an ApiVer command to CGate and awaits a response.
        /// </summary>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<IDictionary<string, string>> SendApiVerCommandAsync()
        {
            Log.Trace("Entered SendApiVerCommandAsync()");

            var command = new ApiVerCommand(false);

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode,
                                           command.ErrorMessage);
            }

            var result = new Dictionary<string, string>();

            foreach (var rawresponse in command.Response)
            {
                var response = rawresponse;

                if (rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // When the line contains ']', everything up to it plus the one character after
                    // it is dropped. For "[x] abcdKey=Val" the slice starts at "abcdKey=Val".
                    response = rawresponse[(rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2)..];
                }

                var equalpos = response.IndexOf('=', StringComparison.OrdinalIgnoreCase);
                // The first four characters are skipped, and the name runs up to the first '='. So
                // "abcdKey=Val" gives the name "Key" and the value "Val", and any later '=' stays
                // in the value. A line with no '=' gives an invalid range and throws
                // ArgumentOutOfRangeException.
                var name = response[4..equalpos];
                var value = response[(equalpos + 1)..];

                // Add throws ArgumentException if two response lines carry the same name.
                result.Add(name, value);
            }

            Log.Trace("Exited SendApiVerCommandAsync");

            return result;
        }
        /// <summary>
        ///     Asynchronously sends an DBGET command to CGate and awaits a response.
        /// </summary>
        /// <param name="parameteraddress">
        ///     Database address of the element plus a trailing dot followed by the parameter name you are
        ///     wishing to query.
        /// </param>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        public async Task<IDictionary<string, string>> SendDBGetCommandAsync(string parameteraddress)
        {
            Log.Trace("Entered SendDBGetCommandAsync()");

            // The result stays null if a CommandException is caught below.
            Dictionary<string, string> result = null;

            // Only CommandException is caught below. A failed DBGET is logged and the method
            // returns null, so callers must check for null. The ArgumentNullException from the
            // argument check is not caught and still propagates.
            try
            {
                if (string.IsNullOrWhiteSpace(parameteraddress))
                {
                    throw new ArgumentNullException(nameof(parameteraddress));
                }

                Log.Debug("parameteraddress = " + parameteraddress);

                var command = new DBGetCommand(parameteraddress);

                await SendCommandAsync(command);

                if (command.Result != CommandResult.Success)
                {
                    throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode,
                                               command.ErrorMessage);
                }

                result = ParseDBGetResponse(command.Response);
            }
            catch (CommandException ex)
            {
                Log.Error(ex);
            }

            Log.Trace("Exited SendDBGetCommandAsync");
            // This is null when the command failed, and the parsed dictionary otherwise.
            return result;
        }

        /// <inheritdoc />
        public Task<IDictionary<string, string>> SendApplicationListCommandAsync(string projectpath)
            => SendDBGetArrayCommandAsync($"{projectpath}/Project/Network/Application");

        /// <summary>
        ///     Asynchronously sends an DBGET command to CGate and awaits a response.
        /// </summary>
        /// <param name="parameteraddress">
        ///     Database address of the element plus a trailing dot followed by the parameter name you are
        ///     wishing to query.
        /// </param>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<IDictionary<string, string>> SendDBGetArrayCommandAsync(string parameteraddress)
        {
            Log.Trace("Entered SendDBGetCommandAsync()");

            if (string.IsNullOrWhiteSpace(parameteraddress))
            {
                throw new ArgumentNullException(nameof(parameteraddress));
            }

            Log.Debug("parameteraddress = " + parameteraddress);

            var command = new DBGetCommand(parameteraddress);

            await SendCommandAsync(command);

            Dictionary<string, string> result;

            if (command.Result == CommandResult.Success)
            {
                result = ParseDBGetResponse(command.Response);
            }
            else if (command.Result == CommandResult.Failure && command.ErrorCode == 401)
            {
                // A DataError with code 401 is returned as an empty dictionary instead of being
                // thrown. Every other non-OK result is logged and raised as a CommandException.
                result = new Dictionary<string, string>();
            }
            else
            {
                Log.Error($"{Language.CGate.Error_DBGet} CBUSCommand: {command.ToString()} " +
                    $"Error: {command.ErrorCode} and {command.ErrorMessage}");

                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode,
                                        command.ErrorMessage);
            }

            Log.Trace("Exited SendDBGetCommandAsync");
            return result;
        }
        /// <summary>
        ///     Asynchronously sends an DBGET command to CGate and awaits a response.
        /// </summary>
        /// <param name="parameterattribute">Attribute to query.</param>
        /// <param name="parameteraddress">Database address of the element.</param>
        /// <param name="includetagmap">Include the device tagmap attributes.</param>
        /// <exception cref="ArgumentNullException">Object reference not set.</exception>
        /// <exception cref="CommandException">Error executing command.</exception>
        public async Task<string> SendDBGetJsonCommandAsync(string parameterattribute, string parameteraddress,
                                                            bool includetagmap = false)
        {
            Log.Trace("Entered SendDBGetCommandAsync()");

            if (string.IsNullOrWhiteSpace(parameterattribute))
            {
                throw new ArgumentNullException(nameof(parameterattribute));
            }

            if (string.IsNullOrWhiteSpace(parameteraddress))
            {
                throw new ArgumentNullException(nameof(parameteraddress));
            }

            Log.Debug($"{nameof(parameterattribute)} = {parameterattribute}, " + $"{nameof(parameteraddress)} = {parameteraddress}");

            var command = new DBGetJsonCommand(parameterattribute, parameteraddress, includetagmap);

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode,
                                           command.ErrorMessage);
            }

            var result = ParseDBGetJsonResponse(command);

            Log.Trace("Exited SendDBGetCommandAsync");
            return result;
        }
        #endregion
    }
}
