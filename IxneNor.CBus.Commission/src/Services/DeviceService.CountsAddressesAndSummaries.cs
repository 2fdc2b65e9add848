/*
 * Reads a C-Gate project database and DALI gateway sessions through the CGate member for one
 * network, and turns the replies into counts, free address lists, name sets and summary objects;
 * it also writes a few unit settings back. Most methods first call CheckCGateConnection and read
 * the current project name from projectservice. They then build either a database path such as
 * //project/Project/Network[address=n]/Unit/... or a DALI session name plus a catalog XPath. Array
 * replies come back as (path, value) pairs. The summary builders match each path against one of
 * the Regex* patterns to get the unit index and property name, then fill fields by that name.
 * Power-supply writes go either straight to the live unit or into the database followed by a
 * project save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Services
{
    public partial class DeviceService : BaseDataService, IDeviceService
    {
        /// <summary>
        /// Counts the devices on one line of a DALI gateway by sending an XPath count() through a
        /// DALI session and parsing the numeric reply.
        /// </summary>
        public async Task<int> GetTotalDaliDevicesCount(int networkaddress, int deviceaddress, int linenumber)
        {
            CheckCGateConnection();
            string projectname = projectservice.CurrentProject.Name;
            string sessionid = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);
            // linenumber is zero-based but XPath positions start at 1, so the value is shifted by
            // one; for example linenumber 2 gives count(/catalog/line[3]/device[*]/OID).
            string path = $"count(/catalog/line[{linenumber + 1}]/device[*]/OID)";
            string response = await CGate.SendDaliGetCommandAsync(sessionid, path, CommandPriority.Priority_10);

            // The reply is parsed as a double in the invariant culture, so decimal, exponent and
            // thousands-separated forms are accepted the same way on every machine, for example
            // "1,024" gives 1024. The result is truncated to an int.
            if (Double.TryParse(response, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result))
            {
                return (int)result;
            }
            // A reply that does not parse, including an empty one, raises a plain Exception rather
            // than returning a default count.
            throw new Exception("Invalid Response");
        }

        /// <summary>
        /// Re-reads the network's unit address list until isDeviceAdditionCompleted is true and
        /// returns the count from the last read. If the flag is already true on entry, no query
        /// runs and 0 is returned.
        /// </summary>
        public async Task<int> GetTotalDevicesCountAfterAdd(int networkaddress)
        {
            int deviceCount = 0;
            // Nothing in the loop changes the flag, so the loop ends only when other code sets it.
            // Each pass checks the connection again and queries again.
            while (!isDeviceAdditionCompleted)
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit/Address");
                // Each returned Unit/Address entry counts as one unit.
                deviceCount = response.Count();
            }
            return deviceCount;
        }

        /// <summary>
        /// Returns the lowest unit address from 0 to 254 that is absent from the network's
        /// Unit/Address values, or -1 when all 255 are in use.
        /// </summary>
        public async Task<int> NextAvailableUnitAddress(int networkaddress)
        {
            Log.Trace("Entered NextAvailableUnitAddress");
            try
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit/Address");
                for(int address =0; address<255; address++)
                {
                    // The match is a string comparison with int.ToString output, so a stored value
                    // counts as taken only in plain decimal form: "7" matches address 7 but "07"
                    // would not. The whole reply is scanned again for each candidate.
                    if(!response.Any(x => x.Value == address.ToString()))
                    {
                        return address;
                    }
                }
                return -1;
            }
            finally { Log.Trace("Exited NextAvailableUnitAddress"); }
        }

        /// <summary>
        /// Runs the same search as NextAvailableUnitAddress over the Unit/GroupNumber values
        /// instead, giving the lowest group number from 0 to 254 that no unit uses, or -1 if none
        /// is free.
        /// </summary>
        public async Task<int> NextAvailableUnitGroupAddress(int networkaddress)
        {
            Log.Trace("Entered NextAvailableUnitAddress");
            try
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit/GroupNumber");
                for (int address = 0; address < 255; address++)
                {
                    if (!response.Any(x => x.Value == address.ToString()))
                    {
                        return address;
                    }
                }
                return -1;
            }
            finally { Log.Trace("Exited NextAvailableUnitAddress"); }
        }
        /// <summary>
        /// Gets the list of available unit address.
        /// </summary>
        /// <param name="networkaddress">The networkaddress.</param>
        /// <returns>List{System.Int32}.</returns>
        public async Task<List<int>> GetListofAvailableUnitAddress(int networkaddress)
        {
            // Collects every free unit address from 0 to 254 instead of stopping at the first. It
            // uses the same string comparison as NextAvailableUnitAddress.
            Log.Trace("Entered GetListofAvailableUnitAddress");
            var availableUnits = new List<int>();
            try
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit/Address");
                // The list ends up empty when all 255 addresses are used, and holds all 255 when
                // the reply is empty.
                for (int address = 0; address < 255; address++)
                {
                    if (!response.Any(x => x.Value == address.ToString()))
                    {
                        availableUnits.Add(address);
                    }
                }
                return availableUnits;
            }
            finally { Log.Trace("Exited GetListofAvailableUnitAddress"); }
        }

        /// <summary>
        /// Gets the list of available short address.
        /// </summary>
        /// <param name="networkaddress">The networkaddress.</param>
        /// <param name="deviceaddress">The deviceaddress.</param>
        /// <param name="linenumber">The linenumber.</param>
        /// <returns>List{System.Int32}.</returns>
        public async Task<List<int>> GetListofAvailableShortAddress(int networkaddress, int deviceaddress, int linenumber)
        {
            // Lists the DALI short addresses from 0 to 63 that no channel on the given gateway
            // line uses, matching the 64 short addresses of the DALI standard.
            Log.Trace("Entered GetListofAvailableShortAddress");
            var availableShortAddresses = new List<int>();
            try
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                string sessionid = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);
                // The wildcards gather the shortAddress of every channel of every device on the
                // one line, with linenumber shifted to XPath's 1-based position.
                string path = $"/catalog/line[{linenumber + 1}]/device[*]/channels[*]/shortAddress";
                var response = await CGate.SendDaliMultiGetCommandAsync(sessionid, path, CommandPriority.Priority_10);
                for (int address = 0; address < 64; address++)
                {
                    // This reply is a sequence of plain strings, so each value is compared with
                    // the decimal text of the candidate.
                    if (!response.Any(x => x == address.ToString()))
                    {
                        availableShortAddresses.Add(address);
                    }
                }
                return availableShortAddresses;
            }
            finally { Log.Trace("Exited GetListofAvailableShortAddress"); }
        }

        /// <summary>
        /// Shared helper for the name-set queries. It builds the DALI session name from the current
        /// project and passes the path to CGate.TryMultiGetJsonStringSet; it does not check the
        /// connection first.
        /// </summary>
        private async Task<ISet<string>> TryMultiGetJsonStringSet(int networkaddress, int deviceaddress, string path)
        {
            string projectname = projectservice.CurrentProject.Name;
            var sessionid = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);
            return await CGate.TryMultiGetJsonStringSet(sessionid, path);
        }

        public async Task<ISet<string>> TryGetAllChannelNames(int networkaddress, int deviceaddress)
        {
            Log.Trace("Entered TryGetAllChannelNames");
            // Covers all lines, devices and channels. The predicate keeps only names whose value
            // is non-empty, and returning a set means repeated names appear once.
            return await TryMultiGetJsonStringSet(networkaddress, deviceaddress, @"/catalog/line[*]/device[*]/channels[*]/dbParams/PARAM_COMMON_NAME[string-length(@value) > 0]/value");
        }

        public async Task<ISet<string>> TryGetAllDeviceNames(int networkaddress, int deviceaddress)
        {
            Log.Trace("Entered TryGetAllDeviceNames");
            // Same query as the channel names, but one level up, on the device's own
            // PARAM_COMMON_NAME.
            return await TryMultiGetJsonStringSet(networkaddress, deviceaddress, @"/catalog/line[*]/device[*]/dbParams/PARAM_COMMON_NAME[string-length(@value) > 0]/value");
        }

        /// <summary>
        /// Gets the list of available object identifier.
        /// </summary>
        /// <param name="networkaddress">The networkaddress.</param>
        /// <param name="deviceaddress">The deviceaddress.</param>
        /// <param name="linenumber">The linenumber.</param>
        /// <returns>List{System.Int32}.</returns>
        public async Task<List<int>> GetListofAvailableObjectId(int networkaddress, int deviceaddress, int linenumber)
        {
            // Lists the numbers from 0 to 63 that no channel on the given line uses as its
            // daliOid. It uses the same 1-based line shift and string comparison as the
            // short-address list.
            Log.Trace("Entered GetListofAvailableObjectId");
            var availableObjectIds = new List<int>();
            try
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                string sessionid = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);
                string path = $"/catalog/line[{linenumber + 1}]/device[*]/channels[*]/daliOid"; 
                var response = await CGate.SendDaliMultiGetCommandAsync(sessionid, path, CommandPriority.Priority_10);
                for (int address = 0; address < 64; address++)
                {
                    if (!response.Any(x => x == address.ToString()))
                    {
                        availableObjectIds.Add(address);
                    }
                }
                return availableObjectIds;
            }
            finally { Log.Trace("Exited GetListofAvailableObjectId"); }
        }



        /// <summary>
        /// Collects the device IDs in use on a network from two sources: the DeviceID PP values in
        /// the project database, and the list returned by the DALI gateway device-ID command.
        /// </summary>
        public async Task<IEnumerable<int>> GetAllDevicesIDAsync(int networkaddress)
        {
            var useddeviceids = new List<int>();
            var projectname = projectservice.CurrentProject.Name;

            try
            {

                CheckCGateConnection();
                // Each stored DeviceID value is converted with base 16 before being added.
                var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit/PP[Name=DeviceID]/Value");
                // A null or empty reply adds nothing and the gateway list is still requested.
                if (response != null && response.Any())
                {
                    foreach (var device in response)
                    {
                        useddeviceids.Add(DataHelper.ConvertToInteger(device.Value, 16));
                    }
                }

                // A null gateway list is skipped. IDs found in both sources are not merged, so the
                // result can hold duplicates.
                var cdgList = await CGate.TrySendDaliGatewayDeviceIdListCommandAsync(networkaddress, "//" + projectname, CommandPriority.Priority_10);
                if (cdgList != null)
                {
                    useddeviceids.AddRange(cdgList);
                }

            }catch (CommandException ex)
            {
                // A server code of 401 is absorbed and the IDs gathered so far are returned; if
                // the first query fails this way, the result is empty. Any other CommandException
                // propagates.
                if (ex.ServerCode != 401) throw;                
            }
            return useddeviceids;
        }

        /// <summary>
        /// Builds a NacDeviceGroupSummary for the UnitsGroup with the given group number. One pass
        /// fills the fixed fields by property name, then a second query gathers its custom
        /// properties.
        /// </summary>
        public async Task<NacDeviceGroupSummary> GetNACIPLayerAsync(int networkaddress, string groupAddress)
        {
            NacDeviceGroupSummary nacDeviceGroupSummary = new NacDeviceGroupSummary();
            CheckCGateConnection();
            string projectname = projectservice.CurrentProject.Name;
            var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/UnitsGroup[GroupNumber={groupAddress}]");
            // If the group has no entries, a blank summary is returned and the custom-property
            // query is not sent.
            if (!response.Any()) return nacDeviceGroupSummary;

            foreach (var (path, val) in response)
            {
                // Only the first regex match of each path is used, and paths that do not match are
                // skipped.
                var matches = RegexUnitGroupPath.Matches(path);
                var match = matches.FirstOrDefault();
                if (match != null)
                {
                    string propertyname = match.Groups["propertyname"].Value;
                    // Property names not listed here are ignored. If a name occurs more than once,
                    // the last value wins.
                    if (propertyname == "OID")
                    {
                        nacDeviceGroupSummary.OID = val;
                    }
                    else if (propertyname == "TagName")
                    {
                        nacDeviceGroupSummary.TagName = val;
                    }
                    else if (propertyname == "Description")
                    {
                        nacDeviceGroupSummary.Description = val;
                    }
                    else if (propertyname == "Display")
                    {
                        nacDeviceGroupSummary.Display = val;
                    }
                    else if (propertyname == "DeviceName")
                    {
                        nacDeviceGroupSummary.DeviceName = val;
                    }
                    else if (propertyname == "GroupNumber")
                    {
                        nacDeviceGroupSummary.DeviceGroupId = val;
                    }
                }
            }
            var customResponse = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[Address={networkaddress}]/UnitsGroup[GroupNumber={groupAddress}]/CustomProperties/CustomProperty");
            if (customResponse.Any())
            {
                // Custom properties arrive as separate Name and Value rows that share a
                // customindex. The dictionary is keyed by name in the order the names were added.
                Dictionary<string, string> customProperties = new Dictionary<string, string>();
                foreach (var (path, val) in customResponse)
                {
                    var matches = RegexUnitGroupCustomPropertyPath.Matches(path);
                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string propertyname = match.Groups["propertyname"].Value;
                        string customindex = match.Groups["customindex"].Value;
                        // A Name row adds its key with an empty value, and Add throws if the same
                        // name appears twice. A Value row is assigned to the key at position
                        // customindex - 1, so the index is 1-based and a name must be added before
                        // its value; for example a Value row with index 2 fills the second name
                        // added.
                        if (propertyname == "Name")
                            customProperties.Add(val, string.Empty);
                        else if (propertyname == "Value")
                            customProperties[customProperties.ElementAt(Convert.ToInt32(customindex) - 1).Key] = val;
                    }
                }
                // Each name/value pair becomes one CustomProperty, in dictionary order.
                var customAttributes = customProperties.Select(property => new CustomProperty()
                {
                    Name = property.Key,
                    Value = property.Value
                }).ToList();
                nacDeviceGroupSummary.CustomAttributes = customAttributes;
            }

            return nacDeviceGroupSummary;
        }

        /// <summary>
        /// Reads one unit's OID, TagName, UnitName (returned as partname) and DeviceName. The
        /// result is an anonymous object typed as dynamic, so callers reach its members by these
        /// exact names at run time.
        /// </summary>
        private async Task<dynamic> FetchDeviceDetailsForMigration(string catalogueNumber, int networkaddress, int unitaddress)
        {
            CheckCGateConnection();
            string projectname = projectservice.CurrentProject.Name;
            var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit[Address={unitaddress}]");
            if (!response.Any())
            {
                // If the unit has no entries, all four members are empty strings.
                return new { OID = string.Empty, tagname = string.Empty, partname = string.Empty, devicename = string.Empty };
            }
            string OID = string.Empty;
            string tagname = string.Empty;
            string partname = string.Empty;
            string devicename = string.Empty;
            foreach (var (path, val) in response)
            {
                var matches = RegexUnitPath.Matches(path);
                var match = matches.FirstOrDefault();
                if (match != null)
                {
                    string propertyname = match.Groups["propertyname"].Value;
                    if (propertyname == "OID")
                    {
                        OID = val;
                    }
                    else if (propertyname == "TagName")
                    {
                        tagname = val;
                    }
                    else if (propertyname == "UnitName")
                    {
                        partname = val;
                    }
                    else if (propertyname == "DeviceName")
                    {
                        devicename = val;
                        // The scan stops at the first DeviceName row, so any rows after it are not
                        // examined.
                        break;
                    }
                }
            }
            return new { OID, tagname, partname, devicename };
        }

        /// <summary>
        /// Writes UnitName on the object addressed by "!" plus its OID, keeping at most the first 8
        /// characters; for example "KITCHEN-LIGHTS" becomes "KITCHEN-".
        /// </summary>
        private async Task UpdatePartNameForExistingDevice(string OID, string partName)
        {
            if (partName.Length > 8)
                await CGate.SendDBSetCommandAsync($"!{OID}/UnitName", partName.Substring(0, 8));
            else
                await CGate.SendDBSetCommandAsync($"!{OID}/UnitName", partName);
        }

        /// <summary>
        /// Fetches the devices.
        /// </summary>
        /// <param name="networkaddress">The networkaddress.</param>
        /// <returns>IEnumerable{IxneNor.CBus.Models.DeviceSummary}.</returns>
        public async Task<IEnumerable<DeviceSummary>> GetDevicesAsync(int networkaddress)
        {
            // Builds one DeviceSummary per unit on the network from two passes. The first reads
            // the unit properties, and the second reads PP entries to find each unit's application
            // addresses.
            Log.Trace("Entered GetDevicesAsync");
            // Keyed by the unitindex captured from each path, so the many property rows of one
            // unit merge into a single DeviceSummary.
            var devices = new Dictionary<string, DeviceSummary>();
            try
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit");
                foreach (var (path, val) in response)
                {
                    var matches = RegexUnitPath.Matches(path);
                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string unitindex = match.Groups["unitindex"].Value;
                        string propertyname = match.Groups["propertyname"].Value;

                        DeviceSummary device = devices.GetValueOrDefault(unitindex);
                        if (device == null)
                        {
                            device = new DeviceSummary();
                            devices.Add(unitindex, device);
                        }

                        if (propertyname == "Address")
                        {
                            // Convert.ToInt32 throws on a non-numeric address, and the exception
                            // leaves the method.
                            device.Address = Convert.ToInt32(val);
                        }
                        else if (propertyname == "TagName")
                        {
                            device.TagName = val;
                        }
                        else if (propertyname == DeviceService.partName)
                        {
                            // The property name matched here comes from the static
                            // DeviceService.partName field rather than a literal.
                            device.PartName = val;
                        }
						else if (propertyname == "UnitType")
						{
							device.UnitType = val;
						}
						else if (propertyname == "CatalogNumber")
                        {
                            device.CatalogNumber = val;
                        }
                        else if (propertyname == "SerialNumber")
                        {
                            // The stored serial number is converted to its display form before
                            // being kept.
                            device.SerialNumber = SerialNumberUtilities.CGateToDisplay(val);
                        }
                        else if (propertyname == "FirmwareVersion")
                        {
                            device.FirmwareVersion = val;
                        }
                        else if (propertyname == "GroupNumber")
                        {
                            // The literal text "null" is treated as absent and leaves
                            // DeviceGroupId as it was.
                            if(val != null &&  val !="null")
                                device.DeviceGroupId = val;
                        }
                        else if (propertyname == "DeviceName")
                        {
                            // A name stored as the text "null" is shown as NEWUNIT.
                            if (val == "null")
                                device.DeviceName = "NEWUNIT";
                            else
                                device.DeviceName = val;
                        }
                        else if (propertyname.StartsWith("OutputChannel["))
                        {
                            // Any OutputChannel[...] row sets HasOutputChannel from the count
                            // parsed out of the property name; a later row of this kind overwrites
                            // an earlier one.
                            device.HasOutputChannel = DataHelper.GetCountFromPropertyName(propertyname, Log) > 0;
                        }
                    }
                }

                response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit/PP");
                // For each unit, ppapplicationindices holds the index of the PP whose Name is
                // Application, and ppvalues maps PP index to value. Names and values come in
                // separate rows, so they are stored apart and joined after the pass.
                var ppapplicationindices = new Dictionary<string, string>();
                var ppvalues = new Dictionary<string, Dictionary<string,string>>();
                foreach (var (path, val) in response)
                {
                    var matches = RegexUnitPPPath.Matches(path);
                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string unitindex = match.Groups["unitindex"].Value;
                        string ppindex = match.Groups["ppindex"].Value;
                        string propertyname = match.Groups["propertyname"].Value;
                        if (propertyname == "Name")
                        {
                            if (val == "Application")
                            {
                                ppapplicationindices[unitindex] = ppindex;
                            }
                        }
                        else if (propertyname == "Value")
                        {
                            if(ppvalues.GetValueOrDefault(unitindex) == null)
                            {
                                ppvalues[unitindex] = new Dictionary<string, string>();
                            }
                            ppvalues[unitindex][ppindex] = val;
                        }
                    }
                }

                // Only units found in the first pass are visited, so PP rows for other unit
                // indices are ignored.
                foreach (var (unitindex, device) in devices)
                {                    
                    var ppindex = ppapplicationindices.GetValueOrDefault(unitindex);
                    // Units without an Application PP, or without a value for it, keep their
                    // default application addresses.
                    if (ppindex != null)
                    {
                        var ppvalue = ppvalues.GetValueOrDefault(unitindex)?.GetValueOrDefault(ppindex);
                        if(ppvalue != null)
                        {
                            // The value is split on spaces with blanks dropped, and up to four
                            // fields are read as hex; for example "38 CA" gives
                            // ApplicationAddress1 = 56 and ApplicationAddress2 = 202. Fields
                            // beyond the fourth are ignored.
                            List<string> fields = ppvalue.Split(" ").Select(s => s.Trim()).Where(s =>  !String.IsNullOrEmpty(s)).ToList();
                            if (fields.Count >= 1)
                            {
                                // A field that is not valid hex is logged and leaves that one
                                // address unset; the other fields are still parsed.
                                try { device.ApplicationAddress1 = Convert.ToInt32(fields[0], 16); } catch (FormatException) { Log.Warn("Unable to parse application address 1 " + fields[0]); }
                            }
                            if (fields.Count >= 2)
                            {
                                try { device.ApplicationAddress2 = Convert.ToInt32(fields[1], 16); } catch (FormatException) { Log.Warn("Unable to parse application address 2 " + fields[1]); }
                            }
                            if (fields.Count >= 3)
                            {
                                try { device.ApplicationAddress3 = Convert.ToInt32(fields[2], 16); } catch (FormatException) { Log.Warn("Unable to parse application address 3 " + fields[2]); }
                            }
                            if (fields.Count >= 4)
                            {
                                try { device.ApplicationAddress4 = Convert.ToInt32(fields[3], 16); } catch (FormatException) { Log.Warn("Unable to parse application address 4 " + fields[3]); }
                            }
                        }

                    }
                }

                // Returns the merged summaries in the dictionary's enumeration order.
                return devices.Values;
            }
            finally { Log.Trace("Exited GetDevicesAsync"); }
        }

        /// <summary>
        /// Gets the sys device address under group.
        /// </summary>
        /// <param name="networkaddress">The networkaddress.</param>
        /// <param name="groupnumber">The groupnumber.</param>
        /// <returns>System.Int32.</returns>
        public async Task<int> GetSysDeviceAddressUnderGroup(int networkaddress, int groupnumber)
        {
            // Parses only the units with the given group number, keeping their address, unit type
            // and group, and returns the address of the first one whose UnitType starts with SYS_
            // ignoring case.
            Log.Trace("Entered GetSysDeviceAddressUnderGroup");
            var devices = new Dictionary<string, DeviceSummary>();
            try
            {
                CheckCGateConnection();
                string projectname = projectservice.CurrentProject.Name;
                var response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit[GroupNumber={groupnumber}]");
                foreach (var (path, val) in response)
                {
                    var matches = RegexUnitPath.Matches(path);
                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string unitindex = match.Groups["unitindex"].Value;
                        string propertyname = match.Groups["propertyname"].Value;

                        DeviceSummary device = devices.GetValueOrDefault(unitindex);
                        if (device == null)
                        {
                            device = new DeviceSummary();
                            devices.Add(unitindex, device);
                        }
                        if (propertyname == "Address")
                        {
                            device.Address = Convert.ToInt32(val);
                        }
                        else if (propertyname == "UnitType")
                        {
                            device.UnitType = val;
                        }
                        else if (propertyname == "GroupNumber")
                        {
                            if (val != null && val != "null")
                                device.DeviceGroupId = val;
                        }
                    }
                }

                // A unit type such as "Sys_A" matches. When no unit matches, -1 is returned.
                var sysdevice = devices.Values.FirstOrDefault(x => x.UnitType.StartsWith("SYS_", StringComparison.OrdinalIgnoreCase));
                return sysdevice == null ? -1 : sysdevice.Address;
            }
            finally { Log.Trace("Exited GetSysDeviceAddressUnderGroup"); }
        }

        /// <summary>
        /// Sets a unit's power-supply flag along one of two routes. A network device gets a live
        /// SetPowerSupply command; otherwise the database value is set and the project is saved.
        /// </summary>
        public async Task UpdatePowerSupplyForDevice(int networkAddress, int unitAddress, bool powerSupplyValue, bool isNetworkDevice)
        {
            Log.Trace("Entered UpdatePowerSupplyForDevice");
            try
            {
                CheckCGateConnection();

                if (isNetworkDevice)
                {
                 
                    // The live unit is addressed as network/p/unit, and the flag is sent as "1" or
                    // "0".
                    string unitPath = $"{networkAddress}/p/{unitAddress}";
                    await this.CGate.SendDoCommandAsync(unitPath, "SetPowerSupply", CommandPriority.Priority_10, powerSupplyValue ? "1" : "0");
                }
                else
                {
                    string projectName = projectservice.CurrentProject.Name;
                    string dbunitpath = $"//{projectservice.CurrentProject.Name}/Project/Network[Address={networkAddress}]/Unit[Address={unitAddress}]";
                    // The database value is the bool's text form, "True" or "False". The project
                    // save that follows is what stores the change in the saved project.
                    await this.CGate.SendDBSetCommandAsync(dbunitpath + "/SwitchablePowerSupplyEnabled", powerSupplyValue.ToString());
                    await this.CGate.SendProjectSaveAsync(projectName);
                }

            }
            finally { Log.Trace("Exited UpdatePowerSupplyForDevice"); }
        }

        /// <inheritdoc />
        public async Task<bool?> FetchCbusPowerSupplyFromDevice(int networkAddress, int unitAddress)
        {
            Log.Trace("Entered FetchCbusPowerSupplyFromDevice");
            try
            {
                CheckCGateConnection();

                // The live unit is synced, its parameters loaded into a session and the
                // CBusPowerSupplyControl value read from it (base 16; 1 or more means on).
                string projectName = projectservice.CurrentProject.Name;
                await this.CGate.SendPSyncCommandAsync($"{networkAddress}/p/{unitAddress}");
                // With await using, the PP session is disposed when the method exits, including
                // when a later call throws. The sync is awaited before the session starts and the
                // unit is loaded into it.
                await using var session = await this.CGate.StartDatabasePPSession(projectName, networkAddress, unitAddress);
                await this.CGate.SendPPLoadCommand(session.SessionName, $"//{projectName}/p/{networkAddress}/{unitAddress}", false);
                var result = await this.CGate.SendPPGetCommandAsync(session.SessionName, "CBusPowerSupplyControl");

                // Any result count other than exactly one gives null, as does an empty value, so
                // null means the state could not be read.
                var value = result.Count == 1 ? result.First().Value : null;
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                // For example "0" gives false, and "1" or "FF" gives true.
                return DataHelper.ConvertToInteger(value, 16) >= 1;
            }
            finally { Log.Trace("Exited FetchCbusPowerSupplyFromDevice"); }
        }
    }

}
