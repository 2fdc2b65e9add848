using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models.Dali;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// A helper class for common C-Gate commands.
    /// </summary>
    public partial class CGateService : IxneNor.CBus.Services.BaseService, ICGateService
    {

        #region Methods

        /// <summary>
        /// Sends a SendDaliExtractCommand  to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="dalisessionid">The Dali Schedule Session Id</param>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="deviceaddress">The device address.</param>
        /// <param name="line">The Dali line of the device.</param>
        /// <param name="type">The Dali extract type of the command.</param>
        /// <param name="priority">The command's queue priority.</param>
        /// <param name="progress">The command's progress triggering method.</param>
        /// <param name="commandid">The optional command ID to use.</param>
        /// <param name="optionalparams">The payload.</param>
        /// <returns>The task.</returns>
        public async Task SendDaliExtractCommandAsync(string dalisessionid, int networkaddress, int deviceaddress, CommandProgressEventHandler progress, DaliConstants.DaliLine line = DaliConstants.DaliLine.BOTH, DaliConstants.DaliExtractType type = DaliConstants.DaliExtractType.FULL, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null, string optionalparams = null)
        {
            Log.Trace("Entered SendDaliExtractCommandAsync");

            // A network address of 254 and a device address of 12 give "254/p/12".
            string address = $"{networkaddress}/p/{deviceaddress}";
            DaliExtractCommand cmd = new(dalisessionid, address, line, type, optionalparams);
            // The command keeps its own id unless the caller supplies one.
            if (commandid != null)
            {
                cmd.CommandId = commandid.Value;
            }

            // Extraction runs with the timeout90 override rather than the command's own timeout.
            cmd.CommandTimeoutOverride = timeout90;
            cmd.Priority = priority;
            // The handler is attached for this call only and removed in the finally block. It
            // stops receiving progress from this command once the call ends, whether the send
            // succeeded, failed or threw.
            cmd.CommandProgress += progress;
            try
            {
                await SendCommandAsync(cmd);

                // A non-success result becomes a CommandException carrying the server's error code
                // and message. The exit trace is still written because it sits in the finally
                // block.
                if (cmd.Result != CommandResult.Success)
                {
                    throw new CommandException(Language.CGate.Error_Stop, cmd.ErrorCode, cmd.ErrorMessage);
                }
            }
            finally
            {
                cmd.CommandProgress -= progress;
                Log.Trace("Exited SendDaliExtractCommandAsync");
            }
        }

        /// <summary>
        /// Sends the Dali Gateway List Command to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="priority">The request priority.  Default is 10 (background tasks)</param>
        /// <param name="projectName">The cbz file name for the project to query</param>
        /// <returns>DaliGatewayResponse</returns>
        public async Task<IList<DaliGatewayResponse>> SendDaliGatewayListCommandAsync(string projectName, CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered SendDaliGatewayListCommandAsync()");

            DaliGatewayListCommand command = new(projectName)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            List<DaliGatewayResponse> result = new();
            // Error 450 means there is nothing to list and yields an empty list. This check must
            // run before the general failure check, which would otherwise throw.
            if (command.Result != CommandResult.Success
                && command.ErrorCode == 450)
            {
                // 450 makes it a success here
                return result;
            }

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            foreach (var rawresponse in command.Response)
            {
                var response = rawresponse;
                // A line may carry a stamp ending in "]", and everything up to the first "]" plus
                // one more character is dropped. For "[10:00:01] 130-{...}" the "]" sits at index
                // 9, so slicing from 11 leaves "130-{...}". The first "]" in the line is used
                // wherever it occurs.
                if (rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // if required remove date stamp
                    response = rawresponse[(rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2)..];
                }
                // Only lines containing "130-" carry data. The four prefix characters are skipped
                // and the rest is read as JSON, and lines without the prefix are ignored. A
                // successful command with no such lines therefore yields an empty list.
                var idx = response.IndexOf("130-", StringComparison.OrdinalIgnoreCase);
                if (idx != -1)
                {
                    response = response[(idx + 4)..];
                    var data = DaliJsonConvert.DeserializeObject<DaliGatewayResponse>(response);
                    // A line whose JSON deserializes to null is dropped rather than added as a
                    // null entry.
                    if (data != null)
                    {
                        result.Add(data);
                    }
                }
            }

            // The exit trace is written only after parsing completes. The 450 early return and the
            // thrown failure both leave it out.
            Log.Trace("Exited SendDaliGatewayListCommandAsync");
            return result;
        }

        /// <summary>
        /// Sends the Dali Gateway NAC Summary List Command to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="networkAddress">Network address of the lighting application</param>
        /// <param name="priority">The request priority.  Default is 10 (background tasks)</param>
        /// <param name="projectName">The cbz file name for the project to query</param>
        /// <returns>DaliNacSummaryResponse</returns>
        public async Task<IList<DaliNacSummaryResponse>> SendDaliGatewayNacSummaryListCommandAsync(int networkAddress, string projectName, CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered SendDaliGatewayNacSummaryListCommandAsync()");

            DaliGatewayNacSummaryListCommand command = new(networkAddress, projectName)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            List<DaliNacSummaryResponse> result = new();
            // As in the gateway list, 450 yields an empty list and must be checked before the
            // general failure.
            if (command.Result != CommandResult.Success
                && command.ErrorCode == 450)
            {
                // 450 makes it a success here
                return result;
            }

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_Dali_NacSummaryFailedResponse, command.ErrorCode, command.ErrorMessage);
            }

            foreach (var rawresponse in command.Response)
            {
                var response = rawresponse;
                // The stamp is removed the same way as in the gateway list: text up to the first
                // "]" and one following character is dropped.
                if (rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // if required remove date stamp
                    response = rawresponse[(rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2)..];
                }
                var idx = response.IndexOf("130-", StringComparison.OrdinalIgnoreCase);
                if (idx != -1)
                {
                    response = response[(idx + 4)..];
                    var data = DaliJsonConvert.DeserializeObject<DaliNacSummaryResponse>(response);
                    if (data != null)
                    {
                        result.Add(data);
                    }
                }
            }

            Log.Trace("Exited SendDaliGatewayNacSummaryListCommandAsync");
            return result;
        }

        /// <summary>
        /// Attempts to sends the Dali Gateway Device ID List Command to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="networkAddress">Network address of the lighting application</param>
        /// <param name="priority">The request priority.  Default is 10 (background tasks)</param>
        /// <param name="projectName">The cbz file name for the project to query</param>
        /// <returns>ISet&lt;Int&gt;</returns>
        public async Task<ISet<int>> TrySendDaliGatewayDeviceIdListCommandAsync(int networkAddress, string projectName, CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered TrySendDaliGatewayDeviceIdListCommandAsync()");

            // The set is created outside the try so that the normal path, the 450 path and the
            // catch path all return this one instance.
            HashSet<int> result = new();
            try
            {
                DaliGatewayDeviceIdListCommand command = new(networkAddress, projectName)
                {
                    Priority = priority
                };

                await SendCommandAsync(command);

                // Error 450 returns the empty set instead of failing, so this check must stay
                // ahead of the general failure check.
                if (command.Result != CommandResult.Success
                    && command.ErrorCode == 450)
                {
                    // 450 makes it a success here
                    return result;
                }

                // This exception is caught by the handler below. It is logged and the method
                // returns the set, so callers never receive a CommandException from this method.
                if (command.Result != CommandResult.Success)
                {
                    throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
                }

                foreach (var rawresponse in command.Response)
                {
                    var response = rawresponse;
                    if (rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // if required remove date stamp
                        response = rawresponse[(rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2)..];
                    }
                    var idx = response.IndexOf("130-", StringComparison.OrdinalIgnoreCase);
                    if (idx != -1)
                    {
                        response = response[(idx + 4)..];
                        // Each data line must deserialize to a single int. A line that fails is
                        // logged and skipped, so one bad line does not lose ids already read or
                        // stop later lines.
                        try
                        {
                            var data = DaliJsonConvert.DeserializeObject<int>(response);
                            // Being a set, an id reported on several lines is kept once.
                            result.Add(data);
                        }
                        catch (JsonException je)
                        {
                            Log.Warn(je, "TrySendDaliGatewayDeviceIdListCommandAsync ignoring failed parse line");
                        }
                    }
                }

                return result;
            }
            catch (CommandException cex)
            {
                Log.Error(cex, "failed to load device_id set");
                return result;
            }
            finally
            {
                Log.Trace("Exited TrySendDaliGatewayDeviceIdListCommandAsync");
            }
        }

        /// <summary>
        /// Sends the Dali Session List Command to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="priority">The request priority.  Default is 10 (background tasks)</param>
        /// <returns>The session names.</returns>
        public async Task<IList<string>> SendDaliSessionListCommandAsync(CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered SendDaliSessionListCommandAsync()");

            DaliSessionListCommand command = new()
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            List<string> result;
            // Error 450 is treated as an empty session list, and any other failure throws. The
            // command's Result is rewritten to Success, so anything inspecting the command
            // afterwards sees it as succeeded.
            if (command.Result != CommandResult.Success)
            {
                if (command.ErrorCode != 450)
                {
                    throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
                }

                // 450 makes it a success here
                command.Result = CommandResult.Success;
                result = new List<string>();
            }
            else
            {
                result = ParseDaliSessionListResponse(command.Response);
            }

            Log.Trace("Exited SendDaliSessionListCommandAsync");
            return result;
        }

        /// <summary>
        /// Parses through a command's Responses from the cmd line and returns a structured list of List
        /// </summary>
        /// <param name="cmdResponses">The command's responses.</param>
        /// <returns>List</returns>
        private static List<string> ParseDaliSessionListResponse(List<string> cmdResponses)
        {
            // Yields one entry per line containing "130-", in response order. Lines without that
            // prefix are skipped.
            List<string> sessionResponseItems = new();
            foreach (var resp in cmdResponses)
            {
                string response = resp;
                if (resp.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // if required remove date stamp
                    response = resp[(resp.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2)..];
                }

                var idx = response.IndexOf("130-", StringComparison.OrdinalIgnoreCase);
                if (idx != -1)
                {
                    response = response[(idx + 4)..];
                    // Takes the text from two characters after the first ':' up to the next '"'.
                    // For the remainder key:"S1" the colon is at index 3, so slicing from 5 gives
                    // S1", and cutting at the quote leaves S1. With no colon the whole remainder
                    // is kept, and with no quote everything after the cut is kept.
                    var x = response.IndexOf(":", StringComparison.OrdinalIgnoreCase);
                    if (x != -1)
                    {
                        response = response[(x + 2)..];
                    }
                    var y = response.IndexOf("\"", StringComparison.OrdinalIgnoreCase);
                    if (y != -1)
                    {
                        response = response[..y];
                    }

                    // Added even when the result is empty. There is no filtering or deduplication
                    // of names.
                    sessionResponseItems.Add(response);
                }
            }
            return sessionResponseItems;
        }

        /// <summary>
        /// Sends the Dali Session Create Command to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="dalisessionid">The new session id</param>
        /// <param name="priority">The request priority.  Default is 10 (background tasks)</param>
        public async Task SendDaliCreateSessionCommandAsync(string dalisessionid, CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered SendDaliCreateSessionCommandAsync()");

            // Null, empty and whitespace-only ids are all rejected with ArgumentNullException
            // before anything is sent.
            if (string.IsNullOrWhiteSpace(dalisessionid))
            {
                throw new ArgumentNullException(nameof(dalisessionid));
            }
            Log.Debug($"{nameof(dalisessionid)} = {dalisessionid}");

            DaliSessionNewCommand command = new(dalisessionid)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliCreateSessionCommandAsync");
        }

        /// <summary>
        /// Sends the Dali Session Array Get Async command to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="parameteraddress">The parameter address for DB output.</param>
        /// <returns>The parsed name/value pairs.</returns>
        public async Task<IDictionary<string, string>> SendDaliSessionArrayGetAsync(string parameteraddress)
        {
            Log.Trace("Entered SendDaliSessionArrayGetAsync()");

            if (string.IsNullOrWhiteSpace(parameteraddress))
            {
                throw new ArgumentNullException(nameof(parameteraddress));
            }
            Log.Debug($"{nameof(parameteraddress)} = {parameteraddress}");

            DBGetCommand command = new(parameteraddress);
            await SendCommandAsync(command);

            Dictionary<string, string> result;
            // Only a Failure result with code 401 counts as an empty result. Code 401 with any
            // other result, and every other failure, throws.
            if (command.Result == CommandResult.Success)
            {
                result = ParseDBGetResponse(command.Response);
            }
            else if (command.Result == CommandResult.Failure && command.ErrorCode == 401)
            {
                // this is equivalent to a success case and returns no data, but it's still a fault response
                result = new Dictionary<string, string>();
            }
            else
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliSessionArrayGetAsync");
            return result;
        }

        /// <summary>
        /// Sends the Dali Session Deploy command to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="dalisessionid">The Dali session ID.</param>
        /// <param name="networkaddress">The network address to target</param>
        /// <param name="line">The Dali line to target</param>
        /// <param name="type">The deploy type to perform</param>
        /// <param name="optionalparams">The string containing network and group addresses.</param>
        /// <param name="priority">The queueing priority of the command.</param>
        /// <param name="progress">The event handler to hook into command progress, null if not required.</param>
        /// <param name="commandid">The optional command ID to use.</param>
        public async Task SendDaliDeployCommandAsync(string dalisessionid, string networkaddress, DaliConstants.DaliLine line = DaliConstants.DaliLine.BOTH, DaliConstants.DaliDeployType type = DaliConstants.DaliDeployType.FULL, string? optionalparams = null, CommandPriority priority = CommandPriority.Normal, CommandProgressEventHandler? progress = null, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliDeployCommandAsync()");

            // A blank session id is rejected before sending, in the same way as in session
            // creation.
            if (string.IsNullOrWhiteSpace(dalisessionid))
            {
                throw new ArgumentNullException(nameof(dalisessionid));
            }
            Log.Debug($"{nameof(dalisessionid)} = {dalisessionid}");

            DaliSessionDeployCommand command = new(dalisessionid, networkaddress, line, type, optionalparams);
            // The command keeps its own id unless the caller supplies one.
            if (commandid != null)
            {
                command.CommandId = commandid.Value;
            }
            command.Priority = priority;
            // The progress handler is optional here and is attached only when one is supplied.
            if (progress != null)
            {
                command.CommandProgress += progress;
            }

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliDeployCommandAsync");
        }

        /// <summary>
        /// Sends the SendDaliWinkOnCommand to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="line">The Dali line.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="optionaladdress">The optional address.</param>
        /// <param name="optionaltimeout">The optional timeout.</param>
        /// <param name="priority">The priority.</param>
        public async Task SendDaliWinkOnCommandAsync(string networkaddress, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.AUTO, string? optionaladdress = null, int optionaltimeout = 30, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendDaliWinkOnCommandAsync()");

            // Null, empty and whitespace-only network addresses are rejected before a command is
            // built.
            if (string.IsNullOrWhiteSpace(networkaddress))
            {
                throw new ArgumentNullException(nameof(networkaddress));
            }
            Log.Debug($"{nameof(networkaddress)} = {networkaddress}");

            DaliWinkEcgOnCommand command = new(networkaddress, line, mode, optionaladdress, optionaltimeout)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_Dali_FailedResponse, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliWinkOnCommandAsync");
        }

        /// <summary>
        /// Sends the SendDaliWinkOffCommand to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="line">The Dali line.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="priority">The priority.</param>
        public async Task SendDaliWinkOffCommandAsync(string networkaddress, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.AUTO, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendDaliWinkOffCommandAsync()");

            // Null, empty and whitespace-only network addresses are rejected before a command is
            // built.
            if (string.IsNullOrWhiteSpace(networkaddress))
            {
                throw new ArgumentNullException(nameof(networkaddress));
            }
            Log.Debug($"{nameof(networkaddress)} = {networkaddress}");

            DaliWinkEcgOffCommand command = new(networkaddress, line, mode)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_Dali_FailedResponse, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliWinkOffCommandAsync");
        }

        /// <summary>
        /// Sends the SendDaliRecallMaxCommand to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="deviceaddress">The device address.</param>
        /// <param name="line">The Dali line.</param>
        /// <param name="selectedaddress">The address/string of payload data.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="priority">The priority.</param>
        public async Task SendDaliRecallMaxCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendDaliRecallMaxCommandAsync()");

            // The device address is formed as network, "/p/", device, so "254" and "12" give
            // "254/p/12".
            string address = networkaddress + "/p/" + deviceaddress;

            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }
            Log.Debug($"{nameof(address)} = {address}");

            DaliRecallMaxCommand command = new(address, line, selectedaddress, mode)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_Dali_RecallMaxMany, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliRecallMaxCommandAsync");
        }

        /// <summary>
        /// Sends the SendDaliRecallMinCommand to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="deviceaddress">The device address.</param>
        /// <param name="line">The Dali line.</param>
        /// <param name="selectedaddress">The address/string of payload data.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="priority">The priority.</param>
        public async Task SendDaliRecallMinCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendDaliRecallMinCommandAsync()");

            // Same address form as recall max: network, "/p/", device.
            string address = networkaddress + "/p/" + deviceaddress;

            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }
            Log.Debug($"{nameof(address)} = {address}");

            DaliRecallMinCommand command = new(address, line, selectedaddress, mode)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_Dali_RecallMinMany, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliRecallMinCommandAsync");
        }

        /// <summary>
        /// Sends the SendDaliRecallOffCommand to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="deviceaddress">The device address.</param>
        /// <param name="line">The Dali line.</param>
        /// <param name="selectedaddress">The address/string of payload data.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="priority">The priority.</param>
        public async Task SendDaliRecallOffCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendDaliRecallOffCommandAsync()");

            // Same address form as recall max: network, "/p/", device.
            string address = networkaddress + "/p/" + deviceaddress;

            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }
            Log.Debug($"{nameof(address)} = {address}");

            DaliRecallOffCommand command = new(address, line, selectedaddress, mode)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_Dali_RecallOffMany, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliRecallOffCommandAsync");
        }

        /// <summary>
        /// Sends the SendDaliRecallMaxMany to the C-Gate Server via the current CGateSection.
        /// </summary>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="deviceaddress">The device address.</param>
        /// <param name="line">The Dali line.</param>
        /// <param name="selectedaddress">The address/string of payload data.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="priority">The priority.</param>
        public async Task SendDaliRecallMaxManyCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Normal)
        {
            Log.Trace("Entered SendDaliRecallMaxManyCommandAsync()");

            // Same address form as recall max: network, "/p/", device.
            string address = networkaddress + "/p/" + deviceaddress;

            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }
            Log.Debug($"{nameof(address)} = {address}");

            DaliRecallMaxManyCommand command = new(address, line, selectedaddress, mode)
            {
                Priority = priority
            };

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_Dali_RecallMaxMany, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliRecallMaxManyCommandAsync");
        }

        #endregion

    }
}
