/*
 * Declares the contract a commissioning client uses to work with a CGate server. It covers opening
 * and closing three separate connections (command, event interface and status change), checking
 * for or starting a server, and sending commands for the database, projects, networks, DALI
 * sessions and parameter (PP) sessions. Most members return a Task, and many take a
 * CommandPriority that defaults to Normal, while the DALI line and device commands mostly default
 * to Low. Long-running sync, unravel, extract and deploy calls accept a
 * CommandProgressEventHandler and an optional ulong? command id, the same numeric type that
 * SendStopCommandAsync takes as its target. Three events report log text, event-interface messages
 * and connection disruption.
 */
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;

namespace IxneNor.CBus.Commission.Interfaces
{
    public interface ICGateService
    {
        /// <summary>
        /// This event carries only a string each time it is raised, and CGateConnectionDisrupted
        /// below carries no data at all, so a handler of the latter must read the Is...Connected
        /// properties to learn the state of each connection.
        /// </summary>
        event EventHandler<string> ApplicationLogRecieved;
        event EventHandler<EventInterfaceMessage> EventInterfaceMessageReceived;
        event EventHandler CGateConnectionDisrupted;

        /// <summary>
        /// The command, event and status change connections are separate objects, each with its own
        /// boolean flag below, and each is opened and closed through its own Connect and Disconnect
        /// members.
        /// </summary>
        CommandConnection Connection { get; }
        EventInterfaceConnection EventConnection { get; }
        bool IsConnected { get; }
        bool IsEventInterfaceConnected { get; }
        bool IsStatusChangeCoonected { get; }
        /// <summary>
        /// This value can be compared with the result of GetCGateVersionAsync, since both are
        /// System.Version, which compares major, minor, build and revision numerically. For
        /// example, 3.2 &lt; 3.10 because 2 &lt; 10. An unset build counts as -1, so Version "3.2"
        /// is less than "3.2.0".
        /// </summary>
        Version MinimumRequiredCGateVersion { get; }
        StatusChangeConnection StatusConnection { get; }

        /// <summary>
        /// The parameterless overloads leave the choice of server to the implementation, and the
        /// CGateServer overloads target the given server. Command and status change connects are
        /// awaited, whereas the event interface connects synchronously and blocks the caller until
        /// it returns.
        /// </summary>
        Task ConnectCommandInterfaceAsync();
        Task ConnectCommandInterfaceAsync(CGateServer server);
        void ConnectEventInterface();
        void ConnectEventInterface(CGateServer server);
        Task ConnectStatusChangePortAsync();
        void DisconnectCommandInterface();
        void DisconnectEventInterface();
        void DisconnectStatusChangePort();
        Task<IEnumerable<ApiVersion>> GetCGateApiVersionsAsync();
        Task<Version> GetCGateVersionAsync();
        /// <summary>
        /// These checks return bool synchronously, so calling them on a UI thread blocks that
        /// thread for as long as the implementation takes.
        /// </summary>
        bool IsCGateRunning();
        bool IsCGateRunning(CGateServer server);
        bool IsLocalCGate();
        bool IsLocalCGate(CGateServer server);
        bool StartLocalCGateServer();
        /// <summary>
        /// This member takes a prebuilt CGateCommand, whereas the Send...Async members below build
        /// their commands from plain strings and numbers.
        /// </summary>
        Task SendCommandAsync(CGateCommand command);
        /// <summary>
        /// The add overloads differ in result. The two-string add and the four-string safe add
        /// return a string, but the two-string safe add returns no value, so a caller that needs
        /// the result must use the four-argument form.
        /// </summary>
        Task<string> SendDBAddCommandAsync(string dbaddress, string elementname);
        Task SendDBAddSafeCommandAsync(string dbaddress, string elementname);
        Task<string> SendDBAddSafeCommandAsync(string dbaddress, string elementname, string elementaddress, string tagname);
        Task SendDBDeleteCommandAsync(string dbaddress);
        Task SendConvertUnitCommandAsync(string parameteraddress, string unittype, string catalogue);
        /// <summary>
        /// Both copy overloads return a string. The four-argument form also gives the new element's
        /// address and tag name.
        /// </summary>
        Task<string> SendDBCopySafeCommandAsync(string sourceaddress, string destinationparentaddress);
        Task<string> SendDBCopySafeCommandAsync(string sourceaddress, string destinationparentaddress, string destinationelementaddress, string destinationtagname);
        /// <summary>
        /// These calls return string-to-string dictionaries. The IDictionary indexer throws
        /// KeyNotFoundException for a missing key, so use TryGetValue when a key may be absent.
        /// </summary>
        Task<IDictionary<string, string>> SendApiVerCommandAsync();
        Task<IDictionary<string, string>> SendDBGetCommandAsync(string parameteraddress);
        Task<IDictionary<string, string>> SendDBGetArrayCommandAsync(string parameteraddress);
        /// <summary>
        /// The applications of every network of the project ("//name"), as a database array.
        /// </summary>
        Task<IDictionary<string, string>> SendApplicationListCommandAsync(string projectpath);
        /// <summary>
        /// includetagmap defaults to false, so pass true explicitly when the tag map is wanted in
        /// the JSON.
        /// </summary>
        Task<string> SendDBGetJsonCommandAsync(string parameterattribute, string parameteraddress, bool includetagmap = false);
        Task SendDBSetCommandAsync(string parameteraddress, string value);
        Task SendDBSetSAFECommandAsync(string parameteraddress, string value);
        Task<IDictionary<string, string>> SendGetCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.Normal);
        /// <summary>
        /// parameters is a params array that comes after the optional priority. A positional call
        /// such as SendDoCommandAsync(obj, "m", "a") fails to compile, because "a" binds to
        /// priority. Either pass priority explicitly or name the argument, as in parameters: new[]
        /// { "a" }.
        /// </summary>
        Task SendDoCommandAsync(string objectidentifier, string methodname, CommandPriority priority = CommandPriority.Normal, params string[] parameters);
        /// <summary>
        /// Each project command takes a project name as a plain string. Only SendProjectDirAsync
        /// and SendProjectListAsync return data, both as IEnumerable&lt;Project&gt;.
        /// </summary>
        Task SendProjectArchiveAsync(string projectname, string archivefile);
        Task SendProjectCloseAsync(string projectname);
        Task SendProjectCopyAsync(string projectname, string newprojectname);
        Task SendProjectDeleteAsync(string projectname);
        Task<IEnumerable<Project>> SendProjectDirAsync();
        Task<IEnumerable<Project>> SendProjectListAsync();
        Task SendProjectLoadAsync(string projectname);
        Task SendProjectNewAsync(string projectname);
        Task SendProjectRenameAsync(string oldname, string newname);
        Task SendProjectRestoreAsync(string projectname, string archivefile);
        Task SendProjectSaveAsync(string projectname);
        Task SendProjectStartAsync(string projectname);
        Task SendProjectStopAsync(string projectname);
        Task SendProjectUseAsync(string projectname);
        /// <summary>
        /// This call returns a string, unlike the background open, close and delete network calls,
        /// which return no value.
        /// </summary>
        Task<string> SendDBCreateNetCommandAsync(int networkaddress, string networkname, string networktype, string interfaceaddress);
        Task<IEnumerable<string>> SendPortListCommandAsync();
        Task<IEnumerable<string>> SendNetListCommandAsync(string projectname);
        Task SendNetLoadCommandAsync();
        Task SendBackgroundNetOpenCommandAsync(string projectname, int networkaddress);
        Task<NetworkInterfaceState> SendGetNetworkStatusCommandAsync(string projectname, int networkaddress);
        Task SendNetCloseCommandAsync(int networkaddress);
        Task SendNetDeleteCommandAsync(int networkaddress);
        /// <summary>
        /// retries and progress have no defaults and must be passed, although retries is int? and
        /// may be null. commandid is a ulong?, the same numeric type as the target id of
        /// SendStopCommandAsync.
        /// </summary>
        Task SendNetSyncCommandAsync(string projectname, int networkaddress, bool fast, int? retries, CommandProgressEventHandler progress, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        /// <summary>
        /// This method is overloaded with SendQSyncCommandAsync(string) below. This form takes the
        /// project, network and unit as separate arguments, and the other takes a single address
        /// string.
        /// </summary>
        Task SendQSyncCommandAsync(string projectname, int networkaddress, int unitaddress, CommandPriority priority = CommandPriority.Normal);
        Task SendStopCommandAsync(ulong targetcommandid, CommandPriority priority = CommandPriority.Normal);
        /// <summary>
        /// Unlike SendDaliDeployCommandAsync, whose progress parameter defaults to null, progress
        /// is required here.
        /// </summary>
        Task SendUnravelCommandAsync(string projectname, int networkaddress, CommandProgressEventHandler progress, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        /// <summary>
        /// For the same network and unit pair, one call reports a bool and the other an int whose
        /// meaning is set by the implementation.
        /// </summary>
        Task<bool> CheckSingleUnitAtAddressAsync(int networkaddress, int unitaddress);
        Task<int> CheckUnitAddressAsync(int networkaddress, int unitaddress);
        Task SendSetCommandAsync(string parameteraddress, string value);
        Task SendMigrateProjectAsync(string projectname);
        Task SendTransformXMLtoSQLProjectAsync(string projectname);
        Task SendNetSyncNewCommandAsync(string projectname, int networkaddress, int unitaddress, CommandPriority priority = CommandPriority.Normal);
        Task SendPSyncCommandAsync(string unitaddress);
        Task SendQSyncCommandAsync(string unitaddress);
        /// <summary>
        /// These gateway queries default to Normal priority, while the DALI commands below that act
        /// on lines and devices default to Low.
        /// </summary>
        Task<IList<DaliGatewayResponse>> SendDaliGatewayListCommandAsync(string projectName, CommandPriority priority = CommandPriority.Normal);
        Task<IList<DaliNacSummaryResponse>> SendDaliGatewayNacSummaryListCommandAsync(int networkAddress, string projectName, CommandPriority priority = CommandPriority.Normal);
        /// <summary>
        /// The result is an ISet&lt;int&gt;, so any repeated ids collapse to a single entry.
        /// </summary>
        Task<ISet<int>> TrySendDaliGatewayDeviceIdListCommandAsync(int networkAddress, string projectName, CommandPriority priority = CommandPriority.Normal);
        Task<IList<string>> SendDaliCatalogList(CommandPriority priority = CommandPriority.Normal);
        Task<string> SendDaliSessionCatalogDeviceAdd(string sessionidentifier, int linenumber, string dalidevicecatalogtype, CommandPriority priority = CommandPriority.Normal);
        /// <summary>
        /// These parsers return without a Task. Their input is a response string, such as the one
        /// SendDaliSessionCatalogDeviceAdd returns.
        /// </summary>
        string ParseDaliSessionCatalogDeviceOid(string response);
        IList<string> ParseDaliSessionCatalogChannelsOids(string response);
        Task<ISet<string>> TryMultiGetJsonStringSet(string sessionid, string path);
        Task<string> SendDaliSessionCatalogDeviceRemove(string sessionname, string oid);
        Task SendDaliSessionEndCommandAsync(string sessionid, CommandPriority priority = CommandPriority.Normal);
        /// <summary>
        /// networkaddress is a string in the session load and save calls, although most network
        /// addresses in this interface are ints, so callers must format the number themselves.
        /// </summary>
        Task SendDaliSessionLoadCommandAsync(string dalisessionid, string networkaddress, CommandPriority priority = CommandPriority.Normal);
        Task SendDaliSessionSaveCommandAsync(string dalisessionid, string networkaddress, CommandPriority priority = CommandPriority.Normal);
        Task TrySendSaveDaliSession(string projectname, int networkaddress, int deviceaddress);
        /// <summary>
        /// These device commands identify the gateway by an address string plus an int line number
        /// and default to Low priority. SendDaliKnownCommandAsync instead takes a DaliLine value.
        /// </summary>
        Task SendDaliFactoryResetCommandAsync(string address, int line, int shortaddress, CommandPriority priority = CommandPriority.Low);
        Task SendDaliNetworkDeviceReassignOneCommandAsync(string address, int line, int existingshortaddress, int newshortaddress, CommandPriority priority = CommandPriority.Low);
        Task SendDaliNetworkDeviceReplaceBadCommandAsync(string address, int line, int existingbadshortaddress, int newreplacementshortaddress, CommandPriority priority = CommandPriority.Low);
        Task SendDaliSwapTwoCommandAsync(string address, int line, int shortaddress1, int shortaddress2, CommandPriority priority = CommandPriority.Low);
        Task SendDaliBrokenCommandAsync(string address, int line, CommandPriority priority = CommandPriority.Low);
        Task SendDaliMissingCommandAsync(string address, int line, CommandPriority priority = CommandPriority.Low);
        Task SendDaliConflictingCommandAsync(string address, int line, CommandPriority priority = CommandPriority.Low);
        /// <summary>
        /// The defaults select DaliLine.BOTH, DaliExtractType.FULL and Low priority. Because
        /// progress is required and comes first, a caller that wants only a different type must
        /// still pass line or use named arguments.
        /// </summary>
        Task SendDaliExtractCommandAsync(string dalisessionid, int networkaddress, int deviceaddress, CommandProgressEventHandler progress, DaliConstants.DaliLine line = DaliConstants.DaliLine.BOTH, DaliConstants.DaliExtractType type = DaliConstants.DaliExtractType.FULL, CommandPriority priority = CommandPriority.Low, ulong? commandid = null, string optionalparams = null);
        Task SendDaliAddressUnknownCommandAsync(string address, int line, CommandPriority priority = CommandPriority.Low);
        /// <summary>
        /// The exec mode defaults to EXEC here and in the NVM save, recall and remove commands, but
        /// to AUTO in the two wink commands.
        /// </summary>
        Task SendDaliKnownCommandAsync(string address, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Low);
        Task SendDaliGatewaySaveToNvmCommandAsync(string address, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Low);
        Task<IList<string>> SendDaliMultiGetCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        Task<IList<string>> SendDaliSessionListCommandAsync(CommandPriority priority = CommandPriority.Normal);
        Task SendDaliCreateSessionCommandAsync(string dalisessionid, CommandPriority priority = CommandPriority.Normal);
        /// <summary>
        /// optionalparams comes before priority, progress and commandid, so a positional call must
        /// also supply line, type and optionalparams (null is allowed) to reach them.
        /// </summary>
        Task SendDaliDeployCommandAsync(string dalisessionid, string networkaddress, DaliConstants.DaliLine line = DaliConstants.DaliLine.BOTH, DaliConstants.DaliDeployType type = DaliConstants.DaliDeployType.FULL, string optionalparams = null, CommandPriority priority = CommandPriority.Low, CommandProgressEventHandler progress = null, ulong? commandid = null);
        /// <summary>
        /// optionaltimeout defaults to 30. Its unit is set by the implementation.
        /// </summary>
        Task SendDaliWinkOnCommandAsync(string networkaddress, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.AUTO, string optionaladdress = null, int optionaltimeout = 30, CommandPriority priority = CommandPriority.Low);
        Task SendDaliWinkOffCommandAsync(string networkaddress, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.AUTO, CommandPriority priority = CommandPriority.Low);
        /// <summary>
        /// The five recall methods share one parameter list, so calling the wrong one still
        /// compiles. Check the method name when editing callers.
        /// </summary>
        Task SendDaliRecallMaxCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Low);
        Task SendDaliRecallMinCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Low);
        Task SendDaliRecallOffCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Low);
        Task SendDaliRecallMaxManyCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Low);
        Task SendDaliRecallOffManyCommandAsync(string networkaddress, string deviceaddress, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Low);
        Task SendDaliRemoveManyCommandAsync(string objectidentifier, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, CommandPriority priority = CommandPriority.Low);
        Task<string> SendSessionIdAsync();
        Task<IEnumerable<Session>> SendSessionIdAllAsync();
        Task SendSessionTagAsync(string tagname);
        /// <summary>
        /// isDb defaults to true. The partial network name below takes only the project and
        /// network, with no unit or isDb flag.
        /// </summary>
        string GenerateDaliSessionName(string projectName, int networkAddress, int unitAddress, bool isDb = true);
        string GeneratePartialDaliSessionNetworkName(string projectName, int networkAddress);
        Task SendConfirmCommandAsync();
        /// <summary>
        /// Unlike the other lifecycle calls, shutdown returns a bool result.
        /// </summary>
        Task<bool> SendShutdownCommandAsync();
        /// <summary>
        /// Both start calls return an IPPSession, which is IAsyncDisposable. Holding it in await
        /// using ensures DisposeAsync runs even if the body throws.
        /// </summary>
        Task<IPPSession> StartDatabasePPSession(string project, int network, int unit);
        Task<IPPSession> StartNetworkPPSession(string projectname, int networkaddress, int unitaddress);
        /// <summary>
        /// These lower-level parameter-session commands take as strings the same kind of session
        /// and lock names that an IPPSession exposes.
        /// </summary>
        Task SendPPLockCommandAsync(string lockname, int networkaddress, bool isdatabaselock, CommandPriority priority = CommandPriority.Normal);
        Task SendPPStartCommandAsync(string sessionname, string lockname, CommandPriority priority = CommandPriority.Normal);
        Task SendDaliCatalogReload(CommandPriority priority = CommandPriority.Normal);
        Task<string> SendDaliGetCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        /// <summary>
        /// The result is a named tuple, so callers can deconstruct it, for example var (path,
        /// value) = await SendDaliGetPathAndValueCommandAsync(id, addr);.
        /// </summary>
        Task<(string parameteraddress, string attributevalue)> SendDaliGetPathAndValueCommandAsync(string objectidentifier, string parameteraddress, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        Task SendDaliSetCommandAsync(string objectidentifier, string parameteraddress, string value, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        /// <summary>
        /// The DaliFunc calls take a DALI session id plus line, device and channel indexes or short
        /// addresses. Most return a string, but SendDaliFuncSupportsAllChannelFeatures returns a
        /// bool. validate, markreconciled and copyProjectToNetwork all default to true.
        /// </summary>
        Task<string> SendDaliFuncCheckReconciledCommandAsync(string daliSessionId, int lineindex, int deviceindex, int channelindex, bool markreconciled = true, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        Task<string> SendDaliFuncCopyGatewayParamsCommandAsync(string daliSessionId, bool copyProjectToNetwork = true, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        Task<string> SendDaliFuncCopyGatewayLineParamsCommandAsync(string daliSessionId, int lineIndex, bool copyProjectToNetwork = true, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        Task<string> SendDaliFuncCopyEcgParamsCommandAsync(string daliSessionId, int lineindex, int deviceindex, int channelindex, int shortaddress, bool validate = true, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        /// <summary>
        /// This call takes a channel OID string in place of the device and channel indexes used by
        /// the copy call above.
        /// </summary>
        Task<string> SendDaliFuncTransferEcgParamsCommandAsync(string daliSessionId, int lineindex, string channelOid, int shortaddress, bool validate = true, CommandPriority priority = CommandPriority.Normal, ulong? commandid = null);
        Task<bool> SendDaliFuncSupportsAllChannelFeatures(string daliSessionId, int lineindex, int deviceindex, int channelindex, int shortaddress, CommandPriority priority = CommandPriority.Normal);
        Task<string> SendDaliFuncInMemorySwap(string daliSessionId, int lineindex, int shortaddress1, int shortaddress2, CommandPriority priority = CommandPriority.Normal);
        Task<string> SendDaliFuncInMemoryReaddress(string daliSessionId, int lineindex, int srcshortaddress, int destshortaddress, CommandPriority priority = CommandPriority.Normal);
        Task<string> SendDaliFuncInMemoryReplace(string daliSessionId, int lineindex, int badshortaddress, int goodshortaddress, CommandPriority priority = CommandPriority.Normal);
        Task<string> SendDaliFuncInMemoryReset(string daliSessionId, int lineindex, int shortaddress, CommandPriority priority = CommandPriority.Normal);
        Task SendPPLoadCommand(string sessionname, string sourceaddress, bool all = false, CommandPriority priority = CommandPriority.Normal);
        Task<Dictionary<string, string>> SendPPGetCommandAsync(string sessionname, string parametername, CommandPriority priority = CommandPriority.Normal);
        Task SendPPSetCommandAsync(string sessionName, string attributeName, string attributeValue, CommandPriority priority = CommandPriority.Normal);
        Task SendPPSaveCommandAsync(string sessionName, string destinationAddress, string tags, CommandPriority priority = CommandPriority.Normal);
        Task SendPPEndCommandAsync(string sessionname, CommandPriority priority = CommandPriority.Normal);
        Task SendPPUnlockAsync(string lockname, CommandPriority priority = CommandPriority.Normal);
        Task<string> GetDeviceCatalogXmlAsync();
        Task<string> GetIdValueAsync(string unitaddress, string identifytype);
        Task<bool> TryGetIdIsFactoryDefaultAsync(string unitaddress);
        Task SendErrorReportMessageAsync(string parameter);
        /// <summary>
        /// The group level comes back as an int, and ramping takes the level and rate as ints with
        /// a force flag. Both calls default to Low priority.
        /// </summary>
        Task<int> GetNetworkGroupLevel(string projectName, int networkAddress, int applicationAddress, int groupAddress, CommandPriority priority = CommandPriority.Low);
        Task RampNetworkGroupLevel(string projectName, int networkAddress, int applicationAddress, int groupAddress, int level, int rampRate, bool force, CommandPriority priority = CommandPriority.Low);
        /// <summary>
        /// days is a required int, and the extracted log is returned as a single string.
        /// </summary>
        Task<string> ExtractCGateLog(int days, CommandPriority priority = CommandPriority.Normal);
    }
}
