/*
 * Sends DALI database reads, writes and server-side "func:" calls to CGate, and turns the text
 * reply lines into strings, lists, booleans or sets. Most func wrappers check their indices, build
 * a call string such as func:name(path,path,flag) and hand it to SendDaliGetCommandAsync. That
 * method goes through SendResponseListDaliGetCommandAsync, which sends a DaliGetCommand and
 * insists on exactly three reply lines; ParseDaliGetResponseLine then removes an optional
 * bracketed prefix and keeps the text after the "120-" marker. The catalog-list and multi-get
 * paths scan every reply line instead and keep only the lines that carry their marker. Several
 * wrappers catch CommandException, shorten long server messages at a semicolon and rethrow with
 * text specific to the operation. Each method sends its command and checks Result before it reads
 * Response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Implementation of the service to query CGate.
    /// </summary>
    public partial class CGateService : BaseService, ICGateService
    {
        /// <inheritdoc cref="ICGateService.SendDaliCatalogList"/>
        public async Task<IList<string>> SendDaliCatalogList(CommandPriority priority = CommandPriority.EngineeringBackground)
        {
            Log.Trace("Entered SendDaliCatalogList()");

            // The caller's priority goes onto the command, so background engineering traffic can
            // be ranked against other work.
            DaliCatalogListCommand command = new()
            {
                Priority = priority
            };
            await SendCommandAsync(command);
            // Response is read only after a successful Result; any other outcome becomes a
            // CommandException that carries the server's code and message.
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            List<string> result = new List<string>();
            // Each reply line is scanned on its own, and lines without the "130-" marker are
            // dropped. An empty list is returned when no line matches.
            foreach (string rawresponse in command.Response)
            {
                string response = rawresponse;

                // possible prefix
                if (rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // The +2 skips the closing bracket and the one character after it. For
                    // example, "[x] 130-abc" has ']' at index 2, so Substring(4) gives "130-abc".
                    response = rawresponse.Substring(rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2);
                }
                
                // find the first occurrence of any 130 style response
                int idx = response.IndexOf("130-", StringComparison.OrdinalIgnoreCase);
                if (idx != -1)
                {
                    // The text after the four-character "130-" marker is kept, so "130-abc" adds
                    // "abc". Anything before the marker is thrown away.
                    response = response.Substring(idx + 4);
                    result.Add(response);
                }
            }

            Log.Trace("Exited SendDaliCatalogList");
            return result;
        }

        /// <inheritdoc cref="ICGateService.SendDaliGetCommandAsync"/>
        public async Task<string?> SendDaliGetCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            // The reply list always has three entries at this point, because the helper throws on
            // any other count.
            var megaResponse = await SendResponseListDaliGetCommandAsync(objectidentifier, parameteraddress, priority, commandid);
            // Index 1 is the value line. The result is null when that line has no "120-" marker,
            // so callers must allow for null.
            return ParseDaliGetResponseLine(megaResponse[1]);
        }

        /// <inheritdoc cref="ICGateService.SendDaliGetPathAndValueCommandAsync"/>
        public async Task<(string parameteraddress, string attributevalue)> SendDaliGetPathAndValueCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            // Uses the same three-line reply as SendDaliGetCommandAsync, but also returns the
            // parsed path line.
            var megaResponse = await SendResponseListDaliGetCommandAsync(objectidentifier, parameteraddress, priority, commandid);
            // Entry 0 is the path line and entry 1 is the value line, and both are parsed the same
            // way. Either element may come back null when its line lacks the "120-" marker.
            return (ParseDaliGetResponseLine(megaResponse[0]), ParseDaliGetResponseLine(megaResponse[1]));
        }

        /// <summary>
        /// Sends command to return three responses, the path, the value, and finished.
        /// </summary>
        /// <param name="objectidentifier"></param>
        /// <param name="parameteraddress"></param>
        /// <param name="priority"></param>
        /// <param name="commandid"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="CommandException"></exception>
        private async Task<List<string>> SendResponseListDaliGetCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliGetCommandAsync()");

            // A blank or whitespace-only identifier is rejected before anything is sent. Every
            // public get and func wrapper here depends on this check.
            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }

            Log.Debug($"objectidentifier = {objectidentifier}");

            // The attribute string is converted to CGate form before it goes into the command; the
            // raw caller string is not sent.
            parameteraddress = AttributeStringToCgateString(parameteraddress);

            DaliGetCommand command = new(objectidentifier, parameteraddress)
            {
                Priority = priority
            };
            // A failed send and a wrong line count both throw CommandException. The failure case
            // keeps the server code, and the count case uses the local code -500.
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            // Exactly three lines (path, value and finish) are required, so callers can index [0]
            // and [1] without checking the range themselves.
            if (command.Response.Count != 3)
            {
                throw new CommandException(Language.CGate.Error_DBGet, -500, "Unexpected response length");
            }

            Log.Trace("Exited SendDaliGetCommandAsync");
            return command.Response;
        }

        /// <summary>
        /// Shared by the single-value get paths to pull one value out of a single reply line.
        /// </summary>
        private static string? ParseDaliGetResponseLine(string rawresponse)
        {
            string response = rawresponse;

            // possible prefix
            if (rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
            {
                // Drops any bracketed prefix and the one character after it, for example "[s]
                // 120-7" becomes "120-7".
                response = rawresponse.Substring(rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2);
            }

            // find the first occurrence of any 120 style response
            int idx = response.IndexOf("120-", StringComparison.OrdinalIgnoreCase);
            if (idx != -1)
            {
                // Returns the text after "120-", so "120-7" gives "7". Any text before the marker
                // is ignored.
                return response.Substring(idx + 4);
            }

            // Null tells the caller that the line held no 120-style value. It is not an error.
            return null;
        }

        /// <inheritdoc cref="ICGateService.SendDaliSetCommandAsync"/>
        public async Task SendDaliSetCommandAsync(string objectidentifier, string parameteraddress, string? value, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliSetCommandAsync()");
            // The parameter address is checked before the identifier, so when both are blank the
            // exception names parameteraddress.
            if (string.IsNullOrWhiteSpace(parameteraddress))
            {
                throw new ArgumentNullException(nameof(parameteraddress));
            }

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }

            parameteraddress = AttributeStringToCgateString(parameteraddress);
            // The value is converted the same way as the address, and it may be null.
            value = AttributeStringToCgateString(value);

            Log.Debug($"objectidentifier = {objectidentifier}");
            Log.Debug($"parameteraddress = {parameteraddress}");
            Log.Debug($"value = {value}");

            // The command is built without setting Priority. Failure is reported with the DB-set
            // error text rather than the DB-get text.
            DaliSetCommand command = new(objectidentifier, parameteraddress, value);
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBSet, command.ErrorCode, command.ErrorMessage);
            }

            Log.Trace("Exited SendDaliSetCommandAsync");
        }

        /// <inheritdoc cref="ICGateService.SendDaliFuncCheckReconciledCommandAsync"/>
        public async Task<string?> SendDaliFuncCheckReconciledCommandAsync(string objectidentifier, int lineindex, int deviceindex, int channelindex, bool markreconciled = true, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliFuncCheckReconciledCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }
            // Line, device and channel indices are 1-based, so zero or a negative value throws
            // before any request is made.
            if (lineindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(lineindex));
            }
            if (deviceindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(deviceindex));
            }
            if (channelindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(channelindex));
            }

            string channelpath = $"/catalog/line[{lineindex}]/device[{deviceindex}]/channels[{channelindex}]";

            string linepath = $"cdg/line[{lineindex}]";
            // The flag goes into the call as 1 or 0.
            int setstate = markreconciled ? 1 : 0;

            // With the example values and markreconciled true, this becomes
            // "func:checkReconciled(/catalog/line[2]/device[3]/channels[1],cdg/line[2],1)".
            string checkpath = $"func:checkReconciled({channelpath},{linepath},{setstate})";

            try
            {
                // The func call travels as an ordinary DALI get, so the usual three-line check and
                // "120-" parsing apply. A null result means no value line was found.
                return await SendDaliGetCommandAsync(objectidentifier, checkpath);
            }
            catch (CommandException ce)
            {
                Log.Error(ce);
                string? errorMessage;
                // Messages are shortened only for code 501 when the message contains both "Cannot
                // invoke" and a semicolon.
                if (ce.ServerCode == 501 && (ce.ServerMessage?.Contains("Cannot invoke") ?? false) && (ce.ServerMessage?.Contains(';') ?? false))
                {
                    // Takes the message from the first ';' at or after index 60, keeping the
                    // semicolon. If a 100-character message has its first such ';' at index 75,
                    // Substring(75) is used. A message of 60 characters or fewer, or one with no
                    // ';' from index 60 on, is kept whole.
                    errorMessage = ce.ServerMessage.Length > 60 && ce.ServerMessage.IndexOf(';', 60) is int semi and >= 0 ? ce.ServerMessage.Substring(semi) : ce.ServerMessage;
                }
                else
                {
                    errorMessage = ce.ServerMessage;
                }

                // The error is rethrown with reconcile-specific text. Only the server code and the
                // possibly shortened message carry over from the caught exception.
                throw new CommandException(Language.CGate.Error_Dali_Reconcile, ce.ServerCode, errorMessage);
            }
            finally
            {
                // Runs whether the call returns or throws, so every call logs an exit trace.
                Log.Trace("Exited SendDaliFuncCheckReconciledCommandAsync");
            }
        }

        /// <inheritdoc cref="ICGateService.SendDaliFuncCopyGatewayParamsCommandAsync"/>
        public async Task<string?> SendDaliFuncCopyGatewayParamsCommandAsync(string objectidentifier, bool copyProjectToNetwork = true, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliFuncCopyGatewayParamsCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }

            string src, dst;
            // The project side lives under "catalog" and the network side under "cdg". The flag
            // only chooses which one is the source.
            if (!copyProjectToNetwork)
            {
                // network to project
                src = "cdg/extParams/proxy";
                dst = "catalog/extParams/proxy";

            }
            else
            {
                // project to network
                src = "catalog/extParams/proxy";
                dst = "cdg/extParams/proxy";
            }
            // With the default true this becomes
            // "func:copyGatewayParams(catalog/extParams/proxy,cdg/extParams/proxy)".
            string funcpath = $"func:copyGatewayParams({src},{dst})";

            try
            {
                // There is no catch here, so a CommandException reaches the caller unchanged, with
                // the general DB-get error text.
                return await SendDaliGetCommandAsync(objectidentifier, funcpath);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncCopyGatewayParamsCommandAsync");
            }
        }

        /// <inheritdoc cref="ICGateService.SendDaliFuncCopyGatewayLineParamsCommandAsync"/>
        public async Task<string?> SendDaliFuncCopyGatewayLineParamsCommandAsync(string objectidentifier, int lineIndex, bool copyProjectToNetwork = true, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliFuncCopyGatewayLineParamsCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }

            string src, dst;
            // Mirrors the gateway copy but narrows both paths to one line. With lineIndex 1 and
            // copying from network to project, the source is "cdg/extParams/proxy/line[1]".
            if (!copyProjectToNetwork)
            {
                // network to project
                src = $"cdg/extParams/proxy/line[{lineIndex}]";
                dst = $"catalog/extParams/proxy/line[{lineIndex}]";

            }
            else
            {
                // project to network
                src = $"catalog/extParams/proxy/line[{lineIndex}]";
                dst = $"cdg/extParams/proxy/line[{lineIndex}]";
            }

            string funcpath = $"func:copyGatewayLineParams({src},{dst})";

            try
            {
                // Errors pass through unchanged, as in the whole-gateway copy.
                return await SendDaliGetCommandAsync(objectidentifier, funcpath);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncCopyGatewayLineParamsCommandAsync");
            }
        }

        /// <inheritdoc cref="ICGateService.SendDaliFuncCopyEcgParamsCommandAsync"/>
        public async Task<string?> SendDaliFuncCopyEcgParamsCommandAsync(string objectidentifier, int lineindex, int deviceindex, int channelindex, int shortaddress, bool validate = true, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliFuncCopyEcgParamsCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }
            if (lineindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(lineindex));
            }
            if (deviceindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(deviceindex));
            }
            if (channelindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(channelindex));
            }
            // Short address 0 is valid here, while line, device and channel must be at least 1.
            if (shortaddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(shortaddress));
            }

            string channelpath = $"/catalog/line[{lineindex}]/device[{deviceindex}]/channels[{channelindex}]";

            // The device is chosen by matching its shortAddress attribute, not by position. Short
            // address 5 gives "ecg[@shortAddress=5]", whereas the in-memory functions below would
            // use ecg[6].
            string linepath = $"cdg/line[{lineindex}]/ecg[@shortAddress={shortaddress}]";
            int setvalidate = validate ? 1 : 0;

            // The validate flag goes in as 1 or 0 after the channel path and the device path.
            string funcpath = $"func:copyEcgParams({channelpath},{linepath},{setvalidate})";

            try
            {
                // Any failure propagates with the general DB-get text; this method has no message
                // shortening.
                return await SendDaliGetCommandAsync(objectidentifier, funcpath);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncCopyEcgParamsCommandAsync");
            }
        }

        /// <inheritdoc cref="ICGateService.SendDaliFuncTransferEcgParamsCommandAsync"/>
        public async Task<string?> SendDaliFuncTransferEcgParamsCommandAsync(string objectidentifier, int lineindex, string channelOid, int shortaddress, bool validate = true, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliFuncTransferEcgParamsCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }
            if (string.IsNullOrWhiteSpace(channelOid))
            {
                throw new ArgumentNullException(nameof(channelOid));
            }
            if (lineindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(lineindex));
            }
            if (shortaddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(shortaddress));
            }

            // The channel is looked up by name. For example, "abc" gives "/oids[@name='abc']".
            string channelOidsPath = "/oids[@name='" + channelOid + "']";

            string linepath = $"cdg/line[{lineindex}]/ecg[@shortAddress={shortaddress}]";
            int setvalidate = validate ? 1 : 0;

            // The argument order is the reverse of copyEcgParams: the device path comes first,
            // then the channel lookup, then the validate flag.
            string funcpath = $"func:transferEcgParams({linepath},{channelOidsPath},{setvalidate})";

            try
            {
                return await SendDaliGetCommandAsync(objectidentifier, funcpath);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncTransferEcgParamsCommandAsync");
            }
        }

        /// <summary>
        /// Asks the server whether a device can provide every feature of a project channel. The
        /// answer is reduced to a bool, and server errors are rethrown with reconcile-specific
        /// text.
        /// </summary>
        public async Task<bool> SendDaliFuncSupportsAllChannelFeatures(string objectidentifier, int lineindex, int deviceindex, int channelindex, int shortaddress, CommandPriority priority = CommandPriority.EngineeringBackground)
        {
            Log.Trace("Entered SendDaliFuncSupportsAllChannelFeatures()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }
            if (lineindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(lineindex));
            }
            if (deviceindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(deviceindex));
            }
            if (channelindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(channelindex));
            }
            if (shortaddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(shortaddress));
            }

            string channelpath = $"/catalog/line[{lineindex}]/device[{deviceindex}]/channels[{channelindex}]";

            // The device is addressed by position, which is one more than its short address, so
            // short address 0 gives ecg[1].
            int shortAddressIndex = shortaddress + 1;
            string ecgpath = $"cdg/line[{lineindex}]/ecg[{shortAddressIndex}]";

            string checkpath = $"func:supportsAllChannelFeatures({channelpath},{ecgpath})";

            try
            {
                // bool.Parse will throw a FormatException if the response doesn't contain "true" or "false"
                // then this becomes false
                return bool.Parse(await SendDaliGetCommandAsync(objectidentifier, checkpath) ?? string.Empty);
            }
            catch (FormatException fe)
            {
                Log.Warn(fe);
                return false;
            }
            catch (CommandException ce)
            {
                Log.Error(ce);
                string? errorMessage;
                // Uses the same 501 / "Cannot invoke" shortening as checkReconciled, and the same
                // reconcile error text.
                if (ce.ServerCode == 501 && (ce.ServerMessage?.Contains("Cannot invoke") ?? false) && (ce.ServerMessage?.Contains(';') ?? false))
                {
                    errorMessage = ce.ServerMessage.Length > 60 && ce.ServerMessage.IndexOf(';', 60) is int semi and >= 0 ? ce.ServerMessage.Substring(semi) : ce.ServerMessage;
                }
                else
                {
                    errorMessage = ce.ServerMessage;
                }

                throw new CommandException(Language.CGate.Error_Dali_Reconcile, ce.ServerCode, errorMessage);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncSupportsAllChannelFeatures");
            }

        }

        /// <inheritdoc cref="ICGateService.SendDaliFuncInMemorySwap"/>
        public async Task<string?> SendDaliFuncInMemorySwap(string sessionid, int lineindex, int shortaddress1, int shortaddress2, CommandPriority priority = CommandPriority.EngineeringBackground)
        {
            Log.Trace("Entered SendDaliFuncInMemorySwap()");

            if (string.IsNullOrWhiteSpace(sessionid))
            {
                throw new ArgumentNullException(nameof(sessionid));
            }
            if (lineindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(lineindex));
            }
            if (shortaddress1 < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(shortaddress1));
            }
            if (shortaddress2 < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(shortaddress2));
            }

            // Both short addresses become 1-based positions, so addresses 0 and 5 give ecg[1] and
            // ecg[6] on the same line.
            int shortAddress1Index = shortaddress1 + 1;
            int shortAddress2Index = shortaddress2 + 1;
            string ecgpath1 = $"cdg/line[{lineindex}]/ecg[{shortAddress1Index}]";
            string ecgpath2 = $"cdg/line[{lineindex}]/ecg[{shortAddress2Index}]";

            // Both devices must be on the same line, because only one lineindex is taken.
            string checkpath = $"func:inMemorySwap({ecgpath1},{ecgpath2})";

            try
            {
                // The session id is used as the object identifier for the get.
                return await SendDaliGetCommandAsync(sessionid, checkpath);
            }
            catch (CommandException ce)
            {
                Log.Error(ce);
                string? errorMessage;
                if (ce.ServerCode == 501 && (ce.ServerMessage?.Contains("Cannot invoke") ?? false) && (ce.ServerMessage?.Contains(';') ?? false))
                {
                    errorMessage = ce.ServerMessage.Length > 60 && ce.ServerMessage.IndexOf(';', 60) is int semi and >= 0 ? ce.ServerMessage.Substring(semi) : ce.ServerMessage;
                }
                else
                {
                    errorMessage = ce.ServerMessage;
                }

                // Failures are reported with the swap-two-devices text and the shortened server
                // message.
                throw new CommandException(Language.CGate.Error_Dali_NetworkDeviceSwapTwo, ce.ServerCode, errorMessage);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncInMemorySwap");
            }
        }

        /// <inheritdoc cref="ICGateService.SendDaliFuncInMemoryReaddress"/>
        public async Task<string?> SendDaliFuncInMemoryReaddress(string sessionid, int lineindex, int srcshortaddress, int destshortaddress, CommandPriority priority = CommandPriority.EngineeringBackground)
        {
            Log.Trace("Entered SendDaliFuncInMemoryReaddress()");

            if (string.IsNullOrWhiteSpace(sessionid))
            {
                throw new ArgumentNullException(nameof(sessionid));
            }
            if (lineindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(lineindex));
            }
            if (srcshortaddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(srcshortaddress));
            }
            if (destshortaddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(destshortaddress));
            }

            // The source and destination become 1-based positions, so moving from address 2 to
            // address 9 gives ecg[3] and ecg[10].
            int srcShortAddressIndex = srcshortaddress + 1;
            int destShortAddressIndex = destshortaddress + 1;

            string srcEcgPath = $"cdg/line[{lineindex}]/ecg[{srcShortAddressIndex}]";
            string destEcgPath = $"cdg/line[{lineindex}]/ecg[{destShortAddressIndex}]";

            // The source path comes first, then the destination path.
            string checkpath = $"func:inMemoryReaddress({srcEcgPath},{destEcgPath})";

            try
            {
                return await SendDaliGetCommandAsync(sessionid, checkpath);
            }
            catch (CommandException ce)
            {
                Log.Error(ce);
                string? errorMessage;
                if (ce.ServerCode == 501 && (ce.ServerMessage?.Contains("Cannot invoke") ?? false) && (ce.ServerMessage?.Contains(';') ?? false))
                {
                    errorMessage = ce.ServerMessage.Length > 60 && ce.ServerMessage.IndexOf(';', 60) is int semi and >= 0 ? ce.ServerMessage.Substring(semi) : ce.ServerMessage;
                }
                else
                {
                    errorMessage = ce.ServerMessage;
                }

                // Failures are reported with the reassign-one-device text.
                throw new CommandException(Language.CGate.Error_Dali_NetworkDeviceReassignOne, ce.ServerCode, errorMessage);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncInMemoryReaddress");
            }
        }

        /// <inheritdoc cref="ICGateService.SendDaliFuncInMemoryReplace"/>
        public async Task<string?> SendDaliFuncInMemoryReplace(string sessionid, int lineindex, int badshortaddress, int goodshortaddress, CommandPriority priority = CommandPriority.EngineeringBackground)
        {
            Log.Trace("Entered SendDaliFuncInMemoryReplace()");

            if (string.IsNullOrWhiteSpace(sessionid))
            {
                throw new ArgumentNullException(nameof(sessionid));
            }
            if (lineindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(lineindex));
            }
            if (badshortaddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(badshortaddress));
            }
            if (goodshortaddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(goodshortaddress));
            }

            // The bad device's path is always passed first and the good device's path second.
            int badShortAddressIndex = badshortaddress + 1;
            int goodShortAddressIndex = goodshortaddress + 1;

            string badEcgPath = $"cdg/line[{lineindex}]/ecg[{badShortAddressIndex}]";
            string goodEcgPath = $"cdg/line[{lineindex}]/ecg[{goodShortAddressIndex}]";

            string checkpath = $"func:inMemoryReplace({badEcgPath},{goodEcgPath})";

            try
            {
                return await SendDaliGetCommandAsync(sessionid, checkpath);
            }
            catch (CommandException ce)
            {
                Log.Error(ce);
                string? errorMessage;
                if (ce.ServerCode == 501 && (ce.ServerMessage?.Contains("Cannot invoke") ?? false) && (ce.ServerMessage?.Contains(';') ?? false))
                {
                    errorMessage = ce.ServerMessage.Length > 60 && ce.ServerMessage.IndexOf(';', 60) is int semi and >= 0 ? ce.ServerMessage.Substring(semi) : ce.ServerMessage;
                }
                else
                {
                    errorMessage = ce.ServerMessage;
                }

                // Failures are reported with the replace-bad-device text.
                throw new CommandException(Language.CGate.Error_Dali_NetworkDeviceReplaceBad, ce.ServerCode, errorMessage);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncInMemoryReplace");
            }
        }
        
        /// <inheritdoc cref="ICGateService.SendDaliFuncInMemoryReset"/>
        public async Task<string?> SendDaliFuncInMemoryReset(string sessionid, int lineindex, int shortaddress, CommandPriority priority = CommandPriority.EngineeringBackground)
        {
            Log.Trace("Entered SendDaliFuncInMemoryReset()");

            if (string.IsNullOrWhiteSpace(sessionid))
            {
                throw new ArgumentNullException(nameof(sessionid));
            }
            if (lineindex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(lineindex));
            }
            if (shortaddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(shortaddress));
            }

            // Short address 10 becomes position 11, giving "cdg/line[n]/ecg[11]".
            int shortAddressIndex = shortaddress + 1;

            string ecgPath = $"cdg/line[{lineindex}]/ecg[{shortAddressIndex}]";

            // This call takes a single device path, unlike the two-path swap, readdress and
            // replace calls.
            string checkpath = $"func:inMemoryReset({ecgPath})";

            try
            {
                return await SendDaliGetCommandAsync(sessionid, checkpath);
            }
            catch (CommandException ce)
            {
                Log.Error(ce);
                string? errorMessage;
                if (ce.ServerCode == 501 && (ce.ServerMessage?.Contains("Cannot invoke") ?? false) && (ce.ServerMessage?.Contains(';') ?? false))
                {
                    errorMessage = ce.ServerMessage.Length > 60 && ce.ServerMessage.IndexOf(';', 60) is int semi and >= 0 ? ce.ServerMessage.Substring(semi) : ce.ServerMessage;
                }
                else
                {
                    errorMessage = ce.ServerMessage;
                }

                // Failures are reported with the remove-many text.
                throw new CommandException(Language.CGate.Error_Dali_RemoveMany, ce.ServerCode, errorMessage);
            }
            finally
            {
                Log.Trace("Exited SendDaliFuncInMemoryReset");
            }
        }

        /// <inheritdoc cref="ICGateService.SendDaliMultiGetCommandAsync"/>
        public async Task<IList<string>?> SendDaliMultiGetCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.EngineeringBackground, ulong? commandid = null)
        {
            Log.Trace("Entered SendDaliMultiGetCommandAsync()");

            if (string.IsNullOrWhiteSpace(objectidentifier))
            {
                throw new ArgumentNullException(nameof(objectidentifier));
            }

            Log.Debug($"objectidentifier = {objectidentifier}");

            parameteraddress = AttributeStringToCgateString(parameteraddress);

            // Uses the multi-get command, which can return any number of value lines, so the
            // three-line check is not applied.
            DaliMultiGetCommand command = new(objectidentifier, parameteraddress){ Priority = priority};
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
            {
                throw new CommandException(Language.CGate.Error_DBGet, command.ErrorCode, command.ErrorMessage);
            }

            List<string> result = new List<string>();
            foreach (string rawresponse in command.Response)
            {
                string response = rawresponse;

                // possible prefix
                if (rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    response = rawresponse.Substring(rawresponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2);
                }

                // find the first occurrence of any 120 style response
                int idx = response.IndexOf("120-", StringComparison.OrdinalIgnoreCase);
                if (idx != -1)
                {
                    // "120-xyz" adds "xyz". The result is an empty list rather than null when
                    // nothing matches.
                    response = response.Substring(idx + 4);
                    result.Add(response);
                }
            }

            Log.Trace("Exited SendDaliMultiGetCommandAsync");
            return result;
        }

        /// <inheritdoc cref="ICGateService.TryMultiGetJsonStringSet"/>
        public async Task<ISet<string>> TryMultiGetJsonStringSet(string sessionid, string path)
        {
            Log.Trace("Entered TryMultiGetJsonStringSet");

            try
            {
                // A null result is treated as an empty list, so the code below always has a
                // sequence to work on.
                var jsonNameList = await SendDaliMultiGetCommandAsync(sessionid, path) ?? new List<string>();
                // Each line is deserialized as a JSON string, and null or whitespace results are
                // dropped. Select is lazy, so this deserialization runs inside the HashSet
                // constructor and its exceptions are still caught below.
                var nameList = jsonNameList.Select(DaliJsonConvert.DeserializeObject<string>).Where(x => !string.IsNullOrWhiteSpace(x));
                // Duplicate names collapse into one entry, and the order of the reply is not kept.
                return new HashSet<string>(nameList!);
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Any failure, including a blank session id or a server error, is logged and
                // returns an empty set instead of throwing. Callers cannot tell this apart from a
                // path with no names.
                return new HashSet<string>();
            }
            finally
            {
                Log.Trace("ExitedTryMultiGetJsonStringSet");
            }
        }
    }
}
