/*
 * Keeps one TCP connection, optionally TLS, to a command server, sends text commands and matches
 * each line the server sends back to the command that asked for it. ConnectAsync opens the socket,
 * wraps it in an SslStream when secure, reads the greeting line and then starts two background
 * loops that share one cancellation token: ReaderLoop cuts incoming text into lines and routes
 * each by its bracketed command id, and MonitorLoop expires commands that have gone quiet.
 * SendCommandAsync registers each command in executingcommands before writing it, so the reader
 * can find it. That dictionary is the state shared by the sender, both loops and CancelCommand. A
 * connection must be opened before sending, and Disconnect cancels both loops and drops the
 * streams.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxneNor.CBus.Models;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.CGate.CommandApi
{
    public class CommandConnection : BaseModel, IDisposable
    {
        public event CommandCompletedEventHandler CommandCompleted;
        public event CommandProgressEventHandler CommandProgress;
        public event EventHandler CGateConnectionDisrupted;
        /// <summary>
        /// Serializes increments of nextcommandid in GenerateNextCommandId.
        /// </summary>
        private readonly object commandidlock = new object();
        /// <summary>
        /// Commands still waiting for their final line, keyed by CommandId. SendCommandAsync adds
        /// entries; ReaderLoop removes them on completion or on a CheckResponse error, MonitorLoop
        /// removes them on timeout and CancelCommand removes them on request.
        /// </summary>
        private readonly ConcurrentDictionary<ulong, CommandExecutionState> executingcommands = new ConcurrentDictionary<ulong, CommandExecutionState>();
        private TcpClient client;
        private bool disposed;
        private string host;

        /// <summary>
        /// Ids start at 1 because SendCommandAsync treats a CommandId of 0 as unassigned, and
        /// ExtractCommandId returns 0 for lines that carry no id, so 0 never matches a registered
        /// command.
        /// </summary>
        private ulong nextcommandid = 1;
        private bool issecureconnection;
        private int port;
        private StreamReader reader;
        private int sslport;
        private SslStream sslstream;
        /// <summary>
        /// A single-slot semaphore, so only one caller registers and writes a command at a time.
        /// </summary>
        private SemaphoreSlim sendsemaphore = new SemaphoreSlim(1, 1);
        private StreamWriter writer;

        /// <summary>
        /// Both background loops capture this source's token, so one Cancel stops both of them.
        /// </summary>
        private CancellationTokenSource _cancellationtokensource;

        public CommandConnection()
        {
            Log.Trace("Entered constructor");

            // CommandTimeout is in seconds: ConnectAsync multiplies it by 1000 for the read
            // timeout and MonitorLoop converts it with TimeSpan.FromSeconds.
            CommandTimeout = 30; // Default to old behaviour                
            host = "localhost";
            // These defaults select the TLS port, because issecureconnection is true, but
            // ConnectAsync(CGateServer) overwrites every one of them with the values of its
            // argument.
            port = 20023;
            sslport = 20123;
            issecureconnection = true;

            Log.Trace("Exited constructor");
        }

        public CommandConnection(CGateServer server)
        {
            Log.Trace("Entered constructor (server)");

            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }
            Log.Debug($"{nameof(server)} = {server}");

            // The same five settings are copied again in ConnectAsync(CGateServer), so the server
            // passed at connect time is the one that takes effect.
            CommandTimeout = server.TimeOut; // Default to old behaviour       
            Host = server.Host;
            Port = server.CommandPort;
            SslPort = server.CommandSslPort;
            IsSecureConnection = server.UseSsl;

            Log.Trace("Exited constructor (server)");
        }

        public int CommandTimeout { get; set; }

        /// <summary>
        /// Each read hands out the current value and then advances the counter, so consecutive
        /// reads return 1, 2, 3 and so on. SendCommandAsync reads it once for each command that has
        /// no id yet.
        /// </summary>
        public ulong NextCommandId
        {
            get
            {
                var result = nextcommandid;
                GenerateNextCommandId();
                return result;
            }
        }

        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }

        public bool IsConnected
        {
            // Uses TcpClient.Connected, which reflects the socket's state as of its last operation
            // rather than probing the server.
            get { return client != null && client.Connected; }
        }

        public bool IsSecureConnection
        {
            get
            {
                return issecureconnection;
            }
            set
            {
                issecureconnection = value;
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        public int SslPort
        {
            get
            {
                return sslport;
            }
            set
            {
                sslport = value;
            }
        }

        /// <summary>
        /// Supplies the client certificate for the TLS handshake by loading client.p12 from the
        /// entry assembly's directory each time it is called. A missing or unreadable file is not
        /// caught here, so the exception leaves the handshake.
        /// </summary>
        private X509Certificate CertificateSelectionCallback(object sender, string targethost, X509CertificateCollection localcertificates, X509Certificate remotecertificate, string[] acceptableissuers)
        {
            Log.Trace("Entered CertificateSelectionCallback()");

            try
            {
                string clientcertfile = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + "client.p12";
                var clientcert = new X509Certificate2(clientcertfile, "<client-certificate-password>");
                return clientcert;
            }
            finally
            {
                Log.Trace("Exited CertificateSelectionCallback()");
            }
        }

        /// <summary>
        /// Connects to localhost over TLS on the default ports with a 30-second command timeout.
        /// </summary>
        public async Task ConnectAsync()
        {
            Log.Trace("Entered ConnectAsync()");

            var server = new CGateServer("localhost", 20023, 20123, true) { TimeOut = 30 };

            await ConnectAsync(server);

            Log.Trace("Exited ConnectAsync()");
        }

        public async Task ConnectAsync(CGateServer server)
        {
            Log.Trace("Entered ConnectAsync(CGateServer)");

            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            // An existing client is torn down first, which also cancels the reader and monitor
            // loops of the old connection.
            if (client != null)
            {
                Log.Info("Disconnecting from current server");
                Disconnect();
            }

            Log.Debug($"{nameof(server)} = {server}");

            Host = server.Host;
            Port = server.CommandPort;
            SslPort = server.CommandSslPort;
            IsSecureConnection = server.UseSsl;
            CommandTimeout = server.TimeOut;



            // Uses the first address the name resolves to; an empty address list raises
            // ConnectionException.
            var hostentry = Dns.GetHostEntry(Host);
            if (hostentry.AddressList.Length == 0) throw new ConnectionException("Unable to resolve the server's address");
            var address = hostentry.AddressList[0];

            // The TLS port is used only when IsSecureConnection is set; otherwise the plain
            // command port is used.
            var portno = IsSecureConnection ? SslPort : Port;
            client = new TcpClient();
            Log.Info($"Attempting connection to C-Gate on {Host}:{portno}...");
            await client.ConnectAsync(address, portno);
            if (!client.Connected) throw new ConnectionException("Failed to connect to C-Gate");
            Log.Info($"Connected to C-Gate on {Host}:{portno}");


            if (IsSecureConnection)
            {
                Log.Info("Securing communications channel...");
                // Registers this class's certificate validation and selection callbacks for the
                // handshake. AuthenticateAsClient blocks the calling thread until the handshake
                // ends.
                sslstream = new SslStream(client.GetStream(), false, ValidateServerCertificate, CertificateSelectionCallback);
                sslstream.AuthenticateAsClient("Kipper Client");
                Log.Info("Secure channel established");
            }

            // The reader and writer wrap whichever stream carries the traffic, so the rest of the
            // class reads and writes the same way with or without TLS.
            if (IsSecureConnection)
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

            // Example: a CommandTimeout of 30 seconds becomes a ReadTimeout of 30000.
            reader.BaseStream.ReadTimeout = CommandTimeout * 1000; // YES, this is milliseconds. Each command has its own too..
            // The server sends a greeting line on connect. It is read here, before the reader loop
            // starts, and passed to progress listeners with no command attached.
            var response = await reader.ReadLineAsync();
            Log.Info(response);
            OnCommandProgress(null, response);

            // A fresh token source is made for each connection, so loops from an earlier
            // connection keep their own, already cancelled, token.
            _cancellationtokensource = new CancellationTokenSource();
            // Both loops run as fire-and-forget work items, and each loop logs its own exceptions
            // in its outer catch.
            ThreadPool.QueueUserWorkItem(async _ => await ReaderLoop(_cancellationtokensource.Token));
            ThreadPool.QueueUserWorkItem(async _ => await MonitorLoop(_cancellationtokensource.Token));

            Log.Trace("Exited ConnectAsync(CGateServer)");
        }

        /// <summary>
        /// Handles three states: no client, where nothing is done; a client whose socket is no
        /// longer connected; and a live connection. The last two both cancel the loops and clear
        /// the client, streams, reader and writer, so a later ConnectAsync starts from empty
        /// fields.
        /// </summary>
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
                // The null-conditional is needed because ReaderLoop sets the source to null itself
                // after a read failure on a dead socket.
                _cancellationtokensource?.Cancel();
                _cancellationtokensource = null;
                sslstream?.Close();
                sslstream = null;
                reader = null;
                writer = null;
                client.Close();
                client = null;
            }
            else
            {
                // The SslStream is closed only on secure connections; on plain ones client.Close
                // releases the network stream.
                if (IsSecureConnection && sslstream != null)
                {
                    Log.Info("Releasing secure communications channel...");
                    sslstream.Close();
                    sslstream = null;
                    Log.Info("Secure channel released");
                }

                if(_cancellationtokensource != null)
                {
                    Log.Info("Stopping read loop");
                    _cancellationtokensource.Cancel();
                }
                _cancellationtokensource = null;
                reader = null;
                writer = null;

                Log.Info("Closing connection with server...");
                client.Close();
                client = null;
                Log.Info("Server connection closed");

                Log.Trace("Exited Disconnect()");
            }
        }

        private void GenerateNextCommandId()
        {
            Log.Trace("Entered GenerateNextCommandId()");

            lock (commandidlock)
            {
                nextcommandid = nextcommandid + 1;
            }

            Log.Debug($"{nameof(nextcommandid)} = {nextcommandid}");
            Log.Trace("Exited GenerateNextCommandId()");
        }

        /// <summary>
        /// Decides from the character just after the response code whether this line is the
        /// command's final one: a space means last, and any other character, such as '-', means
        /// more lines follow. Example with an id: for "[12] 200 OK" the search "[12]" is found at
        /// 0, and 0 + 4 + 4 = 8 picks the space after "200", so the line is last. Without an id,
        /// the character at index 3 follows a three-digit code at the start of the line.
        /// </summary>
        private bool IsLastResponse(ulong commandid, string response)
        {
            Log.Trace("Entered IsLastResponse()");

            try
            {
                Log.Debug($"{nameof(commandid)} = {commandid}");
                Log.Debug("response = " + response);

                // Split the response to find charater in error code block
                var search = $"[{commandid}]";
                var valueindex = response.IndexOf(search);

                string value;
                if (valueindex < 0) // - means RESPONSE,INTERRUPT,DEVICE_INFO. token will be like (3xx -)
                {
                    // Respose don't have commandid, value will be in 4th place (3 or 4 digit code + ' ')
                    value = response.Substring(3, 1);
                }
                else
                {
                    // Respose have commandid, value will be found after the token [] (3 or 4 digit code + ' ')
                    // index of [ + length of search + one digit of code + space + one digit of value
                    value = response.Substring(valueindex + search.Length + 4, 1);
                }
                Log.Debug("value = " + value);

                return !string.IsNullOrEmpty(value) && value == " ";
            }
            finally
            {
                Log.Trace("Exited IsLastResponse()");
            }
        }

        /// <summary>
        /// Notifies the command itself first and then subscribers of CommandCompleted. ReaderLoop
        /// calls this before it sets IsComplete and removes the entry. Exceptions from handlers are
        /// not caught here, unlike in OnCommandProgress.
        /// </summary>
        protected virtual void OnCommandCompleted(CGateCommand command)
        {
            Log.Trace("Entered OnCommandCompleted()");

            Log.Debug($"command = {command}");

            // Raise the event in the base class
            command?.OnCommandCompleted(command);

            var e = new CGateCommandCompletedEventArgs { Command = command };
            CommandCompleted?.Invoke(this, e);

            Log.Trace("Exited OnCommandCompleted()");
        }

        /// <summary>
        /// Exceptions from the command or from subscribers are logged and swallowed so response
        /// processing continues. The command is null for the greeting line.
        /// </summary>
        protected virtual void OnCommandProgress(CGateCommand command, string response)
        {
            Log.Trace("Entered OnCommandProgress()");

            try
            {
                // Raise the event in the base class
                command?.OnCommandProgress(command, response);

                var e = new CGateCommandProgressEventArgs { Command = command, Response = response };
                CommandProgress?.Invoke(this, e);

            }
            catch (Exception ex)
            {
                Log.Trace("Exception calling OnCommandProgress", ex);
            }
            Log.Trace("Exited OnCommandProgress()");
        }

        /// <summary>
        /// Returns only once the command's final line has arrived, CheckResponse has thrown, the
        /// command has timed out or it has been cancelled. The semaphore is held only while the
        /// command is registered and written, and the wait for completion happens after it is
        /// released, so other callers can send while this command is outstanding.
        /// </summary>
        public async Task SendCommandAsync(CGateCommand command)
        {
            Log.Trace("Entered SendCommandAsync()");

            // We use a semaphore to serialize command sends in case multiple callers
            // are vying for the opportunity. This effectively results in synchronous
            // behaviour from the requestors perspective
            await sendsemaphore.WaitAsync();

            CommandExecutionState executingstate;
            try
            {
                if (command == null)
                {
                    Log.Error("Command is null, Cannot proceed");
                    throw new ArgumentNullException(nameof(command));
                }
                if (client == null)
                {
                    Log.Error("TCPClient is null, Cannot proceed");
                    throw new ConnectionException("Not connected to C-Gate");
                }
                if (!client.Connected)
                {
                    Log.Error("TCPClient is not connect to Server, Cannot proceed");
                    throw new ConnectionException("Not connected to C-Gate");
                }

                // If our command doesn't have an ID yet, assign one
                if (command.CommandId == 0)
                {
                    command.CommandId = NextCommandId;
                    Log.Debug($"{nameof(command.CommandId)} = {command.CommandId}");
                }

                // The subclass's ToString builds the wire text, and a CRLF is appended only when
                // that text lacks one.
                var commandtosend = command.ToString();
                if (!commandtosend.EndsWith("\r\n", StringComparison.OrdinalIgnoreCase))
                {
                    commandtosend += "\r\n";
                }
                Log.Debug("commandtosend = " + commandtosend);

                // Register the command with the command tracker. The reader and sender will
                // find that for processing command responses.
                command.Result = CommandResult.Executing;
                executingstate = new CommandExecutionState(command)
                {
                    LastSeenTicks = DateTime.UtcNow.Ticks
                };
                executingcommands.TryAdd(command.CommandId, executingstate);

                // The socket is checked again just before writing, because the connection may have
                // dropped since the first check.
                if (!client.Connected)
                {
                    throw new ConnectionException("Not connected to C-Gate");
                }

                Log.Debug("Sending command to C-Gate...");
                await writer.WriteLineAsync(commandtosend);
                await writer.FlushAsync();
                Log.Debug("Command sent");
            }
            finally
            {
                sendsemaphore.Release();
                Log.Trace("Exited SendCommandAsync()");
            }

            // Wait for the command to complete one way or another
            await executingstate.CompletionWaitTask;
        }

        /// <summary>
        /// Removes the command and faults its waiting task with CommandCancelledException, so the
        /// pending SendCommandAsync throws. Unknown or already finished ids do nothing, and any
        /// later line for the id is treated by ReaderLoop as unmatched.
        /// </summary>
        public void CancelCommand(ulong commandid)
        {
            var executionstate = executingcommands.GetValueOrDefault(commandid);

            if (executionstate != null)
            {
                // The pair is fetched so that the key-and-value overload of TryRemove removes the
                // entry only while it still maps to that same state.
                var commandToRemove = executingcommands.FirstOrDefault(x => x.Key.Equals(commandid));
                executingcommands.TryRemove(commandToRemove);

                executionstate.Command.Result = CommandResult.Cancelled;
                executionstate.CompletionSource.TrySetException(new CommandCancelledException());

            }
        }

        /// <summary>
        /// Returns the number between the first '[' and the first ']' of the line, or 0 when the
        /// line is null, a bracket is missing, the brackets are empty or reversed, or the text is
        /// not a valid ulong. Examples: "[17] 200 OK" gives 17, "[] x" gives 0 and a greeting with
        /// no brackets gives 0.
        /// </summary>
        private ulong ExtractCommandId(string response)
        {
            Log.Trace("Entered ExtractCommandId()");

            try
            {
                Log.Debug("response = " + response);

                if (response == null)
                {
                    Log.Debug("result = 0 (response was null)");
                    return 0;
                }

                var beginindex = response.IndexOf("[", StringComparison.OrdinalIgnoreCase);
                var endindex = response.IndexOf("]", StringComparison.OrdinalIgnoreCase);

                if (beginindex < 0 || endindex < 0 || endindex - beginindex <= 1)
                {
                    Log.Debug("result = 0 (missing brackets)");
                    return 0;
                }

                var commandid = response.Substring(beginindex + 1, endindex - beginindex - 1);
                var result = ulong.TryParse(commandid, out var ulresult);
                if (result)
                {
                    Log.Debug($"{nameof(result)} = {ulresult}");
                    return ulresult;
                }

                Log.Debug("result = 0 (failed to parse value)");
                return 0;
            }
            finally
            {
                Log.Trace("Exited ExtractCommandId()");
            }
        }

        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.Debug("Entered ValidateServerCertificate()");

            try
            {
                Log.Debug($"{nameof(sslPolicyErrors)} = {sslPolicyErrors}");

                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                else
                {
                    return true;
                }
            }
            finally
            {
                Log.Debug("Exited ValidateServerCertificate()");
            }
        }

        #region Async Processing Loops
        /// <summary>
        /// Runs until it is cancelled, reaches end of stream or hits a read error. Each pass reads
        /// up to 262144 characters, appends them to linebuilder and then takes off every complete
        /// '\n'-terminated line and routes it by command id. A partial line stays in linebuilder
        /// until the rest arrives, since a line can be split across TCP reads.
        /// </summary>
        private async Task ReaderLoop(CancellationToken cancellationtoken)
        {
            Log.Trace("Entered ReaderLoop");

            try
            {
                var linebuilder = new StringBuilder(1024 * 1024);
                var readbuffer = new char[262144];
                var buf = new Memory<char>(readbuffer);

                while (!cancellationtoken.IsCancellationRequested)
                {
                    try
                    {
                        // We read as much as we can from the server to avoid blocking and
                        // potentially missing commands on the stream.
                        var nread = await reader.ReadAsync(buf, cancellationtoken).ConfigureAwait(false);
                        if (nread == 0)
                        {
                            // End of stream, the server closed the connection. Notify higher layers
                            Log.Info("C-Gate closed the connection. exiting loop");
                            CGateConnectionDisrupted?.Invoke(-1, EventArgs.Empty);
                            break;
                        }

                        // Append whatever we read to the line buffer.
                        linebuilder.Append(readbuffer, 0, nread);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation was requested, leave the loop
                        break;
                    }
                    catch (Exception ex)
                    {
                        // connection to CGate is corrupt. Notify higher layers
                        Log.Info($"C-Gate read failed. exiting loop ({ex})");
                        // After a read error, the loop exits quietly if cancellation was requested
                        // or Disconnect has already cleared the client. Otherwise a dead socket is
                        // closed and the shared token cancelled, so MonitorLoop stops too, and
                        // CGateConnectionDisrupted is raised.
                        if (cancellationtoken.IsCancellationRequested || client == null)
                        {
                            break;
                        }
                        if (!client.Connected)
                        {
                            if (_cancellationtokensource != null)
                            {
                                Log.Info("Stopping read loop");
                                _cancellationtokensource.Cancel();
                            }
                            _cancellationtokensource = null;
                            client.Close();
                        }
                        CGateConnectionDisrupted?.Invoke(-1, EventArgs.Empty);
                        break;
                    }

                    #region Process what's in the line buffer

                    // Pre-declare endindex so it exists outside the inner loop
                    int endindex;

                    // Everything from the server is newline-delimited lines of text, so we seek
                    // the line buffer for line ends looking to extract a server line response...
                    while ((endindex = linebuilder.ToString().IndexOf('\n')) > -1)
                    {
                        // TrimEnd drops the '\r' before the '\n' along with any trailing
                        // whitespace, and Remove drops the line together with its '\n'. Example:
                        // the buffer "[3] 200 OK\r\n[4" yields "[3] 200 OK" and leaves "[4" for
                        // the next read.
                        var response = linebuilder.ToString(0, endindex).TrimEnd();
                        linebuilder.Remove(0, endindex + 1);

                        Log.Debug("response = " + response);

                        // Look through the list of commands in progress to see what this response belongs to.
                        var commandid = ExtractCommandId(response);
                        // A line with no id maps to 0, which is never registered, so it falls to
                        // the unmatched branch.
                        var executionstate = executingcommands.GetValueOrDefault(commandid);

                        // Process the response for the identified command
                        if (executionstate != null)
                        {
                            // Refreshing this on every line keeps MonitorLoop from expiring a
                            // command that is still sending multi-line output.
                            executionstate.LastSeenTicks = DateTime.UtcNow.Ticks;
                            var command = executionstate.Command;

                            // The raw line is stored before CheckResponse runs, so it is kept in
                            // Response even when the check throws.
                            command.Response.Add(response);
                            try
                            {
                                // When CheckResponse throws, the command is removed and the
                                // caller's task is faulted with that exception, and the progress
                                // and completion events are skipped for it.
                                command.CheckResponse(response);
                            }
                            catch (Exception ex)
                            {                                
                                // There was a problem with the reply, chances are the cbus address is wrong so get it out of processing
                                var commandToRemove = executingcommands.FirstOrDefault(x => x.Key.Equals(commandid));
                                executingcommands.TryRemove(commandToRemove);

                                executionstate.CompletionSource.TrySetException(ex);
                                continue;
                            }
                            OnCommandProgress(command, response);

                            // Completion runs in this order: the completed event, IsComplete,
                            // removal, and finally releasing the caller. Because TrySetResult
                            // comes last, a caller resuming from SendCommandAsync finds IsComplete
                            // already set and the entry already gone.
                            if (IsLastResponse(command.CommandId, response))
                            {
                                OnCommandCompleted(command);
                                command.IsComplete = true;

                                var commandToRemove = executingcommands.FirstOrDefault(x => x.Key.Equals(commandid));
                                executingcommands.TryRemove(commandToRemove);

                                // Signal to the caller that the command was completed
                                executionstate.CompletionSource.TrySetResult();

                            }
                        }
                        else
                        {
                            // Unhandled response..
                            Log.Debug("response");
                        }
                    }

                    #endregion
                }
            }

            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                Log.Trace("Exited ReaderLoop");
            }
        }

        /// <summary>
        /// Once a second, scans the commands still in flight and expires any that has had no line
        /// for longer than its timeout, with a per-command override taking precedence.
        /// CommandTimeout is read once when the loop starts, so a later change takes effect only
        /// after reconnecting. Example: a CommandTimeout of 30 gives 300,000,000 ticks of 100 ns,
        /// so a command last seen 31 seconds ago is expired.
        /// </summary>
        private async Task MonitorLoop(CancellationToken cancellationtoken)
        {
            Log.Trace("Entered MonitorLoop");

            try
            {
                var timeout = TimeSpan.FromSeconds(CommandTimeout);
                var timeoutticks = timeout.Ticks;

                while (!cancellationtoken.IsCancellationRequested)
                {
                    try
                    {
                        // Wait one second in between each loop
                        await Task.Delay(1000, cancellationtoken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation was requested, leave the loop
                        break;
                    }

                    // Look for commands that have timed out and mark them appropriately
                    var now = DateTime.UtcNow.Ticks;
                    // Removing entries from a ConcurrentDictionary while enumerating it does not
                    // throw.
                    foreach (var (commandid, executionstate) in executingcommands)
                    {
                        var ticks = executionstate.CommandOverrideTimeoutTicks ?? timeoutticks;
                        if (now - executionstate.LastSeenTicks > ticks)
                        {
                            Log.Error($"Timeout {commandid}, Checked if time taken is more than {ticks}, where last seen is {executionstate.LastSeenTicks} and at present {now}");
                            // Only a command still marked Executing gets Result set to Timeout and
                            // its waiter released normally, so its caller sees Timeout rather than
                            // an exception.
                            if (executionstate.Command.Result == CommandResult.Executing)
                            {
                                executionstate.Command.Result = CommandResult.Timeout;
                                executionstate.CompletionSource.TrySetResult();
                            }

                            var commandToRemove = executingcommands.FirstOrDefault(x => x.Key.Equals(commandid));
                            executingcommands.TryRemove(commandToRemove);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                Log.Trace("Exited MonitorLoop");
            }
        }
        #endregion

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. Disconnect sets these fields to null,
        /// so a Dispose after Disconnect has nothing left to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                if (client != null)
                {
                    client.Dispose();
                }

                if (reader != null)
                {
                    reader.Dispose();
                }

                if (sslstream != null)
                {
                    sslstream.Dispose();
                }

                if (writer != null)
                {
                    writer.Dispose();
                }
            }

            disposed = true;
        }
        #endregion

    }
}
