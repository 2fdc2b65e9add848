/*
 * Wraps single C-Gate commands as async methods of the partial CGateService: database set and get,
 * method calls, unit identify queries, network create, list, open, close, sync and unravel, and
 * unit-address checks. Nearly every method checks its arguments, builds a command object, awaits
 * the class's SendCommandAsync (or Connection.SendCommandAsync in two cases) and then reads
 * command.Result. A non-success result becomes a CommandException carrying a CGate resource
 * message plus the command's error code and text. Answers come back as raw Response lines, which
 * are cut apart with IndexOf and Substring around "=", "]" or a known prefix. The long-running
 * sync and unravel methods share a pattern: an optional caller-chosen command id, a progress
 * handler attached before sending and detached in finally, and for syncs the shared timeout90
 * override.
 */
namespace IxneNor.CBus.Commission.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading.Tasks;
    using IxneNor.CBus.CGate.CommandApi;
    using IxneNor.CBus.Commission.Interfaces;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Services;

    public partial class CGateService : BaseService, ICGateService
    {
        /// <summary>
        /// Quotes the value with AttributeStringToCgateString before sending a DBSetCommand, so a
        /// null value fails there with ArgumentNullException. Any result other than Success, not
        /// only errors, raises CommandException with the Error_DBSet message.
        /// </summary>
        public async Task SendDBSetCommandAsync(string parameteraddress, string value)
        {
            Log.Trace("Entered SendDBSetCommandAsync()");

            if (string.IsNullOrWhiteSpace(parameteraddress))
            {
                // Empty and whitespace-only addresses are rejected here too, under
                // ArgumentNullException rather than ArgumentException.
                throw new ArgumentNullException(nameof(parameteraddress));
            }

            Log.Debug("parameteraddress = " + parameteraddress);
            Log.Debug("value = " + value);

            // The command is built from the already-quoted text, so whatever the quoting produces
            // is exactly what C-Gate receives.
            value = AttributeStringToCgateString(value);

            var command = new DBSetCommand(parameteraddress, value);
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_DBSet, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDBSetCommandAsync");
        }

        /// <summary>
        /// Follows the same steps as SendDBSetCommandAsync but sends a DBSetSafeCommand; its
        /// failures use the same Error_DBSet message, so callers cannot tell the two apart by
        /// message.
        /// </summary>
        public async Task SendDBSetSAFECommandAsync(string parameteraddress, string value)
        {
            Log.Trace("Entered SendDBSetSAFECommandAsync()");

            if (string.IsNullOrWhiteSpace(parameteraddress))
            {
                throw new ArgumentNullException(nameof(parameteraddress));
            }

            Log.Debug("parameteraddress = " + parameteraddress);
            Log.Debug("value = " + value);

            value = AttributeStringToCgateString(value);

            var command = new DBSetSafeCommand(parameteraddress, value);
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_DBSet, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDBSetSAFECommandAsync");
        }

        /// <summary>
        /// Backslashes must be doubled before quotes are escaped; in the other order, the backslash
        /// added in front of each quote would itself be doubled. For a\b"c the first step gives
        /// a\\b\"c. The cgateQuotePattern step then escapes spaces in the sections it matches, and
        /// the whole text is wrapped in a pair of double quotes.
        /// </summary>
        public string AttributeStringToCgateString(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Escape this string as per CGate requirements
            var result = value.Replace(@"\", @"\\").Replace(@"""", @"\""");

            // Any non-quoted sections with spaces, escape the space
            result = cgateQuotePattern.Replace(result, (m) => m.Value.Replace(" ", @"\ "));

            // Wrap entire string in quotes
            return @"""" + result + @"""";
        }

        /// <summary>
        /// Returns every attribute in the reply as name/value pairs. For a line such as 300
        /// //PROJ/254/56: Level=0 with objectidentifier //PROJ/254/56, no "]" is found and the
        /// identifier starts at index 4. Cutting from 4+13+2 = 19 leaves Level=0, which gives the
        /// pair Level and 0. parameteraddress is not checked and is passed to GetCommand as it is.
        /// </summary>
        public async Task<IDictionary<string, string>> SendGetCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendGetCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }

            Log.Debug("objectidentifier = " + objectidentifier);

            var command = new GetCommand(objectidentifier, parameteraddress);
            command.Priority = priority;
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (string rawresponse in command.Response)
            {
                string response = rawresponse;
                // A line containing "]" has everything up to and including that bracket, plus the
                // character after it, removed before the identifier is searched for.
                if (rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    response = rawresponse.Substring(rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2);
                }

                int idx = response.IndexOf(objectidentifier, StringComparison.OrdinalIgnoreCase);
                if (idx != -1)
                {
                    // Skips the identifier and the two characters that follow it, such as the ": "
                    // in the example above.
                    response = response.Substring(idx + objectidentifier.Length + 2);
                }

                // A line left empty after cutting adds no entry.
                if (!string.IsNullOrEmpty(response))
                {
                    // response should now just be "attribute=value"
                    int equalpos = response.IndexOf('=', StringComparison.OrdinalIgnoreCase);
                    // A remaining line with no '=' gives an equalpos of -1, and Substring then
                    // throws ArgumentOutOfRangeException, which ends the whole parse.
                    string name = response.Substring(0, equalpos);
                    string value = response.Substring(equalpos + 1);
                    // Dictionary.Add throws ArgumentException if two lines give the same attribute
                    // name.
                    result.Add(name, value);
                }
            }

            Log.Trace("Exited SendGetCommandAsync");
            return result;
        }

        /// <summary>
        /// Calls a named method on a C-Gate object, with optional string arguments. Because the
        /// params array comes after the optional priority, a caller who passes arguments must also
        /// supply a priority, either by position or by name. A failure is reported with the
        /// Error_DBGet message.
        /// </summary>
        public async Task SendDoCommandAsync(string objectidentifier, string methodname, CommandPriority priority = CommandPriority.Normal, params string[] parameters)
        {
            Log.Trace("Entered SendGetCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }

            if (string.IsNullOrWhiteSpace(methodname))
            {
                throw new ArgumentNullException(nameof(methodname));
            }

            Log.Debug($"{nameof(objectidentifier)} = {objectidentifier}, {nameof(methodname)} = {methodname}, {nameof(parameters)} = {parameters}");

            var command = new DoCommand(objectidentifier, methodname, parameters);
            command.Priority = priority;
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendGetCommandAsync");
        }

        /// <summary>
        /// Only the eight listed identify types are accepted, and they are matched exactly and
        /// case-sensitively. A null type fails that match and throws ArgumentException. The command
        /// goes straight to Connection.SendCommandAsync rather than through the class's
        /// SendCommandAsync. The result is the text after the first '=' of the first response line,
        /// so a=b=c returns b=c, and a line without '=' is returned whole because IndexOf gives -1
        /// and -1+1 is 0.
        /// </summary>
        public async Task<string> GetIdValueAsync(string unitaddress, string identifytype)
        {
            if (string.IsNullOrWhiteSpace(unitaddress))
            {
                throw new ArgumentNullException(nameof(unitaddress));
            }

            var allowedtypes = new[] { "manufacturer", "man", "0", "type", "version", "summary", "cdg_status", "cdg_line_status" };
            if (!allowedtypes.Contains(identifytype))
            {
                throw new ArgumentException(string.Format(CGate.Error_Id_UnknownType, identifytype), nameof(identifytype));
            }

            var command = new IdCommand(unitaddress, identifytype);
            await Connection.SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Id, command.ErrorCode, command.ErrorMessage);
            }

            // ResultResponse
            var response = command.Response[0];
            return response.Substring(response.IndexOf("=") + 1);
        }

        /// <summary>
        /// Any exception, whether from argument checks, a failed command or parsing, is logged and
        /// turned into false. So false means either "not factory default" or "could not tell". True
        /// requires that the cdg_status text contain DALI_IDENTIFY__IS_FACTORY_DEFAULT_TRUE.
        /// </summary>
        public async Task<bool> TryGetIdIsFactoryDefaultAsync(string unitaddress)
        {
            this.Log.Trace("Entered TryGetIdIsFactoryDefaultAsync()");

            try
            {
                var raw = await this.GetIdValueAsync(unitaddress, "cdg_status");
                return raw.IndexOf(DALI_IDENTIFY__IS_FACTORY_DEFAULT_TRUE) >= 0;
            }
            catch (Exception ex)
            {
                this.Log.Error(ex);
                return false;
            }
            finally
            {
                this.Log.Trace("Exited TryGetIdIsFactoryDefaultAsync()");
            }
        }

        /// <summary>
        /// Creates a network and returns its OID string. A successful command with no response
        /// lines is still treated as a failure: it is logged and raised with Error_DBCreateNet. The
        /// int address is not range-checked here.
        /// </summary>
        public async Task<string> SendDBCreateNetCommandAsync(int address, string networkname, string networktype, string interfaceaddress)
        {
            Log.Trace("Entered SendDBCreateNetCommandAsync");

            if (networkname == null) throw new ArgumentNullException(nameof(networkname));
            if (networktype == null) throw new ArgumentNullException(nameof(networktype));
            if (interfaceaddress == null) throw new ArgumentNullException(nameof(interfaceaddress));

            var command = new DBCreateNetCommand(address, networkname, networktype, interfaceaddress);
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_DBCreateNet, command.ErrorCode, command.ErrorMessage);
            }

            var response = command.Response.FirstOrDefault();
            if (response != null)
            {
                // Takes everything after "OID=", so a line ending OID=abc returns abc. If "OID="
                // is missing, IndexOf returns -1 and the cut starts at index 3.
                var oid = response.Substring(response.IndexOf("OID=") + 4);
                Log.Trace("Exited SendDBCreateNetCommandAsync");
                return oid;
            }

            Log.Error("Unable to parse oid in SendDBCreateNetCommandAsync");
            throw new CommandException(CGate.Error_DBCreateNet, command.ErrorCode, command.ErrorMessage);
        }

        public async Task<IEnumerable<string>> SendPortListCommandAsync()
        {
            Log.Trace("Entered SendPortListCommandAsync");

            try
            {
                var command = new PortListCommand();
                await SendCommandAsync(command);
                // On success, each line is cut to start at "port=", keeping that prefix. Select is
                // lazy, so the cutting runs only when the caller enumerates the result, after this
                // method has returned. A line without "port=" then throws
                // ArgumentOutOfRangeException at that point. NoRecordsFound is treated as an empty
                // list, and every other result throws.
                if (command.Result == CommandResult.Success)
                {
                    // Returning a better interpreted value 
                    return command.Response.Select(x => x.Substring(x.IndexOf("port=")));
                }
                else if (command.Result == CommandResult.NoRecordsFound)
                {
                    return Enumerable.Empty<string>();
                }

                throw new CommandException(CGate.Error_PortList, command.ErrorCode, command.ErrorMessage);
            }
            finally
            {
                Log.Trace("Exited SendPortListCommandAsync");
            }
        }

        public async Task<IEnumerable<string>> SendNetListCommandAsync(string projectname)
        {
            Log.Trace("Entered SendNetListCommandAsync");

            // A null project is rejected, but an empty name is allowed through.
            if (projectname == null) throw new ArgumentNullException(nameof(projectname));

            try
            {
                var command = new NetListCommand(projectname);
                await SendCommandAsync(command);
                if (command.Result == CommandResult.Success)
                {
                    // Each line is lazily cut to start at "network=", keeping the prefix, the same
                    // way as the port list. A line missing it throws only when enumerated.
                    return command.Response.Select(x => x.Substring(x.IndexOf("network=")));
                }
                else if (command.Result == CommandResult.NoRecordsFound)
                {
                    // NoRecordsFound gives an empty immutable list rather than an exception.
                    return ImmutableList<string>.Empty;
                }

                throw new CommandException(CGate.Error_NetList, command.ErrorCode, command.ErrorMessage);
            }
            finally
            {
                Log.Trace("Exited SendNetListCommandAsync");
            }
        }

        /// <summary>
        /// The command result is never inspected, so a failed network load does not raise
        /// CommandException here.
        /// </summary>
        public async Task SendNetLoadCommandAsync()
        {
            Log.Trace("Entered SendNetLoadCommandAsync");

            var command = new NetLoadCommand();
            await SendCommandAsync(command);

            Log.Trace("Entered SendNetLoadCommandAsync");
        }

        public async Task SendNetCloseCommandAsync(int networkaddress)
        {
            Log.Trace("Entered SendNetCloseCommandAsync");

            try
            {
                var command = new NetCloseCommand(networkaddress);
                await SendCommandAsync(command);

                // Any non-success close is raised with the Error_Network_Close message.
                if (command.Result != CommandResult.Success)
                {
                    throw new CommandException(CGate.Error_Network_Close, command.ErrorCode, command.ErrorMessage);
                }
            }
            finally
            {
                Log.Trace("Entered SendNetCloseCommandAsync");
            }
        }

        /// <summary>
        /// Runs at Background priority, so it does not compete with Normal-priority work in the
        /// queue. projectname is not validated before the address is built.
        /// </summary>
        public async Task SendBackgroundNetOpenCommandAsync(string projectname, int networkaddress)
        {
            Log.Trace("Entered SendBackgroundNetOpenCommandAsync");

            try
            {
                var command = new NetOpenCommand(projectname, networkaddress);
                command.Priority = CommandPriority.Background;
                await SendCommandAsync(command);

                if (command.Result != CommandResult.Success)
                {
                    throw new CommandException(CGate.Error_Network_Open, command.ErrorCode, command.ErrorMessage);
                }
            }
            finally
            {
                Log.Trace("Entered SendBackgroundNetOpenCommandAsync");
            }
        }

        /// <summary>
        /// Reads the InterfaceState attribute of //project/network and maps its text through
        /// CGateUtilities.ParseNetworkInterfaceState. A failed get is reported with the
        /// Error_Network_Open message, while a reply with no lines uses Error_Network_GetStatus.
        /// </summary>
        public async Task<NetworkInterfaceState> SendGetNetworkStatusCommandAsync(string projectname, int networkaddress)
        {
            Log.Trace("Entered SendGetNetworkStatusCommandAsync");

            try
            {
                var command = new GetCommand($"//{projectname}/{networkaddress}", "InterfaceState");
                await SendCommandAsync(command);

                if (command.Result != CommandResult.Success)
                {
                    throw new CommandException(CGate.Error_Network_Open, command.ErrorCode, command.ErrorMessage);
                }

                // grab result line
                var response = command.Response.FirstOrDefault();

                if (response != null)
                {
                    // parse ResultResponse
                    var prefix = "InterfaceState";
                    // For ...InterfaceState=running the cut starts after the 14-character prefix
                    // and the '=', leaving running. If the prefix is absent, -1+15 starts the cut
                    // at index 14.
                    var status = response.Substring(response.IndexOf(prefix + "=") + prefix.Length + 1);
                    return CGateUtilities.ParseNetworkInterfaceState(status);
                }

                Log.Warn("Unable to determine network state in SendGetNetworkStatusCommandAsync");
                throw new CommandException(CGate.Error_Network_GetStatus, command.ErrorCode, command.ErrorMessage);
            }
            finally
            {
                Log.Trace("Exited SendGetNetworkStatusCommandAsync");
            }
        }

        public async Task SendNetDeleteCommandAsync(int networkaddress)
        {
            Log.Trace("Entered SendNetDeleteCommandAsync");

            try
            {
                // The command's result is not checked, so the delete is fire-and-await with no
                // failure exception from this method.
                await SendCommandAsync(new NetDeleteCommand(networkaddress));
            }
            finally
            {
                Log.Trace("Entered SendNetDeleteCommandAsync");
            }
        }

        /// <summary>
        /// Synchronises a whole network at //project/network. The fast flag and retry count are
        /// passed through to NetSyncCommand.
        /// </summary>
        public async Task SendNetSyncCommandAsync(
            string projectname,
            int networkaddress,
            bool fast,
            int? retries,
            CommandProgressEventHandler progress,
            CommandPriority priority = CommandPriority.Normal,
            ulong? commandid = null)
        {
            Log.Trace("Entered SendNetSyncCommandAsync");

            var address = $"//{projectname}/{networkaddress}";

            var cmd = new NetSyncCommand(address, fast, retries);
            // A command id is assigned only when the caller supplies one. Supplying it lets the
            // caller later cancel this sync through SendStopCommandAsync with the same id.
            if (commandid is ulong cid)
            {
                cmd.CommandId = cid;
            }
            
            // Uses the shared timeout90 override instead of the default command timeout.
            cmd.CommandTimeoutOverride = timeout90;
            cmd.Priority = priority;
            // The handler is attached before sending so that progress raised during the send
            // reaches the caller.
            cmd.CommandProgress += progress;

            try
            {
                await SendCommandAsync(cmd);

                if (cmd.Result != CommandResult.Success)
                {
                    throw new CommandException(CGate.Error_Stop, cmd.ErrorCode, cmd.ErrorMessage);
                }
            }
            finally
            {
                // Detaching in finally, on success or exception, stops the caller's handler from
                // staying attached to the command object.
                cmd.CommandProgress -= progress;
                Log.Trace("Exited SendNetSyncCommandAsync");
            }
        }

        /// <summary>
        /// Targets a single unit; project P, network 254 and unit 12 give //P/p/254/12. Like the
        /// other syncs, it uses timeout90, and a failure is reported with the Error_Stop message.
        /// </summary>
        public async Task SendQSyncCommandAsync(string projectname, int networkaddress, int unitaddress, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendQSyncCommandAsync");

            var address = $"//{projectname}/p/{networkaddress}/{unitaddress}";

            var cmd = new QSyncCommand(address);
            cmd.CommandTimeoutOverride = timeout90;
            cmd.Priority = priority;
            try
            {
                await SendCommandAsync(cmd);

                if (cmd.Result != CommandResult.Success)
                {
                    throw new CommandException(CGate.Error_Stop, cmd.ErrorCode, cmd.ErrorMessage);
                }
            }
            finally
            {
                Log.Trace("Exited SendQSyncCommandAsync");
            }
        }

        public async Task SendNetSyncNewCommandAsync(string projectname, int networkaddress, int unitaddress, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendNetSyncNewCommandAsync");

            // Unlike SendQSyncCommandAsync, the address stops at the network. The unit address
            // goes to NetSyncNewCommand as a separate string, so unit 12 is sent as "12".
            var address = $"//{projectname}/p/{networkaddress}";

            var cmd = new NetSyncNewCommand(address, $"{unitaddress}");
            cmd.CommandTimeoutOverride = timeout90;
            cmd.Priority = priority;
            try
            {
                await SendCommandAsync(cmd);

                if (cmd.Result != CommandResult.Success)
                {
                    throw new CommandException(CGate.Error_Stop, cmd.ErrorCode, cmd.ErrorMessage);
                }
            }
            finally
            {
                // A failure is raised with Error_Stop, the same message as the other sync
                // commands.
                Log.Trace("Exited SendQSyncCommandAsync");
            }
        }

        public async Task SendStopCommandAsync(ulong targetcommandid, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered (SendStopCommandAsync)");

            var cmd = new StopCommand(targetcommandid);
            cmd.Priority = priority;
            // Sets a timeout override of 0 for the stop request; the result is not checked
            // afterwards.
            cmd.CommandTimeoutOverride = 0;
            try
            {
                await SendCommandAsync(cmd);
            }
            finally
            {
                Log.Trace("Exited (SendStopCommandAsync)");
            }
        }

        /// <summary>
        /// Sends a NetUnravelCommand for //project/network with its flag fixed to true. The id and
        /// progress handling match SendNetSyncCommandAsync, but no timeout override is set.
        /// </summary>
        public async Task SendUnravelCommandAsync(string projectname, int networkaddress, CommandProgressEventHandler progress, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null)
        {
            Log.Trace("Entered SendUnravelCommandAsync");

            var address = $"//{projectname}/{networkaddress}";

            var cmd = new NetUnravelCommand(address, true);
            if (commandid is ulong cid)
            {
                cmd.CommandId = cid;
            }

            cmd.Priority = priority;
            cmd.CommandProgress += progress;

            try
            {
                await SendCommandAsync(cmd);

                if (cmd.Result != CommandResult.Success)
                {
                    throw new CommandException(CGate.Error_Stop, cmd.ErrorCode, cmd.ErrorMessage);
                }
            }
            finally
            {
                cmd.CommandProgress -= progress;
                Log.Trace("Exited SendUnravelCommandAsync");
            }
        }

        /// <summary>
        /// True only for exactly one unit. Duplicates and an empty address both give false, and
        /// exceptions from the check propagate.
        /// </summary>
        public async Task<bool> CheckSingleUnitAtAddressAsync(int networkaddress, int unitaddress)
        {
            return await CheckUnitAddressAsync(networkaddress, unitaddress) == 1;
        }

        /// <summary>Check the specified address to see if there are single units, duplicate or no units</summary>
        /// <param name="networkaddress">network address</param>
        /// <param name="unitaddress">unit address</param>
        /// <returns>0 = No Units, 1 = Single unit, 2 = Duplicate units</returns>
        public async Task<int> CheckUnitAddressAsync(int networkaddress, int unitaddress)
        {
            // Builds the three expected sentences for this unit and compares each response line
            // after StripResponseCode, Trim and ToLower. The comparison is on the whole line. For
            // unit 5, "Single unit detected at address: 5" becomes its lowercase form and returns
            // 1. Matches are tested single first, then duplicate, then none, so the single case
            // wins if several lines match.
            var command = new NetCheckUnitCommand(networkaddress, unitaddress.ToString());
            await Connection.SendCommandAsync(command);

            string nounits = $"No units detected at address: {unitaddress}".ToLower();
            string single = $"Single unit detected at address: {unitaddress}".ToLower();
            string duplicate = $"Duplicate units detected at address: {unitaddress}".ToLower();

            if (command.Result == CommandResult.Success)
            {
                // normalised is lazy, so each Any call below runs the stripping and lowering over
                // the response lines again.
                var normalised = command.Response.Select(s => StripResponseCode(s).Trim().ToLower());

                if (normalised.Any(s => s.Equals(single)))
                {
                    return 1;
                }

                if (normalised.Any(s => s.Equals(duplicate)))
                {
                    return 2;
                }

                if (normalised.Any(s => s.Equals(nounits)))
                {
                    return 0;
                }

                // unknown response?!
                throw new CommandException("Invalid response line");
            }

            // Any non-success result, including NoRecordsFound, ends here. A successful result
            // whose lines match none of the three sentences throws "Invalid response line" above
            // instead.
            throw new CommandException("Unknown Response");
        }

        /// <summary>Sends a set command for the supplied parameter address.</summary>
        /// <param name="parameteraddress">Address to set.</param>
        /// <param name="value">Value to use.</param>
        public async Task SendSetCommandAsync(string parameteraddress, string value)
        {
            Log.Trace("Entered SendSetCommandAsync()");

            if (string.IsNullOrWhiteSpace(parameteraddress))
            {
                throw new ArgumentNullException(nameof(parameteraddress));
            }

            Log.Debug("parameteraddress = " + parameteraddress);
            Log.Debug("value = " + value);

            // Unlike the DBSet methods, the value is sent without AttributeStringToCgateString
            // quoting, and a null value is not rejected here. A failure still uses the Error_DBSet
            // message.
            var command = new SetCommand(parameteraddress, value);
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_DBSet, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendSetCommandAsync");
        }
    }
}
