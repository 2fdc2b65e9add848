/*
 * Builds device names, reads per-unit details for the current C-Gate project, and reconciles a
 * DALI device found on a live line with its project record. The naming methods read the DeviceName
 * values of a network's units (and, in some cases, its unit groups) and keep the names that begin
 * with a catalogue number. They pass those names to a GetNextAvailableDeviceName overload, which
 * picks the lowest free " (n)" suffix. Most public methods call CheckCGateConnection first and
 * read the project name from projectservice.CurrentProject on each call. ReconcileDaliDevice runs
 * its guards, adjusts short addresses and the short-address-to-OID map in a DALI session, then
 * scans, checks and optionally saves that session.
 */
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static IxneNor.CBus.Language.CGate;

namespace IxneNor.CBus.Commission.Services
{
    public partial class DeviceService : BaseDataService, IDeviceService
    {
        /// <summary>
        /// Reads the part name of one unit from C-Gate. Every failure, including a reply without
        /// the partName key, is logged and ends in an empty string rather than an exception.
        /// </summary>
        public async Task<string> GetDevicePartName(int networkaddress, int unitAddress) 
        {
            Log.Trace("Entered GetDevicePartName");
            string devicePartName = string.Empty;

            try
            {
                CheckCGateConnection();
                string projectName = this.projectservice.CurrentProject.Name;
                IDictionary<string, string> response =
                    await CGate.SendGetCommandAsync($"//{projectName}/{networkaddress}/p/{unitAddress}", partName);

                // A count of at least one does not guarantee the key is present: if the reply
                // lacks partName, First throws InvalidOperationException, and the general catch
                // turns that into an empty result.
                if (response != null && response.Count >= 1)
                {
                    var partNameKeyValuePair = response.First(r => r.Key.Equals(partName));
                    devicePartName = partNameKeyValuePair.Value;
                }

                return devicePartName;
            }
            catch (CommandException cex)
            {
                Log.Error(cex, cex.ServerMessage);
                return devicePartName;
            }
            catch (Exception ex)
            {
                Log.Error(ex,ex.Message);
                return devicePartName;
            }
            finally
            {
                Log.Trace("Entered GetDevicePartName");
            }
        }
        /// <summary>
        /// Returns the catalogue number itself when no unit or unit group on the network has
        /// exactly that name, otherwise that number with the lowest free " (n)" suffix. If the unit
        /// query yields null, the catalogue number is returned unchecked. A CommandException also
        /// falls back to it, while other exceptions propagate.
        /// </summary>
        public async Task<string> GetUniqueDeviceName(string CatalogueNumber, int networkaddress)
        {
            Log.Trace("Entered GetDevicePartName");
            string uniquedeviceName = CatalogueNumber;
            bool isdevicenameunique = true;
            // With catalogue number X the pattern becomes "X ({0})", and string.Format later fills
            // in the chosen number.
            string numberPattern = " ({0})";
            try
            {
                CheckCGateConnection();
                string projectName = this.projectservice.CurrentProject.Name;

                IDictionary<string, string> response =
                   await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[address={networkaddress}]/Unit/DeviceName");
                if (response != null)
                {
                    // Unit-group names are collected by the same rules as unit names, so a group
                    // called X also blocks the bare name X.
                    IDictionary<string, string> unitgroupsresponse = await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[address={networkaddress}]/UnitsGroup/DeviceName");
                    List<string> devicenames = new List<string>();

                    if (unitgroupsresponse != null)
                    {
                        Dictionary<string, string> ugdevicenameDict = new Dictionary<string, string>(unitgroupsresponse);

                        foreach (KeyValuePair<string, string> res in ugdevicenameDict)
                        {
                            // StartsWith keeps suffixed names such as "X (2)" as input for the
                            // numbering, while only the equality test decides whether the bare
                            // name is taken.
                            if (res.Value.StartsWith(CatalogueNumber))
                                devicenames.Add(res.Value);
                            if (res.Value == CatalogueNumber)
                                isdevicenameunique = false;
                        }
                    }

                    Dictionary<string, string> devicenameDict = new Dictionary<string, string>(response);

                    foreach (KeyValuePair<string, string> res in devicenameDict)
                    {
                        if (res.Value.StartsWith(CatalogueNumber))
                            devicenames.Add(res.Value);
                        if (res.Value == CatalogueNumber)
                            isdevicenameunique = false;
                    }

                    // Example: names "X (1)" and "X (2)" with no plain "X" leave the flag true, so
                    // plain "X" is returned even though numbered names exist.
                    if (isdevicenameunique)
                        return uniquedeviceName;

                    if (!isdevicenameunique)
                    {
                        uniquedeviceName = GetNextAvailableDeviceName(devicenames, CatalogueNumber + numberPattern);
                    }
                }
                return uniquedeviceName;
            }
            catch (CommandException)
            {
                return uniquedeviceName;
            }
            finally
            {
                Log.Trace("Entered GetDevicePartName");
            }
        }

        /// <summary>
        /// Naming variant that treats every name in existinguniquedevice as already taken; the list
        /// must not be null, because it is read before any query and only CommandException is
        /// caught. It returns the bare catalogue number whenever no collected name equals it
        /// exactly. Otherwise it returns the next free suffix from the three-argument
        /// GetNextAvailableDeviceName.
        /// </summary>
        public async Task<string> GetUniqueDeviceName(string CatalogueNumber, int networkaddress, List<string> existinguniquedevice)
        {
            Log.Trace("Entered GetUniqueDeviceName");

            string uniquedevicenames = CatalogueNumber;
            bool isdevicenameunique = true;
            string numberPattern = " ({0})";

            try
            {
                CheckCGateConnection();
                string projectName = this.projectservice.CurrentProject.Name;

                List<string> devicenames = new List<string>();

                if(existinguniquedevice.Count > 0)
                {
                    devicenames.AddRange(existinguniquedevice);
                    isdevicenameunique = false;
                }

                IDictionary<string, string> response =
                   await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[address={networkaddress}]/Unit/DeviceName");
                if (response != null)
                {
                    IDictionary<string, string> unitgroupsresponse = await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[address={networkaddress}]/UnitsGroup/DeviceName");

                    // Unit groups are consulted only for catalogue numbers listed in
                    // DeviceConstants.NACDevices, compared case-insensitively; for any other
                    // number only unit names count.
                    if (unitgroupsresponse != null && DeviceConstants.NACDevices.Contains(CatalogueNumber, StringComparer.OrdinalIgnoreCase))
                    {
                        Dictionary<string, string> ugdevicenameDict = new Dictionary<string, string>(unitgroupsresponse);

                        foreach (KeyValuePair<string, string> res in ugdevicenameDict)
                        {
                            if (res.Value.StartsWith(CatalogueNumber))
                                devicenames.Add(res.Value);
                            if (res.Value == CatalogueNumber)
                                isdevicenameunique = false;
                        }
                    }
                    Dictionary<string, string> devicenameDict = new Dictionary<string, string>(response);

                    foreach (KeyValuePair<string, string> res in devicenameDict)
                    {
                        // Unlike the two-argument overload, any unit name that starts with the
                        // catalogue number clears the flag, not just an exact match.
                        if (res.Value.StartsWith(CatalogueNumber))
                        {
                            isdevicenameunique = false;
                            devicenames.Add(res.Value);
                        }
                            
                    }

                    // The exact-name test on the whole collected list decides the result. Every
                    // path that can put the bare name into the list has already cleared the flag,
                    // so the suffix search below runs whenever this test fails.
                    if (!devicenames.Contains(CatalogueNumber))
                        return uniquedevicenames;

                    if (!isdevicenameunique)
                    {
                        uniquedevicenames = GetNextAvailableDeviceName(devicenames, CatalogueNumber, CatalogueNumber + numberPattern);
                    }
                }
                return uniquedevicenames;
            }
            catch (CommandException)
            {
                return uniquedevicenames;
            }
            finally
            {
                Log.Trace("Entered GetUniqueDeviceName");
            }
        }

        /// <summary>
        /// Returns numberofdevicenames names for new devices of one catalogue number, checking unit
        /// names only, never unit groups. Each chosen name is added to devicenames before the next
        /// pass, so later passes see earlier picks. A null unit query returns the single
        /// placeholder "NEWUNIT", whatever count was asked for. A count of zero or less gives an
        /// empty list, and a CommandException returns the names chosen so far.
        /// </summary>
        public async Task<List<string>> GetUniqueDeviceNameForAddMultiple(string CatalogueNumber, int networkaddress, int numberofdevicenames)
        {
            List<string> uniquedevicenames = new List<string>();
            string numberPattern = " ({0})";
            try
            {
                CheckCGateConnection();
                string projectName = this.projectservice.CurrentProject.Name;

                List<string> devicenames = new List<string>();

               
                IDictionary<string, string> response =
                   await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[address={networkaddress}]/Unit/DeviceName");
                if (response == null)
                {
                    uniquedevicenames.Add("NEWUNIT");
                    return uniquedevicenames;
                }
                Dictionary<string, string> devicenameDict = new Dictionary<string, string>(response);

                foreach (KeyValuePair<string, string> res in devicenameDict)
                {
                    if (res.Value.StartsWith(CatalogueNumber))
                    {
                        devicenames.Add(res.Value);
                    }
                }

                // Example: units "X" and "X (1)" exist and two names are asked for. The first pass
                // finds X taken and gets "X (2)", which is added to the list, so the second pass
                // gets "X (3)".
                for (int i = 0; i < numberofdevicenames; i++)
                {
                    if(!devicenames.Contains(CatalogueNumber))
                    {
                        devicenames.Add(CatalogueNumber);
                        uniquedevicenames.Add(CatalogueNumber);
                    }
                    else
                    {
                        var nextavailabledevicename = GetNextAvailableDeviceName(devicenames, CatalogueNumber, CatalogueNumber + numberPattern);
                        uniquedevicenames.Add(nextavailabledevicename);
                        devicenames.Add(nextavailabledevicename);
                    }
                }

                return uniquedevicenames;
            }
            catch (CommandException)
            {
                return uniquedevicenames;
            }
        }

        /// <summary>
        /// Returns the raw reply of DeviceName entries for the units on the network. It returns
        /// null for network address 0 or on any exception, so callers must handle null.
        /// </summary>
        public async Task<IDictionary<string,string>> GetAllDevices(int networkaddress)
        {
            try
            {
                if (networkaddress != 0)
                {
                    CheckCGateConnection();
                    string projectName = this.projectservice.CurrentProject.Name;

                    IDictionary<string, string> response =
                       await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[address={networkaddress}]/Unit/DeviceName");

                    return response;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Picks the lowest positive number not yet used as a " (n)" suffix and formats it into
        /// pattern. A name counts only if it has exactly one '(' and one ')' and a
        /// whitespace-separated token wrapped in them, so "X(1)" without a space is ignored. The
        /// inner text goes through Convert.ToInt32, so a token such as "(A)" throws and the method
        /// returns an empty string.
        /// </summary>
        private static string GetNextAvailableDeviceName(List<string> devicenames,  string pattern)
        {
            List<int> _intnumberinUse = new List<int>();
            string _strnextnumber = string.Empty;

            try
            {
                foreach (string _strnumberinUse in devicenames)
                {
                    if (_strnumberinUse.Count(x => x == '(') == 1 && _strnumberinUse.Count(x => x == ')') == 1)
                    {

                        string _strusingnumber = _strnumberinUse.Split().Where(x => x.StartsWith("(") && x.EndsWith(")")).Select(x => x.Replace("(", string.Empty).Replace(")", string.Empty)).FirstOrDefault();

                        if(!string.IsNullOrEmpty(_strusingnumber))
                            _intnumberinUse.Add(Convert.ToInt32(_strusingnumber));
                    }
                }

                // Sorting lets LastOrDefault below return the largest number in use.
                _intnumberinUse = _intnumberinUse.OrderBy(x => x).ToList();
                // Example: used numbers [1, 3] give Range {1, 2}; removing the used ones leaves 2,
                // so the result is "X (2)". Used [1, 2] leave nothing, FirstOrDefault is then 0,
                // and the else branch takes the largest plus one, "X (3)". An empty list gives "X
                // (1)".
                var _arrayavailablenumber = Enumerable.Range(1, _intnumberinUse.Count).Except(_intnumberinUse);

                if (_arrayavailablenumber.FirstOrDefault() != 0 && _arrayavailablenumber != null)
                    _strnextnumber = string.Format(pattern, _arrayavailablenumber.FirstOrDefault());
                else
                    _strnextnumber = string.Format(pattern, _intnumberinUse.LastOrDefault()+1);

            }
            catch (Exception)
            {
                return _strnextnumber;
            }

            return _strnextnumber;

        }

        /// <summary>
        /// Same suffix search as the two-argument overload, but only names containing
        /// Cataloguenumber anywhere contribute numbers, so suffixes on names of other catalogue
        /// numbers in the list are ignored.
        /// </summary>
        private static string GetNextAvailableDeviceName(List<string> devicenames,string Cataloguenumber, string pattern)
        {
            List<int> _intnumberinUse = new List<int>();
            string _strnextnumber = string.Empty;

            try
            {
                foreach (string _strnumberinUse in devicenames)
                {
                    if(_strnumberinUse.Contains(Cataloguenumber))
                    {
                        if (_strnumberinUse.Count(x => x == '(') == 1 && _strnumberinUse.Count(x => x == ')') == 1)
                        {

                            string _strusingnumber = _strnumberinUse.Split().Where(x => x.StartsWith("(") && x.EndsWith(")")).Select(x => x.Replace("(", string.Empty).Replace(")", string.Empty)).FirstOrDefault();

                            if (!string.IsNullOrEmpty(_strusingnumber))
                                _intnumberinUse.Add(Convert.ToInt32(_strusingnumber));
                        }
                    }
                  
                }

                _intnumberinUse = _intnumberinUse.OrderBy(x => x).ToList();
                var _arrayavailablenumber = Enumerable.Range(1, _intnumberinUse.Count).Except(_intnumberinUse);

                if (_arrayavailablenumber.FirstOrDefault() != 0 && _arrayavailablenumber != null)
                    _strnextnumber = string.Format(pattern, _arrayavailablenumber.FirstOrDefault());
                else
                    _strnextnumber = string.Format(pattern, _intnumberinUse.OrderBy(x => x).LastOrDefault() + 1);

            }
            catch (Exception)
            {
                return _strnextnumber;
            }

            return _strnextnumber;

        }

        /// <summary>
        /// Fixed channel counts per unit type; 0 marks a type that
        /// TryAddDefaultChannelNameForNccDevice skips.
        /// </summary>
        private int GetChannelCountsInDevice(string unittype)
        {
            switch (unittype)
            {
                case "DIMDD4":
                    return 4;
                case "DIMDD8":
                    return 8;
                case "RELDN16A":
                    return DeviceConstants.RELDN16AChannelCount;
                case "RELDN8A":
                    return DeviceConstants.RELDN8AChannelCount;
                case "RELDN4A":
                    return DeviceConstants.RELDN4AChannelCount;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads every attribute of one unit's project database record. It opens a database PP
        /// session, loads the unit's record into that session by path, and fetches "*". The await
        /// using disposes the session when the method ends, even when a command throws, and no
        /// exception is caught here.
        /// </summary>
        public async Task<IDictionary<string, string>> GetProjectDevicePPAttributes(int unitaddress,int networkaddress, string projectname)
        {
            await using IPPSession session = await CGate.StartDatabasePPSession(projectname, networkaddress, unitaddress);

            string loadaddress = $"/db/Project/Network[Address={networkaddress}]/Unit[Address={unitaddress}]";
            await this.CGate.SendPPLoadCommand(session.SessionName, loadaddress);

            var ppResponse = await this.CGate.SendPPGetCommandAsync(session.SessionName, "*");

            return ppResponse;
        }

        /// <summary>
        /// Reads the OID of one unit from the project database. A null or empty reply gives an
        /// empty string, and more than one entry throws MultipleResponseRecievedException. A
        /// CommandException is logged and also gives an empty string.
        /// </summary>
        public async Task<string> GetDeviceOidAsync(int networkAddress, int unitAddress)
        {
            Log.Trace("Entered GetDeviceOidAsync");
            string oid = string.Empty;
            try
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                IDictionary<string, string> response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkAddress}]/Unit[Address={unitAddress}]/OID");
                if (response == null || !response.Any())
                    return oid;
                if (response.Count != 1)
                    throw new MultipleResponseRecievedException(unitAddress.ToString());

                oid = response.FirstOrDefault().Value;

                return oid;
            }
            catch (CommandException ex)
            {
                Log.Error<CommandException>(ex);
                return oid;
            }
            finally
            {
                Log.Trace("Exited GetDeviceOidAsync");
            }
        }

        /// <summary>
        /// Adds default output channels to devices on the network that qualify. A device qualifies
        /// if it has no output channel yet, gets a nonzero count from GetChannelCountsInDevice, and
        /// has a registered group agent that supports custom properties. The project is saved once
        /// after the loop, only if some device got channels. Any exception is logged and swallowed,
        /// so a failure part way through leaves earlier additions without that save.
        /// </summary>
        public async Task TryAddDefaultChannelNameForNccDevice(int networkAddress)
        {
            try
            {
                IEnumerable<DeviceSummary> availableDevices = await GetDevicesAsync(networkAddress);

                bool isNccDeviceUpgraded = false;

                foreach (DeviceSummary device in availableDevices)
                {
                    // Devices that already report an output channel are left alone.
                    if (device.HasOutputChannel)
                        continue;

                    int channelcount = GetChannelCountsInDevice(device.UnitType);

                    if (channelcount == 0)
                        continue;

                    IDinRailOutputGroupAgent? agent = DeviceRegistry.GetGroupAgents(device.UnitType);

                    if (agent == null)
                        continue;

                    if (agent is not ICustomPropertiesSupportAgent customPropertiesSupport)
                        continue;

                    // Channel numbers start at 1, so a DIMDD4 gets records 1 to 4 named "Channel
                    // 1" to "Channel 4".
                    for (int i = 1; i <= channelcount; i++)
                    {
                        await CGate.SendDBAddSafeCommandAsync($"//{projectservice.CurrentProject.Name}/Project/Network[address={networkAddress}]/Unit[Address={device.Address}]", "OutputChannel", $"{i}", $"Channel {i}");
                    }

                    isNccDeviceUpgraded = true;
                }

                if (isNccDeviceUpgraded)
                {
                    await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);
                }
            }
            catch (CommandException cex)
            {
                Log.Error(cex, $"Exception Code: { cex.ServerCode.ToString()} with Message: { cex.ServerMessage}");
                return;
            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
                return;
            }
        }

        /// <summary>
        /// Ties the DALI device at lineShortAddress on live line linenumber to the project channel
        /// deviceIndex/channelIndex whose object ID is projectObjectId. The
        /// ReconcileMovesShortAddress setting picks the strategy: either the project channel takes
        /// the live short address, or the live device is swapped or readdressed to the project's
        /// address. ReconcileException is rethrown unchanged, and CommandException is rethrown as a
        /// new CommandException. Other exceptions pass through unlogged.
        /// </summary>
        public async Task ReconcileDaliDevice(int networkaddress, int deviceaddress, string projectname, int deviceIndex, int channelIndex, int linenumber, int lineShortAddress, int projectObjectId, bool saveOnSuccess = true)
        {
            Log.Trace("Entered ReconcileDaliDevice");
            try
            {
                CheckCGateConnection();
                // Short addresses are keys of the short-address-to-OID map in string form, so this
                // is the live address's map key.
                string lineShortAddressKey = $"{lineShortAddress}";

                if (lineShortAddress < 0)
                {
                    throw new ArgumentOutOfRangeException("lineShortAddress");
                }

                int lineIndex = linenumber + 1;

                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                // pre-reconcile safeguards
                {
                    // These three checks and the feature check below all run before this method's
                    // first write. A refusal stops the reconcile with nothing yet changed by this
                    // method.
                    bool reconciled = await CheckAlreadyReconciledDaliDeviceForShortAddress(sessionId, lineIndex, lineShortAddress);
                    if (reconciled)
                    {
                        throw new ReconcileException(Error_Dali_Reconcile_CantOverrideMapping);
                    }
                }

                {
                    bool reconciled = await CheckAlreadyReconciledDaliDeviceForOid(sessionId, lineIndex, projectObjectId);
                    if (reconciled)
                    {
                        throw new ReconcileException(Error_Dali_Reconcile_CantOverrideMapping);
                    }
                }

                {
                    bool isConflicting = await CheckIsConflictingNetworkDaliDeviceAtShortAddress(sessionId, lineIndex, lineShortAddress);
                    if (isConflicting)
                    {
                        throw new ReconcileException(Error_Dali_Reconcile_UnableToSwapConflicting);
                    }
                }

                bool validSubset = await CGate.SendDaliFuncSupportsAllChannelFeatures(sessionId, lineIndex, deviceIndex, channelIndex, lineShortAddress);

                if (!validSubset)
                {
                    throw new ReconcileException(Error_Dali_Reconcile_NotValidSubset);
                }

                // match
                var (saToOidMapObj, saToOidMap) = await GetDaliProjectShortAddressToOidMapAsync(sessionId, lineIndex);
                // A null settingsservice or Settings falls back to false, the strategy that moves
                // the live device rather than the project short address.
                bool reconcilesMovesProjectShortAddress = this.settingsservice?.Settings?.DaliSettings.ReconcileMovesShortAddress ?? false;

                bool conflictDetected;
                int finalTargetShortAddress;

                if (reconcilesMovesProjectShortAddress)
                {
                    // Example: if live address 5 is already mapped to another OID, that is a
                    // conflict; if it maps to projectObjectId itself or is unmapped, there is
                    // none. In this strategy the target is always the live address.
                    conflictDetected = saToOidMap.TryGetValue(lineShortAddressKey, out int mappedOid) && (mappedOid != projectObjectId);
                    finalTargetShortAddress = lineShortAddress;
                }
                else
                {
                    int projectShortAddress = await GetAssignedShortAddressForDaliProjectDevice(sessionId, lineIndex, deviceIndex, channelIndex);
                    // Both -1 and 255 mean the project channel has no short address, so there is
                    // no address to move the live device to.
                    if (projectShortAddress == -1 || projectShortAddress == 255)
                    {
                        throw new ReconcileException(Error_Dali_Reconcile_CantReconcileUnassignedProjectShortAddress);
                    }

                    // Example: a live device at 5 and a project channel at 7 conflict, and the
                    // target becomes 7, so the live device must move.
                    conflictDetected = lineShortAddress != projectShortAddress;
                    finalTargetShortAddress = projectShortAddress;
                }

                if (conflictDetected)
                {
                    Log.Info($"{nameof(ReconcileDaliDevice)} conflict detected for strategy reconcileMovesProjectSA = {reconcilesMovesProjectShortAddress}");

                    if (reconcilesMovesProjectShortAddress)
                    {
                        // The other project object mapped to this address loses its map entry. Any
                        // project channel carrying that OID has its shortAddress set to -1,
                        // leaving it unassigned so it no longer claims the address.
                        if (saToOidMap.TryGetValue(lineShortAddressKey, out int unassignedOid))
                        {   
                            saToOidMap.Remove(lineShortAddressKey);
                            string relocatePathCount = $"count(/catalog/line[{lineIndex}]/device[*]/channels[@daliOid={unassignedOid}]) > 0";
                            // The count() expression replies with boolean text, hence bool.Parse.
                            // Any other reply throws FormatException, which neither catch below
                            // handles.
                            bool relocateFound = bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, relocatePathCount));
                            if (relocateFound)
                            {
                                string relocatePath = $"/catalog/line[{lineIndex}]/device[*]/channels[@daliOid={unassignedOid}]/shortAddress";
                                await CGate.SendDaliSetCommandAsync(sessionId, relocatePath, $"-1");
                            }
                        }
                    }
                    else
                    {
                        // The conflict check is repeated for the project address because the
                        // earlier one only covered the live address.
                        bool isConflicting = await CheckIsConflictingNetworkDaliDeviceAtShortAddress(sessionId, lineIndex, finalTargetShortAddress);
                        if (isConflicting)
                        {
                            throw new ReconcileException(Error_Dali_Reconcile_UnableToSwapConflicting);
                        }

                        // An occupied target needs the two devices swapped, which is refused when
                        // the line is full; a free target only needs the live device readdressed.
                        // Example: with the live device at 5 and target 7, addresses 5 and 7 are
                        // swapped if 7 is used, otherwise 5 is readdressed to 7.
                        bool isSaUsed = await CheckAlreadyExistsNetworkDaliDeviceAtShortAddress(sessionId, lineIndex, finalTargetShortAddress);
                        if (isSaUsed)
                        {
                            bool isLineFull = await CheckDaliNetworkLineFull(sessionId, lineIndex);
                            if (isLineFull)
                            {
                                throw new ReconcileException(Error_Dali_Reconcile_UnableToSwap);
                            }

                            Log.Info($"{nameof(ReconcileDaliDevice)} swapping {lineShortAddress} <==> {finalTargetShortAddress}");
                            try
                            {
                                await this.SwapTwoDaliNetworkDeviceAsync(networkaddress, deviceaddress, linenumber, lineShortAddress, finalTargetShortAddress);
                            }
                            catch (CommandException ce)
                            {
                                Log.Error<CommandException>(ce);
                                // Swap and readdress failures become ReconcileExceptions here, so
                                // the outer CommandException handler never wraps them.
                                throw new ReconcileException(Error_Dali_Reconcile_FailedSwap, ce);
                            }
                        }
                        else
                        {
                            Log.Info($"{nameof(ReconcileDaliDevice)} readdressing {lineShortAddress} => {finalTargetShortAddress}");
                            try
                            {
                                await this.ReaddressOneDaliNetworkDeviceAsync(networkaddress, deviceaddress, linenumber, lineShortAddress, finalTargetShortAddress);
                            }
                            catch (CommandException ce)
                            {
                                Log.Error<CommandException>(ce);
                                throw new ReconcileException(Error_Dali_Reconcile_FailedReaddress, ce);
                            }
                        }
                    }
                }

                if (reconcilesMovesProjectShortAddress)
                {
                    // With this strategy the project channel takes the live short address, written
                    // as its string key.
                    string saPath = $"/catalog/line[{lineIndex}]/device[{deviceIndex}]/channels[{channelIndex}]/shortAddress";
                    await CGate.SendDaliSetCommandAsync(sessionId, saPath, lineShortAddressKey);
                }

                // Keys are copied to a list before removal because a Dictionary cannot be changed
                // while it is being enumerated. The next line then maps the OID under the target
                // address, so the map ends with one entry for this OID.
                saToOidMap
                    .Where(x => x.Value == projectObjectId)
                    .Select(x => x.Key)
                    .ToList()
                    .ForEach(k => saToOidMap.Remove(k));

                saToOidMap[$"{finalTargetShortAddress}"] = projectObjectId;

                // The map is written back before the scan, and any throw from here on skips the
                // save at the end.
                await SetDaliShortAddressToOidMapAsync(sessionId, lineIndex, saToOidMapObj);

                // Only the target address is scanned, and success is judged from the live network
                // record looked up right after.
                await livenetworkservice.StartDaliNetworkRetrieveReconcileScan(networkaddress, deviceaddress, linenumber, finalTargetShortAddress);

                var daliNetwork = livenetworkservice.LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);
                // A missing network, a non-empty error message or an Error scan status each count
                // as a failed scan.
                bool targetedScanFailed = daliNetwork == null || !String.IsNullOrEmpty(daliNetwork.ErrorMessage) || daliNetwork.ScanStatus == NetworkScanStatus.Error;
                if (targetedScanFailed)
                {
                    throw new ReconcileException(Error_Dali_Reconcile_FailedTargetReconcileScan);
                }

                // Extraction of the reconciled device sits between two reconciled-check calls, the
                // first passing false and the second true.
                await CGate.SendDaliFuncCheckReconciledCommandAsync(sessionId, lineIndex, deviceIndex, channelIndex, false);
                await this.ExtractCascadeReconciledDeviceAsync(sessionId, lineIndex, deviceIndex, channelIndex, finalTargetShortAddress);
                await CGate.SendDaliFuncCheckReconciledCommandAsync(sessionId, lineIndex, deviceIndex, channelIndex, true);

                if (saveOnSuccess)
                {
                    // With saveOnSuccess false the session is not saved here, and saving is left
                    // to the caller.
                    await CGate.TrySendSaveDaliSession(projectname, networkaddress, deviceaddress);
                }
            }
            catch (ReconcileException re)
            {
                Log.Error<ReconcileException>(re);
                throw;
            }
            catch (CommandException ex)
            {
                Log.Error<CommandException>(ex);
                // The replacement exception keeps the server code and message and carries
                // Error_Dali_Reconcile in place of the original exception.
                throw new CommandException(Error_Dali_Reconcile, ex.ServerCode, ex.ServerMessage);
            }
            finally
            {
                Log.Trace("Exited ReconcileDaliDevice");
            }
        }
    }
}
