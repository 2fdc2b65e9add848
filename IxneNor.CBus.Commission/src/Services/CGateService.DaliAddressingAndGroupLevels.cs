/*
 * Wraps DALI gateway commands and C-Bus group-level requests for the C-Gate command service. Most
 * public methods follow the same steps: check the address or id argument, build one command
 * object, set its priority, await SendCommandAsync, and turn any Result other than Success into a
 * CommandException that carries the gateway's error code and message. TrySendSaveDaliSession
 * builds a device path and a session name, then calls the session-save method, logging rather than
 * throwing when that command fails. GetNetworkGroupLevel parses a "Level=X" reply into an integer,
 * RampNetworkGroupLevel sends a ramp to a group object path, and ExtractCGateLog requests a log
 * extract and returns the folder path it expects. The part also declares the service's three
 * connection objects, a regex, a single-slot semaphore and a private session type that holds a
 * lock name and a session name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.CGate.CommandApi.Commands;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Services;
using IxneNor.CBus.Language;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.Commission.Services
{
    using CGate = IxneNor.CBus.Language.CGate;

    public partial class CGateService : BaseService, ICGateService
    {
        /// <summary>
        /// Builds the device path by joining the network address, "/p/" and the device address, so
        /// "//Site/254" and "12" give "//Site/254/p/12". The line and selected address pass to the
        /// command unchanged, and the mode defaults to POLL.
        /// </summary>
        public async Task SendDaliRecallOffManyCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.POLL, CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered SendDaliRecallOffManyCommandAsync()");
            
            string address = networkaddress + "/p/" + deviceaddress;

            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);

            // The priority is set in the object initializer, so it is in place before the command
            // is sent.
            DaliRecallOffManyCommand command = new DaliRecallOffManyCommand(address, line, selectedaddress, mode)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            // Result is read only after the awaited send completes. Any value other than Success
            // becomes a CommandException, so a caller never receives a failed command as a normal
            // return.
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_RecallOffMany, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliRecallOffManyCommandAsync");
        }
        
        /// <summary>
        /// The caller supplies the full object identifier, so no path is built here. Null or
        /// whitespace input throws before any command is created.
        /// </summary>
        public async Task SendDaliRemoveManyCommandAsync(string objectidentifier, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.POLL, CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered SendDaliRemoveManyCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }

            Log.Debug("objectidentifier = " + objectidentifier);

            // The selected address and mode are passed as given, with the same POLL default as the
            // recall-off method.
            DaliRemoveManyCommand command = new DaliRemoveManyCommand(objectidentifier, line, selectedaddress, mode)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_RemoveMany, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliRemoveManyCommandAsync");
        }

        /// <summary>
        /// The session commands default to High priority, while the device-level commands in this
        /// part default to Low.
        /// </summary>
        public async Task SendDaliSessionLoadCommandAsync(string dalisessionid, string networkaddress, CommandPriority priority = CommandPriority.High)
        {
            Log.Trace("Entered SendDaliSessionLoadCommandAsync()");
            if (string.IsNullOrWhiteSpace(dalisessionid))
            {
                throw new ArgumentNullException(nameof(dalisessionid));
            }

            Log.Debug("dalisessionid = " + dalisessionid);

            // Only the session id is checked; the network address goes to the command as given,
            // even if it is null or empty.
            DaliSessionLoadCommand command = new DaliSessionLoadCommand(dalisessionid, networkaddress)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                // On failure the exception uses the Error_DBGet text with the gateway's code and
                // message; the save and end methods use the same text.
                throw new CommandException(CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliSessionLoadCommandAsync");
        }

        public async Task SendDaliSessionSaveCommandAsync(string dalisessionid, string networkaddress, CommandPriority priority = CommandPriority.High)
        {
            Log.Trace("Entered SendDaliSessionSaveCommandAsync()");
            if (string.IsNullOrWhiteSpace(dalisessionid))
            {
                throw new ArgumentNullException(nameof(dalisessionid));
            }

            Log.Debug("dalisessionid = " + dalisessionid);

            // Mirrors the load method: same checks and same priority default, and only the command
            // type differs.
            DaliSessionSaveCommand command = new DaliSessionSaveCommand(dalisessionid, networkaddress)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliSessionSaveCommandAsync");
        }

        /// <summary>
        /// Saves the DALI session for one device without letting a command failure escape. The
        /// device path has the form "//{project}/{network}/p/{device}", so project "Site", network
        /// 254 and device 1 give "//Site/254/p/1".
        /// </summary>
        public async Task TrySendSaveDaliSession(string projectname,int networkaddress, int deviceaddress)
        {
            Log.Trace("Entered TrySendSaveDaliSession");

            try
            {
                string devicepath = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
                // The session name comes from GenerateDaliSessionName with the same three values
                // and true as its last argument, which ties the saved name to this project,
                // network and device.
                string sessionId = GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);
                // The call is awaited inside the try block so that a CommandException thrown by
                // the save method is caught below.
                await SendDaliSessionSaveCommandAsync(sessionId, devicepath, CommandPriority.High);
            }
            catch (CommandException ex)
            {    
                // Only CommandException is caught and logged. An ArgumentNullException from an
                // empty session name, or any other exception, still reaches the caller.
                Log.Error(ex, "failed to save dali session");
                // just log this
            }
            finally
            {
                // Runs after success, after a logged failure and when another exception escapes,
                // so the exit trace is always written.
                Log.Trace("Exited TrySendSaveDaliSession");
            }
        }

        /// <summary>
        /// Sender the command: DALISESSIONEND
        /// </summary>
        /// <param name="dalisessionid"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliSessionEndCommandAsync(string dalisessionid, CommandPriority priority = CommandPriority.High)
        {
            // Takes only the session id, with no device or network address, so the session is
            // identified by name alone.
            Log.Trace("Entered SendDaliSessionEndCommandAsync()");
            if (string.IsNullOrWhiteSpace(dalisessionid))
            {
                throw new ArgumentNullException(nameof(dalisessionid));
            }

            Log.Debug("dalisessionid = " + dalisessionid);

            DaliSessionEndCommand command = new DaliSessionEndCommand(dalisessionid)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliSessionEndCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALIFACTORYRESET
        /// </summary>
        /// <param name="address"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliFactoryResetCommandAsync(string address, int line, int shortaddress, CommandPriority priority = CommandPriority.Low)
        {
            // The line and short address go to the command unchecked; only the address string is
            // validated.
            Log.Trace("Entered SendDaliFactoryResetCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);


            DaliFactoryResetCommand command = new DaliFactoryResetCommand(address, line, shortaddress)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                // The error text depends on the short address. 0x50 selects the reset-all message;
                // any other value is formatted into the factory-reset message, so short address 5
                // gives that message with 5 filled in.
                switch (shortaddress)
                {
                    case 0x50:
                        throw new CommandException(CGate.Error_Dali_ResetAll, command.ErrorCode, command.ErrorMessage);
                    default:
                        throw new CommandException(string.Format(CGate.Error_Dali_FactoryReset, shortaddress), command.ErrorCode, command.ErrorMessage);
                }
            }
            Log.Trace("Exited SendDaliFactoryResetCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALINETWORKDEVICEREASSIGNONE
        /// </summary>
        /// <param name="address"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliNetworkDeviceReassignOneCommandAsync(string address, int line, int existingshortaddress, int newshortaddress, CommandPriority priority = CommandPriority.Low)
        {
            // Passes the line, the current short address and the new short address to the command
            // as given, with no range or equality check here.
            Log.Trace("Entered SendDaliNetworkDeviceReassignOneCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);


            DaliReassignOneCommand command = new DaliReassignOneCommand(address, line, existingshortaddress, newshortaddress)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_NetworkDeviceReassignOne, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliNetworkDeviceReassignOneCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALINETWORKDEVICEREPLACEBAD
        /// </summary>
        /// <param name="address"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliNetworkDeviceReplaceBadCommandAsync(string address, int line, int existingbadshortaddress, int newreplacementshortaddress, CommandPriority priority = CommandPriority.Low)
        {
            // The bad device's short address comes first and the replacement's second, in the same
            // order as the parameters.
            Log.Trace("Entered SendDaliNetworkDeviceReplaceBadCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);


            DaliReplaceBadCommand command = new DaliReplaceBadCommand(address, line, existingbadshortaddress, newreplacementshortaddress)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_NetworkDeviceReplaceBad, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliNetworkDeviceReplaceBadCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALINETWORKDEVICESWAPTWO
        /// </summary>
        /// <param name="address"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliSwapTwoCommandAsync(string address, int line, int shortaddress1, int shortaddress2, CommandPriority priority = CommandPriority.Low)
        {
            // Both short addresses and the line are passed through in the order given, with no
            // check that they differ.
            Log.Trace("Entered SendDaliSwapTwoCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);


            DaliSwapTwoCommand command = new DaliSwapTwoCommand(address, line, shortaddress1, shortaddress2)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_NetworkDeviceSwapTwo, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliSwapTwoCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALIBROKEN
        /// </summary>
        /// <param name="address"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliBrokenCommandAsync(string address, int line, CommandPriority priority = CommandPriority.Low)
        {
            // The broken, missing, conflicting and address-unknown methods share one shape: an
            // address and an integer line in, nothing returned. They differ only in the command
            // type and the error text.
            Log.Trace("Entered SendDaliBrokenCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);

            DaliBrokenCommand command = new DaliBrokenCommand(address, line)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_Broken, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliBrokenCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALIMISSING
        /// </summary>
        /// <param name="address"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliMissingCommandAsync(string address, int line, CommandPriority priority = CommandPriority.Low)
        {
            // Same flow as the broken-device method; only the command and the error text differ.
            Log.Trace("Entered SendDaliMissingCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);

            DaliMissingCommand command = new DaliMissingCommand(address, line)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_Missing, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliMissingCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALICONFLICTING
        /// </summary>
        /// <param name="address"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliConflictingCommandAsync(string address, int line, CommandPriority priority = CommandPriority.Low)
        {
            // Same flow as the broken-device method, using the conflicting command and its own
            // error text.
            Log.Trace("Entered SendDaliConflictingCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);

            DaliConflictingCommand command = new DaliConflictingCommand(address, line)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_Conflicting, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliConflictingCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALIADDRESSUNKNOWN
        /// </summary>
        /// <param name="address"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliAddressUnknownCommandAsync(string address, int line, CommandPriority priority = CommandPriority.Low)
        {
            // Same flow again, and a failure is reported with the Error_Dali_AddressUnaddresses
            // text.
            Log.Trace("Entered SendDaliAddressUnknownCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);

            DaliAddressUnknownCommand command = new DaliAddressUnknownCommand(address, line)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_AddressUnaddresses, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliAddressUnknownCommandAsync");
        }
        /// <summary>
        /// Sends the command: DALIKNOWN
        /// </summary>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliKnownCommandAsync(string address, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.POLL, CommandPriority priority = CommandPriority.Low)
        {
            // Unlike the four methods above, this one takes the line as a DaliLine value and an
            // execution mode that defaults to POLL.
            Log.Trace("Entered SendDaliKnownCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            Log.Debug("address = " + address);

            DaliKnownCommand command = new DaliKnownCommand(address, line, mode)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_Known, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliKnownCommandAsync");
        }

        /// <summary>
        /// Sends the command: DALIGATEWAYSAVETONVM
        /// </summary>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task SendDaliGatewaySaveToNvmCommandAsync(string address, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.POLL, CommandPriority priority = CommandPriority.Low)
        {
            // Takes no line argument, only the address and the execution mode.
            Log.Trace("Entered SendDaliGatewaySaveToNvmCommandAsync()");
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentNullException(nameof(address));
            }
            Log.Debug("address = " + address);

            DaliGatewaySaveToNvmCommand command = new DaliGatewaySaveToNvmCommand(address, mode)
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(CGate.Error_Dali_SaveToNvm, command.ErrorCode, command.ErrorMessage);
            }
            Log.Trace("Exited SendDaliGatewaySaveToNvmCommandAsync");
        }


        /// <summary>
        /// Returns the current level of the group address in C-Bus (as a number between 0-255)
        /// </summary>
        /// <param name="networkAddress"></param>
        /// <param name="applicationAddress"></param>
        /// <param name="groupAddress"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task<int> GetNetworkGroupLevel(string projectName, int networkAddress, int applicationAddress, int groupAddress, CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered GetNetworkGroupLevel()");

            // Builds the group object path as //{project}/{network}/{application}/{group}, so
            // "Site", 254, 56 and 10 give "//Site/254/56/10".
            string objectid = $"//{projectName}/{networkAddress}/{applicationAddress}/{groupAddress}";

            // Only Level is requested, so a successful reply is expected to include a line of the
            // form Level=X.
            string param = "Level";

            GetCommand command = new GetCommand(objectid, param);

            command.Priority = priority;

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success) // we failed to retrieve the group level from the gateway
            {
                // No resource string is chosen here, so the gateway's error message serves as both
                // the exception text and its message detail.
                throw new CommandException(command.ErrorMessage, command.ErrorCode, command.ErrorMessage);
            }

            // the response received from the server should be "Level=X", where X is an integer value between the inclusive range of 0-255 representing the current power level of the group
            string currentLevelResponse = command.Response.FirstOrDefault(x => x.Contains("Level=")); // returns NULL if the value is not found.

            if (string.IsNullOrEmpty(currentLevelResponse)) // check if null or empty, as these both indicate that the server failed to return a valid response to our GetCommand
            {
                throw new CommandException(CGate.Error_Command_InvalidResponseFormat);
            }

            string[] splitResponse = currentLevelResponse.Split('=', StringSplitOptions.RemoveEmptyEntries); // split the string on the = symbol, i.e. we become ["Level", "X"]

            // Because empty entries are removed, a reply of "Level=" splits to just ["Level"] and
            // is rejected here rather than read as zero.
            if (!(splitResponse.Length > 1)) // sanity check to ensure that there are two or more items in the string list
            {
                throw new CommandException(CGate.Error_Command_InvalidResponseFormat);
            }

            // A reply such as "Level=128" splits to ["Level", "128"], and the second element is
            // parsed.
            string currentLevelInStringFormat = splitResponse[1]; // X will now always the second element in splitResponse

            int currentLevel = 0;

            // TryParse accepts any integer, so the value is returned as parsed with no check
            // against 0-255. Non-numeric text such as "Level=abc" throws.
            if (!int.TryParse(currentLevelInStringFormat, out currentLevel))
            {
                throw new CommandException(CGate.Error_Command_InvalidResponseFormat);
            }

            Log.Trace("Exited GetNetworkGroupLevel()");

            return currentLevel;
        }

        /// <summary>
        /// Sets the level of the group address.
        /// </summary>
        /// <param name="networkAddress"></param>
        /// <param name="applicationAddress"></param>
        /// <param name="groupAddress"></param>
        /// <param name="level"></param>
        /// <param name="rampRate"></param>
        /// <param name="force"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public async Task RampNetworkGroupLevel(string projectName, int networkAddress, int applicationAddress, int groupAddress, int level, int rampRate, bool force, CommandPriority priority = CommandPriority.Low)
        {
            Log.Trace("Entered RampNetworkGroupLevel()");

            // Uses the same object path format as GetNetworkGroupLevel, so a level read there and
            // a ramp sent here address the same group.
            string objectid = $"//{projectName}/{networkAddress}/{applicationAddress}/{groupAddress}";

            // The level, ramp rate and force flag go to the command unchanged; no range check is
            // made on level or rampRate here.
            RampCommand command = new RampCommand(objectid, level, rampRate, force);

            command.Priority = priority;

            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success) // we failed to power the group on/off
            {
                // As in GetNetworkGroupLevel, the gateway's message serves as both the exception
                // text and its detail.
                throw new CommandException(command.ErrorMessage, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited RampNetworkGroupLevel()");
        }


        /// <summary>
        /// Used to extract the C-Gate log in the event of a system failure.
        /// </summary>
        /// <param name="days">
        /// Whole day only supported.
        /// e.g. specifying 2 extracts the whole logs for the previous day and today
        /// </param>
        /// <returns></returns>
        public async Task<string> ExtractCGateLog(int days, CommandPriority priority = CommandPriority.High)
        {
            // The accepted range is 1 to 30 days inclusive; 0 or 31 throws
            // ArgumentOutOfRangeException before any command is sent.
            int minDaysSupported = 1;
            int maxDaysSupported = 30;

            Log.Trace("Entered ExtractLog()");
            
            if (days < minDaysSupported || days > maxDaysSupported)
            {
                throw new ArgumentOutOfRangeException(nameof(days));
            }

            // The extract goes under the documents directory, and the same base path is used to
            // build the returned folder name.
            string backupPath = Core.CommonData.DocumentsDirectory;

            ExtractLogCommand command = new ExtractLogCommand(days, backupPath);
            command.Priority = priority;
            
            await SendCommandAsync(command);
            
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(command.ErrorMessage, command.ErrorCode, command.ErrorMessage);
            }
            
            Log.Trace("Exited ExtractLog()");

            // The returned path is rebuilt from the base path, the day count and the local date at
            // the moment the command completes. For example, days = 2 gives
            // "<documents>\C-Gate-Log-Extract-2-Days.<yyyy-MM-dd>".
            return $"{backupPath}\\C-Gate-Log-Extract-{days}-Days.{DateTime.Now.ToString("yyyy-MM-dd")}"; // this will give us the new folder name
        }

        /// <summary>
        /// Each service instance creates its command, status-change and event connections once, and
        /// these getter-only properties never replace them.
        /// </summary>
        public CommandConnection Connection { get; } = new CommandConnection();
        public StatusChangeConnection StatusConnection { get; } = new StatusChangeConnection();
        public EventInterfaceConnection EventConnection { get; } = new EventInterfaceConnection();

        /// <summary>
        /// Matches runs of two or more spaces; it is compiled once per service instance.
        /// </summary>
        Regex cgateQuotePattern = new Regex(@" {2,}", RegexOptions.Compiled);

        /// <summary>
        /// The initial count of 1 lets only one caller hold the semaphore at a time; later callers
        /// wait until it is released.
        /// </summary>
        SemaphoreSlim databaseppsemaphore = new SemaphoreSlim(1);

        private partial class _PPSession : IPPSession, IAsyncDisposable
        {
            /// <summary>
            /// Reference to the service that created the session; it is set once in the constructor
            /// and never reassigned.
            /// </summary>
            private readonly CGateService _cgate;
            /// <summary>
            /// Starts false for each new session.
            /// </summary>
            private bool disposed = false;

            /// <summary>
            /// Stores the service reference and both names as given; no argument is validated.
            /// </summary>
            public _PPSession(CGateService cgate, string lockname, string sessionname)
            {
                _cgate = cgate;
                LockName = lockname;
                SessionName = sessionname;
            }

            /// <summary>
            /// Both names are getter-only, so they stay as passed to the constructor for the whole
            /// life of the session.
            /// </summary>
            public string SessionName { get; }
            public string LockName { get; }
        }
    }
}
