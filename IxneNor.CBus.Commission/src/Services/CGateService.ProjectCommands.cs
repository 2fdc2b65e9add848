/*
 * Wraps CGate project, unit and session commands as awaitable methods. Each method builds a
 * command object, hands it to SendCommandAsync, and then reads the Result, ErrorCode, ErrorMessage
 * and Response that the command carries once that call completes. Most methods first reject blank
 * string arguments and log entry and exit at trace level. A non-success result becomes a
 * CommandException holding a localized message plus the server's code and text. PSync is the only
 * command that is retried, through a helper that reports failure as a value instead of throwing.
 * The directory, list and session queries turn text response lines into model objects lazily with
 * Select.
 */
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.CGate.CommandApi.Commands;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using LanguageResources = IxneNor.CBus.Language.CGate;

#pragma warning disable CA1707

namespace IxneNor.CBus.Commission.Services
{
    public partial class CGateService : BaseService, ICGateService
    {
        #region Commands

        /// <summary>
        /// Sends the PSync Command.
        /// </summary>
        /// <returns></returns>
        public async Task SendPSyncCommandAsync(string unitaddress)
        {
            this.Log.Trace("Entered SendPSyncCommandAsync");

            // Counts attempts up to three. The loop also stops at the first success, so a failure
            // followed by a success sends the command twice and throws nothing.
            int tryAttempt = 0;
            var isCommandExecutionSuccess = false;

            try
            {
                while (tryAttempt < 3 && !isCommandExecutionSuccess)
                {
                    // The helper never throws; it returns success in Key and the cause in Value,
                    // so a failed attempt cannot leave the loop early through an exception.
                    var executionReturnVal = await ExecutePSyncCommandAsync(unitaddress);
                    tryAttempt++;
                    isCommandExecutionSuccess = executionReturnVal.Key;
                    if (!isCommandExecutionSuccess)
                    {
                        var exception = executionReturnVal.Value;

                        // A CommandException carries the server's own code and message, so both go
                        // into the log line; any other exception type is logged with only its
                        // attempt number.
                        if (exception is CommandException)
                            this.Log.Error(executionReturnVal.Value, $"Attempt {tryAttempt} failed for Psync. Error Code : {((CommandException)exception).ServerCode} Error Message : {((CommandException)exception).ServerMessage}");
                        else
                            this.Log.Error(executionReturnVal.Value, $"Attempt {tryAttempt} failed for Psync.");
                    }
                }
                // Reached only after three failed attempts. The individual causes are kept in the
                // log, not in the thrown exception.
                if (!isCommandExecutionSuccess)
                    throw new PSyncFailedException();
            }
            finally
            {
                // Runs on every exit, including when PSyncFailedException is thrown, so entry and
                // exit traces always pair up for this method.
                this.Log.Trace("Exited SendPSyncCommandAsync");
            }
        }
        private async Task<KeyValuePair<bool, Exception>> ExecutePSyncCommandAsync(string unitaddress)
        {

            // Starts as success and is set to false by either failure path: a non-success result
            // or an exception from the send. Exactly one of the two fills exception.
            Exception exception = null;
            var isCommandExecutionSuccess = true;
            var cmd = new PSyncCommand(unitaddress);
            try
            {
                // SendCommandAsync fills in the command's Result, ErrorCode and ErrorMessage, so
                // these are read only after the await completes.
                await SendCommandAsync(cmd);
                if (cmd.Result != CommandResult.Success)
                {
                    isCommandExecutionSuccess = false;
                    // The failure is wrapped in an exception object but returned, not thrown, so
                    // the caller's loop decides whether to try again.
                    exception = new CommandException(LanguageResources.Error_Stop, cmd.ErrorCode, cmd.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Catches every exception type, including those thrown by SendCommandAsync itself,
                // so such failures are retried the same way as a non-success result.
                isCommandExecutionSuccess = false;
                exception = ex;
            }
            return new KeyValuePair<bool, Exception>(isCommandExecutionSuccess, exception);
        }

        /// <summary>
        /// Sends the ConvertUnit Command.
        /// </summary>
        /// <param name="parameteraddress">
        /// Parameter address.
        /// </param>
        /// <returns></returns>
        public async Task SendConvertUnitCommandAsync(string parameteraddress, string unittype, string catalogue)
        {
            this.Log.Trace("Entered SendConvertUnitCommandAsync");

            // Unlike PSync, a failed conversion is raised on the first attempt with no retry; the
            // finally block still writes the exit trace.
            var cmd = new ConvertUnitCommand(parameteraddress, unittype, catalogue);

            try
            {
                await SendCommandAsync(cmd);
                if (cmd.Result != CommandResult.Success)
                    throw new CommandException(LanguageResources.Error_Stop, cmd.ErrorCode, cmd.ErrorMessage);
            }
            finally
            {
                this.Log.Trace("Exited SendConvertUnitCommandAsync");
            }
        }

        /// <summary>
        /// Sends the QSync Command.
        /// </summary>
        /// <returns></returns>
        public async Task SendQSyncCommandAsync(string unitaddress)
        {
            this.Log.Trace("Entered SendQSyncCommandAsync");

            // Single attempt, like ConvertUnit: any result other than Success throws a
            // CommandException at once.
            var cmd = new QSyncCommand(unitaddress);

            try
            {
                await SendCommandAsync(cmd);
                if (cmd.Result != CommandResult.Success)
                    throw new CommandException(LanguageResources.Error_Stop, cmd.ErrorCode, cmd.ErrorMessage);
            }
            finally
            {
                this.Log.Trace("Exited SendQSyncCommandAsync");
            }
        }

        /// <summary>
        /// Sends the Project Archive Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <param name="archivefile">
        /// The name of the archive project file.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectArchiveAsync(string projectname, string archivefile)
        {
            this.Log.Trace("Entered SendProjectArchiveAsync()");

            // Null, empty and whitespace-only names are all rejected, each with
            // ArgumentNullException, before anything is sent.
            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            // Logged only after validation, so a rejected argument never reaches the debug log.
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            if (string.IsNullOrWhiteSpace(archivefile))
                throw new ArgumentNullException(nameof(archivefile));
            this.Log.Debug($"{nameof(archivefile)} = {archivefile}");

            var command = new ProjectArchiveCommand(projectname, archivefile);
            await SendCommandAsync(command);
            // Only CommandResult.Success counts as success here; every other result, including
            // NoRecordsFound, throws.
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Archive, command.ErrorCode, command.ErrorMessage);

            // There is no finally block here or in the project methods below, so the exit trace is
            // written only when the command succeeds; a thrown exception skips it.
            this.Log.Trace("Exited SendProjectArchiveAsync()");
        }

        /// <summary>
        /// Sends the Project Close Command.
        /// </summary>
        /// <param name="projectname">The name of the project.</param>
        /// <returns></returns>
        public async Task SendProjectCloseAsync(string projectname)
        {
            this.Log.Trace("Entered SendProjectCloseAsync()");

            // Same blank-name rule as the other project methods: it is checked before the command
            // object is built.
            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            var command = new ProjectCloseCommand(projectname);
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Close, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectCloseAsync");
        }

        /// <summary>
        /// Sends the Project Copy Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <param name="newprojectname">
        /// The name of the new project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectCopyAsync(string projectname, string newprojectname)
        {
            this.Log.Trace("Entered SendProjectCopyAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            // Both names are checked, each in turn, so a blank source name is reported before the
            // target name is looked at.
            if (string.IsNullOrWhiteSpace(newprojectname))
                throw new ArgumentNullException(nameof(newprojectname));
            this.Log.Debug($"{nameof(newprojectname)} = {newprojectname}");

            var command = new ProjectCopyCommand(projectname, newprojectname);
            await SendCommandAsync(command);
            // A copy failure is reported with its own Error_Project_Copy message, together with
            // the server's code and text.
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Copy, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectCopyAsync()");
        }

        /// <summary>
        /// Sends the Project Delete Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectDeleteAsync(string projectname)
        {
            this.Log.Trace("Entered SendProjectDeleteAsync()");

            // The delete request is sent only once the name has passed validation; there is no
            // retry after a failure.
            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            var command = new ProjectDeleteCommand(projectname);
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Delete, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectDeleteAsync");
        }


        /// <summary>
        /// Sends the Project Dir Command.
        /// </summary>
        /// <returns>
        /// The list of projects.
        /// </returns>
        public async Task<IEnumerable<Project>> SendProjectDirAsync()
        {
            this.Log.Trace("Entered SendProjectDirAsync()");

            // The true argument selects the form whose lines are parsed below into name,
            // conversion state, date and description; SendProjectListAsync uses the parameterless
            // form and reads project and state instead.
            var command = new ProjectDirCommand(true);
            await SendCommandAsync(command);
            IEnumerable<Project> result;
            switch (command.Result)
            {
                case CommandResult.Success:
                    // Select is deferred: each line is parsed only when the caller enumerates the
                    // result, after this method has returned and logged its exit, and again on
                    // every enumeration.
                    result = command.Response.Select(response =>
                    {
                        try
                        {
                            var rawResponse = response;
                            // IndexOf("]") + 2 skips the closing bracket and the one character
                            // after it, so only lines starting with '[' lose this prefix.
                            if (rawResponse.StartsWith("["))
                            {
                                // chop off "[name=CBUS_PROJECT]" so remaining string contains just the project details
                                rawResponse = rawResponse.Substring(rawResponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2, rawResponse.Length - (rawResponse.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2));
                            }
                            // Split the response containing the project details
                            rawResponse = rawResponse.Substring(4, rawResponse.Length - 4);
                            // After the first four characters are dropped, the first three
                            // space-separated tokens are read by position as name, conversion
                            // state and date, so a space inside any of those values shifts the
                            // later tokens.
                            var info = rawResponse.Split(" ");
                            // Each value is the text after the token's first '='. If a token has
                            // no '=', IndexOf gives -1, the start becomes 0, and the whole token
                            // is kept.
                            var name = info[0].Substring(info[0].IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1, info[0].Length - (info[0].IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1));
                            var conversionstate = info[1].Substring(info[1].IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1, info[1].Length - (info[1].IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1));
                            var date = info[2].Substring(info[2].IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1, info[2].Length - (info[2].IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1));
                            // The description is found by search, not by token position: it is
                            // everything after the first "description=", so it may contain spaces.
                            var description = rawResponse.Substring(rawResponse.IndexOf("description=") + "description=".Length, rawResponse.Length - (rawResponse.IndexOf("description=") + "description=".Length));

                            // The date must be day, month and four-digit year separated by
                            // slashes, with one or two digits allowed for day and month; any other
                            // shape makes ParseExact throw into the catch below.
                            return new Project(name, description, DateTime.ParseExact(date, "d/M/yyyy", CultureInfo.InvariantCulture))
                            {
                                ConversionState = ProjectSqlConversionStateHelper.FromCGateRepositoryValue(conversionstate)
                            };
                        }
                        catch (Exception ex)
                        {
                            // A line that fails to parse is logged raw along with the exception
                            // type and message, and yields null. The sequence keeps one element
                            // per response line, but some elements may be null.
                            this.Log.Error(response);
                            this.Log.Error(ex.GetType().Name + ": " + ex.Message);
                            return null;
                        }
                    });
                    break;
                // No records is a normal empty result, not an error; every other non-success
                // result throws.
                case CommandResult.NoRecordsFound:
                    result = Enumerable.Empty<Project>();
                    break;
                default:
                    throw new CommandException(LanguageResources.Error_Project_Dir, command.ErrorCode, command.ErrorMessage);
            }

            this.Log.Trace("Exited SendProjectDirAsync()");
            return result;
        }

        /// <summary>
        /// Sends the Project List Command.
        /// </summary>
        /// <returns>
        /// The list of projects.
        /// </returns>
        public async Task<IEnumerable<Project>> SendProjectListAsync()
        {
            this.Log.Trace("Entered SendProjectListAsync()");

            // The parameterless command returns lines holding project and state pairs instead of
            // the detailed fields read by SendProjectDirAsync.
            var command = new ProjectDirCommand();
            await SendCommandAsync(command);
            IEnumerable<Project> result;
            switch (command.Result)
            {
                case CommandResult.Success:
                    // Deferred like the directory query, but with no try/catch: a malformed line
                    // throws while the caller is enumerating, not inside this method.
                    result = command.Response.Select(response =>
                    {
                        // Split the response containing the project name and it's state
                        var project = response.Substring(response.IndexOf("project=", StringComparison.OrdinalIgnoreCase) + "project=".Length, response.IndexOf("state=", StringComparison.OrdinalIgnoreCase) - 2 - (response.IndexOf("project=", StringComparison.OrdinalIgnoreCase) + "project=".Length));
                        // For an example line "project=Alpha, state=Open", the name runs from
                        // after "project=" to two characters before "state=", giving "Alpha"; the
                        // state is everything after "state=", giving "Open".
                        var state = response.Substring(response.IndexOf("state=", StringComparison.OrdinalIgnoreCase) + "state=".Length, response.Length - (response.IndexOf("state=", StringComparison.OrdinalIgnoreCase) + "state=".Length));

                        // Enum.Parse is case-sensitive here and throws ArgumentException unless
                        // the text matches a ProjectState member name or a number.
                        return new Project(project)
                        {
                            State = (ProjectState)Enum.Parse(typeof(ProjectState), state),
                        };
                    });
                    break;
                case CommandResult.NoRecordsFound:
                    result = Enumerable.Empty<Project>();
                    break;
                default:
                    throw new CommandException(LanguageResources.Error_Project_List, command.ErrorCode, command.ErrorMessage);
            }

            this.Log.Trace("Exited SendProjectListAsync()");
            return result;
        }

        /// <summary>
        /// Sends the Project Load Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectLoadAsync(string projectname)
        {
            this.Log.Trace("Entered SendProjectLoadAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            var command = new ProjectLoadCommand(projectname);
            // Sent only after the name check passes; only CommandResult.Success is accepted, and
            // any other result throws.
            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Load, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectLoadAsync");
        }


        /// <summary>
        /// Sends the Migrate Project Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendMigrateProjectAsync(string projectname)
        {
            this.Log.Trace("Entered SendMigrateProjectAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            // Follows the same pattern as the other project commands: a blank name throws before
            // sending, and a non-success result throws after it.
            var command = new TransformMigrateSqlCommand(projectname);
            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Load, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendMigrateProjectAsync");
        }

        /// <summary>
        /// Sends the Transform Xml To Sql Project Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendTransformXMLtoSQLProjectAsync(string projectname)
        {
            this.Log.Trace("Entered SendTransformXMLtoSQLProjectAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            // The command is built from the name alone; all of its outcome is read back from the
            // command object after the await.
            var command = new TransformXmlToSqlCommand(projectname);
            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Load, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendTransformXMLtoSQLProjectAsync");
        }

        /// <summary>
        /// Sends the Project New Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectNewAsync(string projectname)
        {
            this.Log.Trace("Entered SendProjectNewAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            var command = new ProjectNewCommand(projectname);
            // Creation is a single attempt. A non-success result throws with Error_Project_New and
            // the server's code and message.
            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_New, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectNewAsync");
        }

        /// <summary>
        /// Sends the Project Rename Command.
        /// </summary>
        /// <param name="oldname">
        /// The old name of the project.
        /// </param>
        /// <param name="newname">
        /// The new name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectRenameAsync(string oldname, string newname)
        {
            this.Log.Trace("Entered SendProjectRenameAsync()");

            if (string.IsNullOrWhiteSpace(oldname))
                throw new ArgumentNullException(nameof(oldname));
            this.Log.Debug($"{nameof(oldname)} = {oldname}");

            if (string.IsNullOrWhiteSpace(newname))
                throw new ArgumentNullException(nameof(newname));
            this.Log.Debug($"{nameof(newname)} = {newname}");

            // Both names are validated and logged first, old name before new, so a blank old name
            // is reported first.
            var command = new ProjectRenameCommand(oldname, newname);
            await SendCommandAsync(command);

            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Rename, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectRenameAsync");
        }

        /// <summary>
        /// Sends the Project Restore Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <param name="archivefile">
        /// The archive file to restore the project from.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectRestoreAsync(string projectname, string archivefile)
        {
            this.Log.Trace("Entered SendProjectRestoreAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            if (string.IsNullOrWhiteSpace(archivefile))
                throw new ArgumentNullException(nameof(archivefile));
            this.Log.Debug($"{nameof(archivefile)} = {archivefile}");

            // Same two-argument pattern as archive: both strings must be non-blank before the
            // restore command is built.
            var command = new ProjectRestoreCommand(projectname, archivefile);
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Restore, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectRestoreAsync()");
        }

        /// <summary>
        /// Sends the Project Save Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectSaveAsync(string projectname)
        {
            this.Log.Trace("Entered SendProjectSaveAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            var command = new ProjectSaveCommand(projectname);
            // Saving is a single request. Only a Success result lets the method return normally.
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Save, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectSaveAsync()");
        }

        /// <summary>
        /// Sends the Project Start Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectStartAsync(string projectname)
        {
            this.Log.Trace("Entered SendProjectStartAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            var command = new ProjectStartCommand(projectname);
            // A start failure throws with Error_Project_Start; the exit trace is skipped in that
            // case.
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Start, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectStartAsync()");
        }

        /// <summary>
        /// Sends the Project Stop Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectStopAsync(string projectname)
        {
            this.Log.Trace("Entered SendProjectStopAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            var command = new ProjectStopCommand(projectname);
            // A stop failure throws with Error_Project_Stop, carrying the server's code and
            // message.
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Stop, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectStopAsync()");
        }

        /// <summary>
        /// Sends the Project Use Command.
        /// </summary>
        /// <param name="projectname">
        /// The name of the project.
        /// </param>
        /// <returns></returns>
        public async Task SendProjectUseAsync(string projectname)
        {
            this.Log.Trace("Entered SendProjectUseAsync()");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));
            this.Log.Debug($"{nameof(projectname)} = {projectname}");

            var command = new ProjectUseCommand(projectname);
            // Makes the named project the target of later commands only if the server reports
            // Success; otherwise it throws with Error_Project_Use.
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Project_Use, command.ErrorCode, command.ErrorMessage);

            this.Log.Trace("Exited SendProjectUseAsync");
        }

        /// <summary>
        /// Sends the Session ID Command.
        /// </summary>
        /// <returns>
        /// The session id.
        /// </returns>
        public async Task<string> SendSessionIdAsync()
        {
            // Unlike the project methods, this takes no arguments and writes no trace or debug
            // log.
            var command = new SessionIdCommand();
            await SendCommandAsync(command);
            if (command.Result != CommandResult.Success)
                throw new CommandException(LanguageResources.Error_Session_Id, command.ErrorCode, command.ErrorMessage);

            // Only the first response line is used; any further lines are ignored.
            var response = command.Response[0];
            // Returns the text after the first '='. For an example line "x=42" the result is "42";
            // a line with no '=' gives IndexOf -1, so the whole line is returned.
            return response.Substring(response.IndexOf("=") + 1, response.Length - (response.IndexOf("=") + 1));
        }

        /// <summary>
        /// Sends the Session ID All Command.
        /// </summary>
        /// <returns>
        /// The list of sessions.
        /// </returns>
        public async Task<IEnumerable<Session>> SendSessionIdAllAsync()
        {
            // NoRecordsFound gives an empty sequence below, and any other non-success result
            // throws with Error_Session_All.
            var command = new SessionIdAllCommand();
            await SendCommandAsync(command);
            IEnumerable<Session> result;
            switch (command.Result)
            {
                case CommandResult.Success:
                    // Deferred: lines are parsed when the caller enumerates, so a malformed line
                    // throws at that point rather than here.
                    result = command.Response.Select(response =>
                    {
                        // For an example line "sessionID=12 origin=Tool from=hostA tag=abc", each
                        // value ends one character before the next key, giving "12", "Tool",
                        // "hostA" and "abc". Whether "tag=" is present decides where the from=
                        // value ends.
                        var tagTextPosition = response.IndexOf("tag=", StringComparison.OrdinalIgnoreCase);
                        var sessionId = response.Substring(response.IndexOf("sessionID=", StringComparison.OrdinalIgnoreCase) + "sessionID=".Length, response.IndexOf("origin=", StringComparison.OrdinalIgnoreCase) - 1 - (response.IndexOf("sessionID=", StringComparison.OrdinalIgnoreCase) + "sessionID=".Length));
                        var origin = response.Substring(response.IndexOf("origin=", StringComparison.OrdinalIgnoreCase) + "origin=".Length, response.IndexOf("from=", StringComparison.OrdinalIgnoreCase) - 1 - (response.IndexOf("origin=", StringComparison.OrdinalIgnoreCase) + "origin=".Length));
                        // Both branches below overwrite this starting value, so the Session always
                        // receives the parsed from= text, never the timestamp.
                        string IP = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                        string tags = String.Empty;

                        // With no tag, from= runs to the end of the line and tags stays empty.
                        if (tagTextPosition == -1)
                        {
                            // Tags does not exist
                            IP = response.Substring(response.IndexOf("from=", StringComparison.OrdinalIgnoreCase) + "from=".Length, response.Length - (response.IndexOf("from=", StringComparison.OrdinalIgnoreCase) + "from=".Length));
                        }
                        else
                        {
                            // Tags exist
                            IP = response.Substring(response.IndexOf("from=", StringComparison.OrdinalIgnoreCase) + "from=".Length, tagTextPosition - 1 - (response.IndexOf("from=", StringComparison.OrdinalIgnoreCase) + "from=".Length));
                            // Tags take everything after "tag=" to the end of the line, so they
                            // may contain spaces.
                            tags = response.Substring(tagTextPosition + "tag=".Length, response.Length - (tagTextPosition + "tag=".Length));
                        }

                        // Fields are passed to Session in order: id, origin, from= value and tags.
                        return new Session(sessionId, origin, IP, tags);
                    });
                    break;
                // An empty session list is returned as an empty sequence rather than an error.
                case CommandResult.NoRecordsFound:
                    result = Enumerable.Empty<Session>();
                    break;
                default:
                    throw new CommandException(LanguageResources.Error_Session_All, command.ErrorCode, command.ErrorMessage);
            }

            return result;
        }

        #endregion
    }
}
