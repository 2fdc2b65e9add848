namespace IxneNor.CBus.CGate.CommandApi
{
	/// <summary>
	/// Defines all the current strings sent to C-Gate to support all the commands.
	/// </summary>
	public static class CGateCommandStrings
	{
		/// <summary>
		/// APIVER command
		/// </summary>
		public const string ApiVer = "APIVER";

		/// <summary>
		/// CONFIRM command
		/// </summary>
		public const string Confirm = "CONFIRM";

		/// <summary>
		/// DBADD command
		/// </summary>
		public const string DbAdd = "DBADD";

		/// <summary>
		/// DBADDSAFE command
		/// </summary>
		public const string DbAddSafe = "DBADDSAFE";

		/// <summary>
		/// DBDELETE command
		/// </summary>
		public const string DbDelete = "DBDELETE";

		/// <summary>
		/// DBGET command
		/// </summary>
		public const string DbGet = "DBGET";

		/// <summary>
		/// Returns the JSON representation of the build project 
		/// </summary>
		public const string DbGetJson = "DBGETJSON";

		/// <summary>
		/// DBGETXML command
		/// </summary>
		public const string DbGetXml = "DBGETXML";

		/// <summary>
		/// DBNETWORKPATH command
		/// </summary>
		public const string DbNetworkPath = "DBNETWORKPATH";

		/// <summary>
		/// DBRENAMENET command
		/// </summary>
		public const string DbRenameNet = "DBRENAMENET";

		/// <summary>
		/// DBRENAMENETSAFE command
		/// </summary>
		public const string DbRenameNetSafe = "DBRENAMENETSAFE";

		/// <summary>
		/// DBSET command
		/// </summary>
		public const string DbSet = "DBSET";

		/// <summary>
		/// DBSETSAFE command
		/// </summary>
		public const string DbSetSafe = "DBSETSAFE";

		/// <summary>
		/// SET command
		/// </summary>
		public const string Set = "SET";

		/// <summary>
		/// DBCOPYSAFE command
		/// </summary>
		public const string DbCopySafe = "DBCOPYSAFE";

		/// <summary>
		/// DBCREATENET command
		/// </summary>
		public const string DbCreateNet = "DBCREATENET";

		/// <summary>
		/// EREPORT MESSAGE command
		/// </summary>
		public const string EReportMessage = "EREPORT MESSAGE";

		/// <summary>
		/// GET command
		/// </summary>
		public const string Get = "GET";

		/// <summary>
		/// RAMP command
		/// </summary>
		public const string Ramp = "RAMP";

		/// <summary>
		/// DO command
		/// </summary>
		public const string Do = "DO";

		/// <summary>
		/// NET CHECKUNIT command
		/// </summary>
		public const string NetCheckUnit = "NET CHECKUNIT";

		/// <summary>
		/// NET CHECK_UNRAVEL command
		/// </summary>
		public const string NetCheckUnravel = "NET CHECK_UNRAVEL";

		/// <summary>
		/// NET CLOCKS command, sent as one string with the group word and the subcommand separated
		/// by a single space.
		/// </summary>
		public const string NetClocks = "NET CLOCKS";

		/// <summary>
		/// NET CLOSE command
		/// </summary>
		public const string NetClose = "NET CLOSE";

		/// <summary>
		/// NET CREATE command
		/// </summary>
		public const string NetCreate = "NET CREATE";

		/// <summary>
		/// NET DELETE command
		/// </summary>
		public const string NetDelete = "NET DELETE";

		/// <summary>
		/// NET FLUSH command
		/// </summary>
		public const string NetFlush = "NET FLUSH";

		/// <summary>
		/// NET LEARN command
		/// </summary>
		public const string NetLearn = "NET LEARN";

		/// <summary>
		/// NET LIST command
		/// </summary>
		public const string NetList = "NET LIST";

		/// <summary>
		/// NET LIST_ALL command
		/// </summary>
		public const string NetListAll = "NET LIST_ALL";

		/// <summary>
		/// NET LOAD command
		/// </summary>
		public const string NetLoad = "NET LOAD";

		/// <summary>
		/// NET OPEN command
		/// </summary>
		public const string NetOpen = "NET OPEN";

		/// <summary>
		/// NET PINGU command
		/// </summary>
		public const string NetPingU = "NET PINGU";

		/// <summary>
		/// NET PROJECT_IDENTIFY command
		/// </summary>
		public const string NetProjectIdentify = "NET PROJECT_IDENTIFY";

		/// <summary>
		/// NET RENAME command
		/// </summary>
		public const string NetRename = "NET RENAME";

		/// <summary>
		/// NET SAVE command
		/// </summary>
		public const string NetSave = "NET SAVE";

		/// <summary>
		/// NET SET_PROJECT_IDENTIFY command
		/// </summary>
		public const string NetSetProjectIdentify = "NET SET_PROJECT_IDENTIFY";

		/// <summary>
		/// NET SYNC command
		/// </summary>
		public const string NetSync = "NET SYNC";

		/// <summary>
		/// NET SYNCNEW command
		/// </summary>
		public const string NetSyncNew = "NET SYNCNEW";

		/// <summary>
		/// NET UNRAVELUNIT command
		/// </summary>
		public const string NetUnravelUnit = "NET UNRAVELUNIT";

		/// <summary>
		/// NET UNRAVEL command
		/// </summary>
		public const string NetUnravel = "NET UNRAVEL";

		/// <summary>
		/// NAC_ROUTING_TABLE keyword; unlike the NET and PP entries it carries no group prefix, so
		/// any prefix has to come from the caller.
		/// </summary>
		public const string NAC_ROUTING_TABLE = "NAC_ROUTING_TABLE";

		/// <summary>
		/// NAC_TAGMAP keyword, also without a group prefix.
		/// </summary>
		public const string NAC_TAGMAP = "NAC_TAGMAP";

		/// <summary>
		/// NAC_OBJECTS_LIST keyword, also without a group prefix.
		/// </summary>
		public const string NAC_OBJECTS_LIST = "NAC_OBJECTS_LIST";

		/// <summary>
		/// NOOP command
		/// </summary>
		public const string Noop = "NOOP";

		/// <summary>
		/// PP END command
		/// </summary>
		public const string PpEnd = "PP END";

		/// <summary>
		/// PP GET command
		/// </summary>
		public const string PpGet = "PP GET";

		/// <summary>
		/// PP GET_UNIT_CATALOG command
		/// </summary>
		public const string PpGetUnitCatalog = "PP GET_UNIT_CATALOG";

		/// <summary>
		/// PP LOAD command
		/// </summary>
		public const string PpLoad = "PP LOAD";

		/// <summary>
		/// PP LOCK command
		/// </summary>
		public const string PpLock = "PP LOCK";

		/// <summary>
		/// PP START command
		/// </summary>
		public const string PpStart = "PP START";

		/// <summary>
		/// PP UNLOCK command
		/// </summary>
		public const string PpUnlock = "PP UNLOCK";

		/// <summary>
		/// PP SET command
		/// </summary>
		public const string PpSet = "PP SET";

		/// <summary>
		/// PP SAVE command
		/// </summary>
		public const string PpSave = "PP SAVE";

		/// <summary>
		/// PORT LIST command
		/// </summary>
		public const string PortList = "PORT LIST";

		/// <summary>
		/// PROJECT ARCHIVE command
		/// </summary>
		public const string ProjectArchive = "PROJECT ARCHIVE";

    /// <summary>
		/// PROJECT CLOSE command
		/// </summary>
		public const string ProjectClose = "PROJECT CLOSE";

		/// <summary>
		/// PROJECT COPY command
		/// </summary>
		public const string ProjectCopy = "PROJECT COPY";

		/// <summary>
		/// PROJECT DELETE command
		/// </summary>
		public const string ProjectDelete = "PROJECT DELETE";

		/// <summary>
		/// PROJECT DIR command
		/// </summary>
		public const string ProjectDirectory = "PROJECT DIR";

		/// <summary>
		/// PROJECT LIST command
		/// </summary>
		public const string ProjectList = "PROJECT LIST";

		/// <summary>
		/// PROJECT LOAD command
		/// </summary>
		public const string ProjectLoad = "PROJECT LOAD";

		/// <summary>
		/// PROJECT NEW command
		/// </summary>
		public const string ProjectNew = "PROJECT NEW";

		/// <summary>
		/// PROJECT RENAME command
		/// </summary>
		public const string ProjectRename = "PROJECT RENAME";

		/// <summary>
		/// PROJECT RESTORE command
		/// </summary>
		public const string ProjectRestore = "PROJECT RESTORE";

		/// <summary>
		/// PROJECT SAVE command
		/// </summary>
		public const string ProjectSave = "PROJECT SAVE";

		/// <summary>
		/// PROJECT START command
		/// </summary>
		public const string ProjectStart = "PROJECT START";

		/// <summary>
		/// PROJECT STOP command
		/// </summary>
		public const string ProjectStop = "PROJECT STOP";

		/// <summary>
		/// PROJECT USE command
		/// </summary>
		public const string ProjectUse = "PROJECT USE";

    /// <summary>
		/// TRANSFORM MIGRATE_SQL command
		/// </summary>
		public const string TransformMigrateSql = "TRANSFORM MIGRATE_SQL";

		/// <summary>
		/// TRANSFORM XML_TO_SQL command
		/// </summary>
		public const string TransformXMLtoSql = "TRANSFORM XML_TO_SQL";

		/// <summary>
		/// InterfaceState Command
		/// </summary>
		public const string NetworkState = "InterfaceState";

		/// <summary>
		/// SESSION_ID command
		/// </summary>
		public const string SessionId = "SESSION_ID";

		/// <summary>
		/// SESSION_ID ALL command
		/// </summary>
		public const string SessionIdAll = "SESSION_ID ALL";

		/// <summary>
		/// SESSION_ID TAG command
		/// </summary>
		public const string SessionIdTag = "SESSION_ID TAG";

		/// <summary>
		/// SHUTDOWN command
		/// </summary>
		public const string Shutdown = "SHUTDOWN";

		/// <summary>
		/// STOP command
		/// </summary>
		public const string Stop = "STOP";

		/// <summary>
		/// Returns CGate Identifier
		/// </summary>
		public const string Id = "ID";

		/// <summary>
		/// LOG EXTRACT command
		/// </summary>
		public const string LogExtract = "LOG EXTRACT";


		#region - DALI Support -

		#region - DALI support - General -

		/// <summary>
		/// Bare DALI prefix; every constant in this region starts with this word.
		/// </summary>
		public const string Dali = "DALI";

		/// <summary>
		/// DALI SESSION prefix; each SESSION constant below adds one word, so DaliSession + " LIST"
		/// equals DaliSessionList.
		/// </summary>
		public const string DaliSession = "DALI SESSION";

		/// <summary>
		/// DALI SESSION LIST command.
		/// </summary>
		public const string DaliSessionList = "DALI SESSION LIST";

		/// <summary>
		/// DALI SESSION NEW command.
		/// </summary>
		public const string DaliSessionNew = "DALI SESSION NEW";

		/// <summary>
		/// DALI SESSION LOAD command.
		/// </summary>
		public const string DaliSessionLoad = "DALI SESSION LOAD";

		/// <summary>
		/// DALI SESSION SAVE command.
		/// </summary>
		public const string DaliSessionSave = "DALI SESSION SAVE";

		/// <summary>
		/// DALI SESSION END command.
		/// </summary>
		public const string DaliSessionEnd = "DALI SESSION END";

		/// <summary>
		/// DALI SESSION EXTRACT command.
		/// </summary>
		public const string DaliSessionExtract = "DALI SESSION EXTRACT";

		/// <summary>
		/// DALI SESSION DEPLOY command.
		/// </summary>
		public const string DaliSessionDeploy = "DALI SESSION DEPLOY";

		/// <summary>
		/// DALI SESSION MULTIGET is its own keyword, not GET with an option, so it cannot be built
		/// from DaliSessionGet.
		/// </summary>
		public const string DaliSessionMultiGet = "DALI SESSION MULTIGET";

		/// <summary>
		/// DALI SESSION GET command.
		/// </summary>
		public const string DaliSessionGet = "DALI SESSION GET";

		/// <summary>
		/// DALI SESSION SET command.
		/// </summary>
		public const string DaliSessionSet = "DALI SESSION SET";

		/// <summary>
		/// The underscores in CATALOG_DEVICE_ADD are part of the keyword; replacing them with
		/// spaces sends a different command.
		/// </summary>
		public const string DaliSessionCatalogDeviceAdd = "DALI SESSION CATALOG_DEVICE_ADD";

		/// <summary>
		/// Counterpart of DaliSessionCatalogDeviceAdd, with the same underscore rule.
		/// </summary>
		public const string DaliSessionCatalogDeviceRemove = "DALI SESSION CATALOG_DEVICE_REMOVE";

		/// <summary>
		/// DALI CATALOG prefix; DaliCatalog + " RELOAD" equals DaliCatalogReload.
		/// </summary>
		public const string DaliCatalog = "DALI CATALOG";

		/// <summary>
		/// DALI CATALOG RELOAD command.
		/// </summary>
		public const string DaliCatalogReload = "DALI CATALOG RELOAD";

		/// <summary>
		/// DALI CATALOG LIST command.
		/// </summary>
		public const string DaliCatalogList = "DALI CATALOG LIST";

		/// <summary>
		/// DALI GATEWAY prefix shared by the four gateway commands below.
		/// </summary>
		public const string DaliGateway = "DALI GATEWAY";

		/// <summary>
		/// DALI GATEWAY DEVICE_ID_LIST command.
		/// </summary>
		public const string DaliGatewayDeviceIdList = "DALI GATEWAY DEVICE_ID_LIST";

		/// <summary>
		/// DALI GATEWAY NAC_SUMMARY_LIST command.
		/// </summary>
		public const string DaliGatewayNacSummaryList = "DALI GATEWAY NAC_SUMMARY_LIST";

		/// <summary>
		/// DALI GATEWAY LIST command.
		/// </summary>
		public const string DaliGatewayList = "DALI GATEWAY LIST";

		/// <summary>
		/// DALI GATEWAY SAVE_TO_NVM command.
		/// </summary>
		public const string DaliGatewaySaveToNvm = "DALI GATEWAY SAVE_TO_NVM";
		#endregion - DALI support - General -

		#region - DALI support - Maintenance -
		//e.g PARAM_1 = DALI 1.0.1.1, PARAM_2 = BROKEN
		/////////////////////////////////////////////////////////////////////////////////////
		//<interface> identifies which DALI Gateway network interface the devices are on, 	//
		//e.g. for //LOCALHOST/DALI//0/2/TI/TECHNICAL/DALI/1 it will be 1.					//
		//																					//
		//<processing state> identifies the state of state of the devices to view:			//
		//<BROKEN>	identifies devices where management is via a complex DALI command only.	//
		//<MISSING>	identifies valid configured DALI devices that are not present.			//
		//<CONFLICTING>	indicates more than one device at the same DALI address.			//
		//<ADDRESS_UNKNOWN>	indicates the device address hasn't been interrogated yet.		//
		/////////////////////////////////////////////////////////////////////////////////////
		public const string DaliBroken = "DALI BROKEN";

		/// <summary>
		/// Same interface parameter as DaliBroken, with the MISSING processing state.
		/// </summary>
		public const string DaliMissing = "DALI MISSING";

		/// <summary>
		/// Same form, with the CONFLICTING processing state.
		/// </summary>
		public const string DaliConflicting = "DALI CONFLICTING";

		/// <summary>
		/// Same form, with the ADDRESS_UNKNOWN processing state.
		/// </summary>
		public const string DaliAddressUnknown = "DALI ADDRESS_UNKNOWN";

        /// <summary>
        /// DALI KNOWN keyword; KNOWN has no entry in the processing-state list above.
        /// </summary>
        public const string DaliKnown = "DALI KNOWN";

		/// <summary>
		/// DALI FACTORY_RESET command.
		/// </summary>
		public const string DaliFactoryReset = "DALI FACTORY_RESET";

		/////////////////////////////////////////////////////////////////////////////////////
		//<dali address> identifies the device address, which can be from 0 to 63 inclusive, 	//
		//or can be //LOCALHOST/DALI/INTERFACE/0/<dali address> If the device address 		//
		//was 12 and interface was 1 it would be: //LOCALHOST/DALI/1/0/12					//
		/////////////////////////////////////////////////////////////////////////////////////
		//<destination address> identifies the device to assign the address to, which can	 //
		//be from 0 to 63 inclusive.														 //
		/////////////////////////////////////////////////////////////////////////////////////		
		public const string DaliReassignOne = "DALI REASSIGN_ONE";

		/// <summary>
		/// DALI REPLACE_BAD command, grouped with the address commands whose DALI addresses run
		/// from 0 to 63 inclusive.
		/// </summary>
		public const string DaliReplaceBad = "DALI REPLACE_BAD";

		/// <summary>
		/// DALI SWAP_TWO command, also among the address commands.
		/// </summary>
		public const string DaliSwapTwo = "DALI SWAP_TWO";

		/// <summary>
		/// DALI WINK_ECG_ON command, paired with DaliWinkEcgOff.
		/// </summary>
		public const string DaliWinkEcgOn = "DALI WINK_ECG_ON";

		/// <summary>
		/// DALI WINK_ECG_OFF command.
		/// </summary>
		public const string DaliWinkEcgOff = "DALI WINK_ECG_OFF";

		/// <summary>
		/// DALI RECALL_MAX command, the form without the _MANY suffix of DaliRecallMaxMany.
		/// </summary>
		public const string DaliRecallMax = "DALI RECALL_MAX";

		/// <summary>
		/// DALI RECALL_MIN command; this group has no _MANY counterpart for it.
		/// </summary>
		public const string DaliRecallMin = "DALI RECALL_MIN";

		/// <summary>
		/// DALI RECALL_OFF command, the form without the _MANY suffix of DaliRecallOffMany.
		/// </summary>
		public const string DaliRecallOff = "DALI RECALL_OFF";

		/// <summary>
		/// DALI RECALL_MAX_MANY command.
		/// </summary>
		public const string DaliRecallMaxMany = "DALI RECALL_MAX_MANY";

		/// <summary>
		/// DALI RECALL_OFF_MANY command.
		/// </summary>
		public const string DaliRecallOffMany = "DALI RECALL_OFF_MANY";

		/// <summary>
		/// DALI REMOVE_MANY command.
		/// </summary>
		public const string DaliRemoveMany = "DALI REMOVE_MANY";
		#endregion - DALI support - Maintenance -
		#endregion - DALI Support -
	}
}
