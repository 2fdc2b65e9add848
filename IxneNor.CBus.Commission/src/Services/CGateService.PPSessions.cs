/*
 * Wraps C-Gate protocol commands for a commissioning service. Each public method builds a command
 * object, sends it (mostly through SendCommandAsync, but PP SET and PP SAVE go straight to
 * Connection.SendCommandAsync), checks Result, and usually throws a CommandException with a
 * language-resource caption when the command fails. A programming session is opened by taking a PP
 * lock and then starting a session under it. Load, get, set and save then work on the session
 * name, and end and unlock close it. Private helpers turn raw response lines into values by
 * stripping a leading "[n] " tag and numeric response codes. The DALI catalog methods add or
 * remove devices in a session and pull GUIDs out of "created: ..." response text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using static IxneNor.CBus.Language.CGate;

namespace IxneNor.CBus.Commission.Services
{
	public partial class CGateService : BaseService, ICGateService
	{
		#region Session Tag Related
		/// <summary>
		/// Rejects a null or blank tag before anything is sent. Any result other than Success
		/// becomes a CommandException, so a failed tag never passes silently.
		/// </summary>
		public async Task SendSessionTagAsync(string tagname)
		{
			Log.Trace("Entered SendSessionTagAsync()");

			if (string.IsNullOrWhiteSpace(tagname))
			{
				throw new ArgumentNullException(nameof(tagname));
			}

			Log.Debug($"tagname = {tagname}");

			SessionIdTagCommand command = new(tagname);
			await SendCommandAsync(command);

			if (command.Result != CommandResult.Success)
			{
				throw new CommandException(Error_Session_Tag, command.ErrorCode, command.ErrorMessage);
			}

			Log.Trace("Exited SendSessionTagAsync()");
		}

		#endregion

		#region Session Related

		/// <summary>
		/// Example: project "P", network 254, unit 3 gives "SSLCv2_DaliQueue_P_N254_U3".
		/// </summary>
		public string GenerateDaliSessionName(string projectName, int networkAddress, int unitAddress, bool isDb = true)
		{
			return $"SSLCv2_DaliQueue_{projectName}_N{networkAddress}_U{unitAddress}";
		}

		/// <summary>
		/// Gives the leading part of the names built by GenerateDaliSessionName, without the "_U"
		/// unit suffix. Example: "SSLCv2_DaliQueue_P_N254".
		/// </summary>
		public string GeneratePartialDaliSessionNetworkName(string projectName, int networkAddress)
		{
			return $"SSLCv2_DaliQueue_{projectName}_N{networkAddress}";
		}

		#endregion

		#region Confirm Command

		/// <summary>
		/// The command's result is not inspected here, so a failed confirm is not reported to the
		/// caller.
		/// </summary>
		public async Task SendConfirmCommandAsync()
		{
			ConfirmCommand command = new();
			await SendCommandAsync(command);
		}

		#endregion

		#region Shutdown Command

		/// <summary>
		/// Reports failure by logging the error code and message and returning false, rather than
		/// throwing.
		/// </summary>
		public async Task<bool> SendShutdownCommandAsync()
		{
			ShutdownCommand command = new();
			await SendCommandAsync(command);

			if (command.Result != CommandResult.Success)
			{
				Log.Error($"{Language.CGate.Error_Shutdown} ({command.ErrorCode} - {command.ErrorMessage})");
				return false;
			}

			return true;
		}

		#endregion

		#region Lock Command

		/// <summary>
		/// Uses the database forms of the names ("_Db" and a "/db/{network}" lock address). The
		/// lock is taken before the session starts because the start command names that lock. If
		/// the start fails, the lock is released and the start error is rethrown.
		/// </summary>
		public async Task<IPPSession> StartDatabasePPSession(string projectname, int networkaddress, int unitaddress)
		{
			if (string.IsNullOrEmpty(projectname))
			{
				throw new ArgumentNullException(nameof(projectname));
			}

			string lockname = GeneratePPLockName(projectname, networkaddress, true);
			string sessionname = GenerateProgrammingSessionName(projectname, networkaddress, unitaddress);

			// The same semaphore is also taken by StartNetworkPPSession, so only one
			// lock-then-start pair, database or network, runs at a time. The finally block
			// releases it on every path.
			await databaseppsemaphore.WaitAsync();
			try
			{
				await SendPPLockCommandAsync(lockname, networkaddress, true, CommandPriority.High);
				try
				{
					await SendPPStartCommandAsync(sessionname, lockname, CommandPriority.High);
				}
				catch
				{
					// Unlocking here stops a lock from staying held with no session under it. If
					// the unlock itself throws, that exception propagates in place of the start
					// failure.
					await SendPPUnlockAsync(lockname);
					throw;
				}

			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				databaseppsemaphore.Release();
			}
			// The returned session object carries both names so that later calls can refer to the
			// same session and lock.
			return new _PPSession(this, lockname, sessionname);
		}

		/// <summary>
		/// Same sequence as StartDatabasePPSession, but it first asks for the network status. Any
		/// state other than OPEN throws a ConnectionException before a lock is attempted. The lock
		/// address is the bare network number, and neither name contains "_Db".
		/// </summary>
		public async Task<IPPSession> StartNetworkPPSession(string projectname, int networkaddress, int unitaddress)
		{
			if (string.IsNullOrEmpty(projectname))
			{
				throw new ArgumentNullException(nameof(projectname));
			}

			NetworkInterfaceState status = await SendGetNetworkStatusCommandAsync(projectname, networkaddress);
			if (status != NetworkInterfaceState.OPEN)
			{
				throw new ConnectionException(Language.DeploymentQueue.Job_Error_NetworkOffline);
			}

			string lockname = GeneratePPLockName(projectname, networkaddress, false);
			string sessionname = GenerateProgrammingSessionName(projectname, networkaddress, unitaddress, false);

			await databaseppsemaphore.WaitAsync();
			try
			{
				await SendPPLockCommandAsync(lockname, networkaddress, false, CommandPriority.High);
				try
				{
					await SendPPStartCommandAsync(sessionname, lockname, CommandPriority.High);
				}
				catch
				{
					await SendPPUnlockAsync(lockname);
					throw;
				}

			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				databaseppsemaphore.Release();
			}
			return new _PPSession(this, lockname, sessionname);
		}

		/// <summary>
		/// Builds the lock address from the flag. Example: network 254 gives "/db/254" for a
		/// database lock and "254" for a network lock.
		/// </summary>
		public async Task SendPPLockCommandAsync(string lockname, int networkaddress, bool isdatabaselock, CommandPriority priority = CommandPriority.Normal)
		{
			Log.Trace("Entered (SendPPLockCommandAsync)");

			if (string.IsNullOrWhiteSpace(lockname))
			{
				throw new ArgumentNullException(nameof(lockname));
			}

			string lockaddress;
			if (isdatabaselock)
				lockaddress = $"/db/{networkaddress}";
			else
			{
				lockaddress = networkaddress.ToString();
			}

			PPLockCommand command = new(lockname, lockaddress);
			command.Priority = priority;
			await SendCommandAsync(command);
			if (command.Result != CommandResult.Success)
			{
				throw new CommandException(Error_PP_Lock, command.ErrorCode, command.ErrorMessage);
			}

			Log.Trace("Exited (SendPPLockCommandAsync)");
		}

		/// <summary>
		/// Both names must be non-blank. The session is started under the named lock, so the lock
		/// must already be held.
		/// </summary>
		public async Task SendPPStartCommandAsync(string sessionname, string lockname, CommandPriority priority = CommandPriority.Normal)
		{
			Log.Trace("Entered (SendPPStartCommandAsync)");

			if (string.IsNullOrWhiteSpace(sessionname))
			{
				throw new ArgumentNullException(nameof(sessionname));
			}

			if (string.IsNullOrWhiteSpace(lockname))
			{
				throw new ArgumentNullException(nameof(lockname));
			}

			try
			{
				PPStartCommand command = new(sessionname, lockname);
				command.Priority = priority;
				await SendCommandAsync(command);
				if (command.Result != CommandResult.Success)
				{
					throw new CommandException(Error_PP_Start, command.ErrorCode, command.ErrorMessage);
				}
			}
			finally
			{
				Log.Trace("Exited (SendPPStartCommandAsync)");
			}
		}


		/// <summary>
		/// Loads data into the session from sourceaddress. The all flag is passed through to the
		/// command unchanged.
		/// </summary>
		public async Task SendPPLoadCommand(string sessionname, string sourceaddress, bool all = false, CommandPriority priority = CommandPriority.Normal)
		{
			Log.Trace("Entered (SendPPLoadCommand)");

			if (string.IsNullOrWhiteSpace(sessionname))
			{
				throw new ArgumentNullException(nameof(sessionname));
			}

			if (string.IsNullOrWhiteSpace(sourceaddress))
			{
				throw new ArgumentNullException(nameof(sourceaddress));
			}

			try
			{
				PPLoadCommand command = new(sessionname, sourceaddress, all);
				command.Priority = priority;
				await SendCommandAsync(command);

				if (command.Result != CommandResult.Success)
				{
					throw new CommandException(Error_PP_Load, command.ErrorCode, command.ErrorMessage);
				}
			}
			finally
			{
				Log.Trace("Exited (SendPPLoadCommand)");
			}
		}

		/// <summary>
		/// On success, returns the name/value pairs from the response's 315 lines, parsed by
		/// ParsePPGetResponse.
		/// </summary>
		public async Task<Dictionary<string, string>> SendPPGetCommandAsync(string sessionname, string parametername, CommandPriority priority = CommandPriority.Normal)
		{
			Log.Trace("Entered (SendPPGetCommandAsync)");

			if (string.IsNullOrWhiteSpace(sessionname))
			{
				throw new ArgumentNullException(nameof(sessionname));
			}

			if (string.IsNullOrWhiteSpace(parametername))
			{
				throw new ArgumentNullException(nameof(parametername));
			}

			try
			{
				PPGetCommand command = new(sessionname, parametername);
				command.Priority = priority;
				await SendCommandAsync(command);

				if (command.Result != CommandResult.Success)
				{
					throw new CommandException(Error_PP_Load, command.ErrorCode, command.ErrorMessage);
				}

				return ParsePPGetResponse(command.Response);
			}
			finally
			{
				Log.Trace("Exited (SendPPGetCommandAsync)");
			}
		}

		/// <summary>
		/// Rewrites the value through AttributeStringToCgateString before building the command.
		/// This path logs nothing and uses a fixed English caption on failure.
		/// </summary>
		public async Task SendPPSetCommandAsync(string sessionName, string attributeName, string attributeValue, CommandPriority priority = CommandPriority.Normal)
		{
			if (string.IsNullOrWhiteSpace(sessionName))
			{
				throw new ArgumentNullException(nameof(sessionName));
			}

			if (string.IsNullOrWhiteSpace(attributeName))
			{
				throw new ArgumentNullException(nameof(attributeName));
			}

			attributeValue = AttributeStringToCgateString(attributeValue);
			PPSetCommand command = new(sessionName, attributeName, attributeValue);
			command.Priority = priority;

			await Connection.SendCommandAsync(command);

			if (command.Result != CommandResult.Success)
			{
				throw new CommandException("PP SET command failed", command.ErrorCode, command.ErrorMessage);
			}
		}

		/// <summary>
		/// Ends the named session. Callers pair this with SendPPUnlockAsync to release the lock the
		/// session was started under.
		/// </summary>
		public async Task SendPPEndCommandAsync(string sessionname, CommandPriority priority = CommandPriority.Normal)
		{
			Log.Trace("Entered (SendPPEndCommandAsync)");

			if (string.IsNullOrWhiteSpace(sessionname))
			{
				throw new ArgumentNullException(nameof(sessionname));
			}

			try
			{
				PPEndCommand command = new(sessionname);
				command.Priority = priority;
				await SendCommandAsync(command);

				if (command.Result != CommandResult.Success)
				{
					throw new CommandException(Error_PP_End, command.ErrorCode, command.ErrorMessage);
				}
			}
			finally
			{
				Log.Trace("Exited (SendPPEndCommandAsync)");
			}
		}

		/// <summary>
		/// destinationAddress is checked with IsNullOrEmpty, so a whitespace-only address is
		/// accepted. tags is passed through without a check.
		/// </summary>
		public async Task SendPPSaveCommandAsync(string sessionName, string destinationAddress, string tags, CommandPriority priority = CommandPriority.Normal)
		{
			if (string.IsNullOrWhiteSpace(sessionName))
			{
				throw new ArgumentNullException(nameof(sessionName));
			}

			if (string.IsNullOrEmpty(destinationAddress))
			{
				throw new ArgumentNullException(nameof(destinationAddress));
			}

			PPSaveCommand command = new(sessionName, destinationAddress, tags);
			command.Priority = priority;

			await Connection.SendCommandAsync(command);

			if (command.Result != CommandResult.Success)
			{
				throw new CommandException("PP SAVE command failed", command.ErrorCode, command.ErrorMessage);
			}
		}

		/// <summary>
		/// Releases a PP lock by name. The session start methods also call it when starting a
		/// session fails.
		/// </summary>
		public async Task SendPPUnlockAsync(string lockname, CommandPriority priority = CommandPriority.Normal)
		{
			Log.Trace("Entered (SendPPUnlockAsync)");

			if (string.IsNullOrWhiteSpace(lockname))
			{
				throw new ArgumentNullException(nameof(lockname));
			}

			try
			{
				PPUnlockCommand command = new(lockname);
				command.Priority = priority;
				await SendCommandAsync(command);
				if (command.Result != CommandResult.Success)
				{
					throw new CommandException(Error_PP_Unlock, command.ErrorCode, command.ErrorMessage);
				}
			}
			finally
			{
				Log.Trace("Exited (SendPPUnlockAsync)");
			}
		}

		#endregion

		#region Unit Catalog Command

		/// <summary>
		/// On Success, returns the XML carried by the response lines. A Cancelled result gives an
		/// empty string, and any other result throws.
		/// </summary>
		public async Task<string> GetDeviceCatalogXmlAsync()
		{
			Log.Trace("Entered GetDeviceCatalogXmlAsync()");

			GetUnitCatalogCommand command = new();

			try
			{
				await SendCommandAsync(command);

				switch (command.Result)
				{
					case CommandResult.Success:
						// Drops the begin and end marker lines, then keeps only the text after
						// "347-" on each remaining line and joins the lines with newlines.
						// Example: "[1] 347-<Unit/>" yields "<Unit/>". Aggregate throws
						// InvalidOperationException when no lines remain.
						string result = command.Response
							.Where(response =>
							{
								bool containsStandardResponse = response.Contains("343-Begin XML Snippet") || response.Contains("344 End XML Snippet");

								return !containsStandardResponse;
							})
							.Select(response =>
							{
								string value = response;
								// If a line has no "347-", IndexOf returns -1 and the index
								// becomes 3, so only its first three characters are cut.
								int index = response.IndexOf("347-", StringComparison.OrdinalIgnoreCase) + ("347-").Length;
								return value[index..];
							})
							.Aggregate((i, j) => i + Environment.NewLine + j);

						return result;

					case CommandResult.Cancelled:
						return string.Empty;

					default:
						throw new CommandException(Error_UnitCatalog_Load, command.ErrorCode, command.ErrorMessage);
				}
			}
			finally
			{
				Log.Trace("Exited GetDeviceCatalogXmlAsync()");
			}
		}

		/// <summary>
		/// Any non-Success result is raised as a CommandException under the DALI failed-response
		/// caption.
		/// </summary>
		public async Task SendErrorReportMessageAsync(string parameter)
		{
			Log.Trace("Entered SendErrorReportMessageAsync()");

			EReportMessageCommand command = new(parameter);
			await SendCommandAsync(command);

			if (command.Result != CommandResult.Success)
			{
				throw new CommandException(Error_Dali_FailedResponse, command.ErrorCode, command.ErrorMessage);
			}

			Log.Trace("Exited SendErrorReportMessageAsync()");
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Each line has its "[n] " tag removed. The key is then taken from the fifth character up
		/// to the first '=', and the value is everything after that '='. Example: "[3] 300-Name=X"
		/// gives "Name" mapped to "X".
		/// </summary>
		private static Dictionary<string, string> ParseDBGetResponse(IEnumerable<string> commandresponse)
		{
			Dictionary<string, string> result = new();
			foreach (string responseLine in commandresponse)
			{
				string line = responseLine;
				if (responseLine.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
				{
					line = responseLine[(responseLine.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2)..];
				}

				int idx = line.IndexOf('=', StringComparison.OrdinalIgnoreCase);
				// A line with no '=' makes idx -1, and the slice throws. A key that repeats makes
				// Add throw ArgumentException.
				string param = line[4..idx];
				string value = line[(idx + 1)..];

				result.Add(param, value);
			}
			return result;
		}

		/// <summary>
		/// Walks the parallel Code and Data lists up to the shorter length. Returns the data of the
		/// first entry whose code is 346, or null if none has it.
		/// </summary>
		private static string ParseDBGetJsonResponse(CGateCommand cGateCommand)
		{
			const int code = 346;

			for (int i = 0; i < cGateCommand.Code.Count && i < cGateCommand.Data.Count; i++)
			{
				if (cGateCommand.Code[i] == code)
				{
					return cGateCommand.Data[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Forwards the text to applicationLogRecieved with this service as the sender. Nothing
		/// happens when there are no subscribers.
		/// </summary>
		private void OnStatusChangeRecieved(object sender, string e)
		{
			applicationLogRecieved?.Invoke(this, e);
		}

		/// <summary>
		/// Works like ParseDBGetResponse, but it trims after removing the tag and keeps only lines
		/// starting "315-" or "315 ". Example: "[2] 315-Level=100" gives "Level" mapped to "100".
		/// Other response codes are ignored.
		/// </summary>
		private static Dictionary<string, string> ParsePPGetResponse(IEnumerable<string> commandresponse)
		{
			Dictionary<string, string> result = new();
			foreach (string responseLine in commandresponse)
			{
				string line = responseLine;

				if (responseLine.IndexOf("]", StringComparison.OrdinalIgnoreCase) != -1)
				{
					line = responseLine[(responseLine.IndexOf("]", StringComparison.OrdinalIgnoreCase) + 2)..].TrimStart();
				}

				if (line.StartsWith("315-") || line.StartsWith("315 "))
				{
					int idx = line.IndexOf('=', StringComparison.OrdinalIgnoreCase);
					string param = line[4..idx];
					string value = line[(idx + 1)..];

					result.Add(param, value);
				}
			}
			return result;
		}

		/// <summary>
		/// Example: project "P", network 254, database lock gives "FENNOREL2Lock_P_Db_Net254". The
		/// network form drops "_Db".
		/// </summary>
		private static string GeneratePPLockName(string projectName, int networkAddress, bool isDb = true)
		{
			string db = isDb ? "_Db" : "";
			return $"FENNOREL2Lock_{projectName}{db}_Net{networkAddress}";
		}

		/// <summary>
		/// Example: project "P", network 254, unit 3 gives
		/// "FENNOREL2LockSession_P_Db_Net254_Unit3". The database start relies on the default isDb
		/// = true.
		/// </summary>
		private static string GenerateProgrammingSessionName(string projectName, int networkAddress, int unitAddress, bool isDb = true)
		{
			string db = isDb ? "_Db" : "";
			return $"FENNOREL2LockSession_{projectName}{db}_Net{networkAddress}_Unit{unitAddress}";
		}

		/// <summary>
		/// Removes an optional leading "[...]" tag, any whitespace, the numeric code, and one
		/// following space or hyphen. Example: "[1] 200-OK" becomes "OK". The Regex is built on
		/// each call.
		/// </summary>
		private static string StripResponseCode(string response)
		{
			Regex regex = new(@"^([[](.*?)[]])?\s*\d+( |-)");
			return regex.Replace(response, string.Empty);
		}
		#endregion

		#region Catalog DALI session load and save

		/// <summary>
		/// Reloads the DALI catalog. Any failure throws a CommandException under the reload
		/// caption.
		/// </summary>
		public async Task SendDaliCatalogReload(CommandPriority priority = CommandPriority.Normal)
		{
			Log.Trace("Entered SendDaliCatalogReload()");

			DaliCatalogReloadCommand command = new();
			command.Priority = priority;

			await SendCommandAsync(command);

			if (command.Result != CommandResult.Success)
			{
				throw new CommandException(Error_Dali_CatalogReloadFailed, command.ErrorCode, command.ErrorMessage);
			}

			Log.Trace("Exited SendDaliCatalogReload");
		}

		/// <summary>
		/// Returns the first response line with its "[n] " tag and everything up to and including
		/// "120-" removed, or null when the response has no lines. The parse methods below expect
		/// the "created: ... with daliOIDs: [...]" text this yields.
		/// </summary>
		public async Task<string> SendDaliSessionCatalogDeviceAdd(string sessionidentifier, int linenumber, string dalidevicecatalogtype, CommandPriority priority = CommandPriority.Normal)
		{
			Log.Trace("Entered SendDaliSessionCatalogDeviceAdd()");

			DaliSessionCatalogDeviceAddCommand command = new(sessionidentifier, linenumber, dalidevicecatalogtype);
			command.Priority = priority;

			await SendCommandAsync(command);

			if (command.Result != CommandResult.Success)
			{
				// Error 502 whose message mentions insufficient free OIDs is reported under the
				// max-reached caption. Every other failure uses the general add caption.
				string errorCaption = command.ErrorCode == 502 && command.ErrorMessage.Contains("insufficient free OIDs") ? Error_Dali_CatalogAddFailed_MaxReached : Error_Dali_CatalogAddFailed;
				throw new CommandException(errorCaption, command.ErrorCode, command.ErrorMessage);
			}

			var responseentry = command.Response?.FirstOrDefault();
			if (responseentry == null)
			{
				return null;
			}

			// Remove the square bracketed numbers "[1]" which are there when the command is processed to track the lines of the file.
			int idx1 = responseentry.IndexOf("]", StringComparison.OrdinalIgnoreCase);
			if (idx1 != -1)
			{
				// idx1 + 2 skips the ']' and the single character after it, normally a space.
				responseentry = responseentry[(idx1 + 2)..];
			}

			// Remove the 120- that comes back on the OID response
			int idx2 = responseentry.IndexOf("120-", StringComparison.OrdinalIgnoreCase);
			if (idx2 != -1)
			{
				// idx2 + 4 drops "120-" and any text before it.
				responseentry = responseentry[(idx2 + 4)..];
			}

			Log.Trace("Exited SendDaliSessionCatalogDeviceAdd");
			return responseentry;
		}

		/// <summary>
		/// Returns null for blank input, for text that does not match
		/// DALI_SESSION_CATALOG_DEVICE_PATTERN, or for text too short to slice.
		/// </summary>
		public string ParseDaliSessionCatalogDeviceOid(string response)
		{
			// "created: 9fdc107d-a75c-40b2-8298-5c1e2998835d with daliOIDs: [09a70795-7dec-4749-913a-d6174d3188eb]"
			// "created: bfeef7df-f5e1-432f-bb9b-03a4a4d4542b with daliOIDs: [07946c9c-f34f-40aa-a2fb-1add626720dc,7c5fd6fb-802c-4f46-a084-bf3bdca0df4a]"

			if (string.IsNullOrWhiteSpace(response))
			{
				return null;
			}

			Regex regex = new Regex(DALI_SESSION_CATALOG_DEVICE_PATTERN);

			if (regex.IsMatch(response))
			{
				try
				{
					// Index 9 is the length of "created: ", and 36 is the length of a hyphenated
					// GUID. A short string makes Substring throw, and the catch turns that into
					// null.
					string catalogguid = response.Substring(9, 36);  // "created: " then proceeded by the guid wit the rest trimmed
					return catalogguid;
				}
				catch (Exception)
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// A null response throws here, because no null check is made.
		/// </summary>
		public IList<string> ParseDaliSessionCatalogChannelsOids(string response)
		{
			// "created: 344edeff-903b-4f8c-9b38-ba37d505063e with daliOIDs: [0a777a70-e550-4b97-8ede-079aa0b87fcd,54d058d3-e8c8-4cc7-a3ba-61e0743627ad,648f44b0-7fd6-4b9a-b6d3-33e13759666b,0e6199f5-9018-4888-9013-f0c75d495626]"

			int begin = response.IndexOf('[', response.IndexOf('[', response.IndexOf('[') + 1) + 1);
			int end = response.IndexOf(']', response.IndexOf(']', response.IndexOf(']') + 1) + 1);
			string[] channeloids = response.Substring(begin + 1, end - begin - 1).Split(",");

			return channeloids.ToList();
		}

		#endregion


		#region Catalog DALI Session Removal

		/// <summary>
		/// Sends the removal and applies the same tag and "120-" stripping as
		/// SendDaliSessionCatalogDeviceAdd. Returns null when the response has no lines.
		/// </summary>
		public async Task<string> SendDaliSessionCatalogDeviceRemove(string sessionname, string oid)
		{
			Log.Trace("Entered SendDaliSessionCatalogDeviceRemove()");

			DaliSessionCatalogDeviceRemoveCommand command = new(sessionname, oid);

			await SendCommandAsync(command);

			if (command.Result != CommandResult.Success)
			{
				throw new CommandException(Error_DBGet, command.ErrorCode, command.ErrorMessage);
			}

			var responseentry = command.Response?.FirstOrDefault();

			if (responseentry == null)
			{
				return null;
			}

			// Remove the square bracketed numbers "[1]" which are there when the command is processed to track the lines of the file.
			int idx1 = responseentry.IndexOf("]", StringComparison.OrdinalIgnoreCase);
			if (idx1 != -1)
			{
				responseentry = responseentry[(idx1 + 2)..];
			}

			// Remove the 120- that comes back on the OID response
			int idx2 = responseentry.IndexOf("120-", StringComparison.OrdinalIgnoreCase);
			if (idx2 != -1)
			{
				responseentry = responseentry[(idx2 + 4)..];
			}

			Log.Trace("Exited SendDaliSessionCatalogDeviceRemove");
			return responseentry;
		}
		#endregion
	}
}
