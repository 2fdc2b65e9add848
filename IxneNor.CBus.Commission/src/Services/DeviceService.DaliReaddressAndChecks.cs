using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flurl;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Services;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali.ExtParams;

namespace IxneNor.CBus.Commission.Services
{
    public partial class DeviceService : BaseDataService, IDeviceService
    {
        /** IN-MEMORY HELPERS **/

        private async Task<(DaliExtParamProxyLineShortAddressToOidResponse, Dictionary<string, int>)> GetDaliProjectShortAddressToOidMapAsync(string sessionId, int lineIndex)
        {
            Log.Trace("Entered GetDaliProjectShortAddressToOidMapAsync");
            try
            {
                string mapPath = $"catalog/extParams/proxy/line[{lineIndex}]/shortAddressToOid";
                string mapJson = await CGate.SendDaliGetCommandAsync(sessionId, mapPath);
                var saToOidMapObj = DaliJsonConvert.DeserializeObject<DaliExtParamProxyLineShortAddressToOidResponse>(mapJson);
                // An empty or absent map comes back as null. It is replaced with an empty
                // dictionary so that lookups and inserts work on a line with nothing mapped yet.
                if (saToOidMapObj.Map == null)
                {
                    saToOidMapObj.Map = new Dictionary<string, int>();
                }
                // The returned dictionary is the same instance as saToOidMapObj.Map. Callers edit
                // the dictionary and then pass saToOidMapObj to SetDaliShortAddressToOidMapAsync,
                // which serializes those edits. Replacing the dictionary instead of mutating it
                // would silently drop the changes.
                return (saToOidMapObj, saToOidMapObj.Map);
            }
            finally
            {
                Log.Trace("Exited GetDaliProjectShortAddressToOidMapAsync");
            }
        }
        private async Task SetDaliShortAddressToOidMapAsync(string sessionId, int lineIndex, DaliExtParamProxyLineShortAddressToOidResponse saToOidMapObj)
        {
            Log.Trace("Entered SetDaliShortAddressToOidMapAsync");
            try
            {
                string mapPath = $"catalog/extParams/proxy/line[{lineIndex}]/shortAddressToOid";
                // The cdg path holds the network copy of the same map, and it is kept identical to
                // the catalog copy.
                string mapPathNet = $"cdg/extParams/proxy/line[{lineIndex}]/shortAddressToOid";

                string saToOidMapObjJson = DaliJsonConvert.SerializeObject(saToOidMapObj);
                // The project copy (catalog) is written first and the network copy (cdg) second,
                // with the same JSON. If the second set throws, the catalog copy has already
                // changed.
                await CGate.SendDaliSetCommandAsync(sessionId, mapPath, saToOidMapObjJson);
                await CGate.SendDaliSetCommandAsync(sessionId, mapPathNet, saToOidMapObjJson);
            }
            finally
            {
                Log.Trace("Exited SetDaliShortAddressToOidMapAsync");
            }
        }
        private async Task ReaddressDaliDevice_TryAssignSrcSaToSwappedOid(string sessionId, int lineIndex, int swappedObjectId, string srcShortAddressKey)
        {
            Log.Trace("Entered ReaddressDaliDevice_TryAssignSrcSaToSwappedOid");
            try
            {
                // The set below is only issued when exactly one unreconciled channel on the line
                // holds this OID. Zero or several matches both fall to the log branch and change
                // nothing.
                string swappedPathCount = $"count(/catalog/line[{lineIndex}]/device[*]/channels[@daliOid={swappedObjectId} and @reconciled=0]) = 1";
                // bool.Parse accepts only "true" or "false" in any letter case. Any other reply
                // throws FormatException, and the exception passes out of this method.
                bool swapFound = bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, swappedPathCount));
                if (swapFound)
                {
                    string saPath = $"/catalog/line[{lineIndex}]/device[*]/channels[@daliOid={swappedObjectId} and @reconciled=0]/shortAddress";
                    await CGate.SendDaliSetCommandAsync(sessionId, saPath, srcShortAddressKey);
                }
                else
                {
                    Log.Info($"No swap targets found ReaddressDaliDevice_TryAssignSrcSaToSwappedOid");
                }
            }
            finally
            {
                Log.Trace("Exited ReaddressDaliDevice_TryAssignSrcSaToSwappedOid");
            }
        }

        /// <summary>
        /// Attempts to reassign the projects OID at short address and saves the project.
        ///
        /// Note: This function makes extensive use of CGate XPath Get/Set calls
        ///     to issue rapid fire functions against the project values in memory.
        ///     The desired result is that the cgate_dump.xml file remains unchanged
        ///     because the values were modified in memory, without a save.
        ///     An explicit call to save must then be made to flush the in-memory values.
        /// </summary>
        /// <param name="networkaddress">The project network address</param>
        /// <param name="deviceaddress">The project network device address</param>
        /// <param name="projectname">The project name</param>
        /// <param name="deviceIndex">The xpath index for the project device</param>
        /// <param name="channelIndex">The xpath index for the project device channel</param>
        /// <param name="linenumber">The topology dali line number (1-4)</param>
        /// <param name="srcShortAddress">The topology devices existing short address</param>
        /// <param name="newShortAddress">The topology devices new short address</param>
        public async Task ReassignProjectDeviceShortAddressToOidAsync(int networkaddress, int deviceaddress, string projectname, int deviceIndex, int channelIndex, int linenumber,
            int srcShortAddress, int srcObjectId, int newShortAddress, bool saveOnSuccess=true)
        {
            Log.Trace("Entered ReassignProjectDeviceShortAddressToOidAsync");
            try
            {
                // XPath positions start at 1, so the line number is shifted by one: linenumber 0
                // selects line[1] and linenumber 3 selects line[4]. Every path in this method uses
                // the shifted value.
                int lineIndex = linenumber + 1;
                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                // Get the map
                (DaliExtParamProxyLineShortAddressToOidResponse saToOidMapObj, Dictionary<string, int> saToOidMap)
                    = await GetDaliProjectShortAddressToOidMapAsync(sessionId, lineIndex);

                // Find the Oids for the source and new short addresses in the map
                // NOTE: It is possible that new_short_address is currently unassigned; in which case we don't need to swap
                string srcShortAddressKey = saToOidMap.Where(x => x.Key == srcShortAddress.ToString()).Select(x => x.Key).FirstOrDefault();
                string newShortAddressKey = saToOidMap.Where(x => x.Key == newShortAddress.ToString()).Select(x => x.Key).FirstOrDefault();

                Log.Info($"{nameof(ReassignProjectDeviceShortAddressToOidAsync)} keys: {(srcShortAddress, newShortAddress)} {(srcShortAddressKey!=null, newShortAddressKey!=null)}");

                // If A and B are in dict, A.so=Map[B] and B.so[A], removing A and so
                switch ((srcShortAddressKey != null, newShortAddressKey != null))
                {
                    // Both addresses are mapped, so their OIDs are swapped. Example: map {3:10,
                    // 7:20}, src 3, srcObjectId 10, new 7 gives {3:20, 7:10}. The value written to
                    // the new key is the srcObjectId argument, not the map's own value at src, so
                    // the two are expected to agree.
                    case (true, true):
                    {
                        int swappedObjectId = saToOidMap[newShortAddressKey];
                        saToOidMap[srcShortAddressKey] = swappedObjectId;
                        saToOidMap[newShortAddressKey] = srcObjectId;

                        // Attempt to update the reconciled=1 device Oid "swap", then continue;
                        // but we may not throw an error if the swap fails because
                        //      the swap target might have previously been deleted
                        //      and the block below will reset the swapped OID if exists.
                        await ReaddressDaliDevice_TryAssignSrcSaToSwappedOid(sessionId, lineIndex, swappedObjectId, srcShortAddressKey);
                    }
                    break;
                    // If A is in Dict and B is not., remove A, A.so[B] add B
                    case (true, false):
                    {
                        newShortAddressKey = newShortAddress.ToString();
                        saToOidMap[newShortAddressKey] = srcObjectId;
                        saToOidMap.Remove(srcShortAddressKey);
                        {
                            int? freeObjectIdInt = ReaddressDaliDevice_GetNextFreeObjectId(saToOidMap);
                            if (freeObjectIdInt is int freeObjectId)
                            {
                                saToOidMap[srcShortAddressKey] = freeObjectId;
                            }
                            else
                            {
                                Log.Warn($"{nameof(ReassignProjectDeviceShortAddressToOidAsync)} failed GetNextFreeObjectId1 for " + srcShortAddressKey);
                            }
                        }
                    }
                    break;
                    // If A is not in Dict and B is., remove B, B.so[A], ass B.oid, new key
                    case (false, true):
                    {
                        saToOidMap.Remove(newShortAddressKey);
                        saToOidMap[newShortAddressKey] = srcObjectId;
                        srcShortAddressKey = srcShortAddress.ToString();
                        {
                            int? freeObjectIdInt = ReaddressDaliDevice_GetNextFreeObjectId(saToOidMap);
                            if (freeObjectIdInt is int freeObjectId)
                            {
                                saToOidMap[srcShortAddressKey] = freeObjectId;
                            }
                            else
                            {
                                Log.Warn($"{nameof(ReassignProjectDeviceShortAddressToOidAsync)} failed GetNextFreeObjectId2 for " + srcShortAddressKey);
                            }
                        }
                    }
                    break;
                    // If A not in dict and B not in dict, add B
                    case (false, false):
                    // Neither address is mapped, so only the new address is added. The source
                    // address is left without an entry.
                    default:
                    {
                        newShortAddressKey = newShortAddress.ToString();
                        saToOidMap[newShortAddressKey] = srcObjectId;
                    }
                    break;
                }

                // Commit the project map to cgate's dali map, avoids needing exp mode
                await SetDaliShortAddressToOidMapAsync(sessionId, lineIndex, saToOidMapObj);

                // Finally: set the auto-commission address off the device in the cgate memory
                string saPath = $"/catalog/line[{lineIndex}]/device[{deviceIndex}]/channels[{channelIndex}]/shortAddress";
                // Every switch branch leaves newShortAddressKey non-null, so a short address is
                // always written to the channel here.
                await CGate.SendDaliSetCommandAsync(sessionId, saPath, newShortAddressKey);

                // Force a save in Cgate of the in-memory model, and hence the project DB
                if (saveOnSuccess)
                {
                    await CGate.TrySendSaveDaliSession(projectname, networkaddress, deviceaddress);
                }
            }
            finally
            {
                Log.Trace("Exited ReassignProjectDeviceShortAddressToOidAsync");
            }
        }

        public async Task SwapTwoDaliNetworkDeviceAsync(int networkaddress, int deviceaddress, int lineNumber, int shortAddress1, int shortAddress2, bool refreshOnSuccess = true)
        {
            Log.Trace("Entered SwapTwoDaliNetworkDeviceAsync");
            try
            {
                var projectname = projectservice.CurrentProject.Name;
                var objectId = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
                var daliSessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);
                // The device command runs before the in-memory update. If it throws, the memory
                // model is left untouched and no event is raised. The device command takes the
                // line number; the in-memory call takes the shifted XPath index.
                await CGate.SendDaliSwapTwoCommandAsync(objectId, lineNumber, shortAddress1, shortAddress2);

                // IMPORTANT: we must update the in-memory network dali device model after command completes
                int lineIndex = lineNumber + 1;

                // The in-memory swap must follow the network command, or the project model keeps
                // the pre-swap addresses.
                await CGate.SendDaliFuncInMemorySwap(daliSessionId, lineIndex, shortAddress1, shortAddress2);

                if (refreshOnSuccess)
                {
                    // The event is raised only after both awaits complete. Exceptions propagate,
                    // because finally only logs.
                    ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs()
                    {
                        NetworkAddress = networkaddress,
                        DeviceAddress = deviceaddress,
                        LineNumber = lineNumber
                    });
                }
            }
            finally
            {
                Log.Trace("Exited SwapTwoDaliNetworkDeviceAsync");
            }
        }
        public async Task ReaddressOneDaliNetworkDeviceAsync(int networkaddress, int deviceaddress, int lineNumber, int existingShortAddress, int newShortAddress, bool refreshOnSuccess = true)
        {
            Log.Trace("Entered ReaddressOneDaliNetworkDeviceAsync");
            try
            {
                var projectname = projectservice.CurrentProject.Name;
                var objectId = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
                var daliSessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);
                await CGate.SendDaliNetworkDeviceReassignOneCommandAsync(objectId, lineNumber, existingShortAddress, newShortAddress);

                // IMPORTANT: we must update the in-memory network dali device model after command completes
                int lineIndex = lineNumber + 1;
                await CGate.SendDaliFuncInMemoryReaddress(daliSessionId, lineIndex, existingShortAddress, newShortAddress);

                if (refreshOnSuccess)
                {
                    ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs()
                    {
                        NetworkAddress = networkaddress,
                        DeviceAddress = deviceaddress,
                        LineNumber = lineNumber
                    });
                }
            }
            finally
            {
                Log.Trace("Exited ReaddressOneDaliNetworkDeviceAsync");
            }
        
        }
        public async Task ReplaceBadDaliNetworkDeviceAsync(int networkaddress, int deviceaddress, int lineNumber, int existingBadShortAddress, int replacementGoodShortAddress, bool refreshOnSuccess = true)
        {
            Log.Trace("Entered ReplaceBadDaliNetworkDeviceAsync");
            try
            {
                var projectname = projectservice.CurrentProject.Name;
                var objectId = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
                var daliSessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);
                await CGate.SendDaliNetworkDeviceReplaceBadCommandAsync(objectId, lineNumber, existingBadShortAddress, replacementGoodShortAddress);

                // IMPORTANT: we must update the in-memory network dali device model after command completes
                int lineIndex = lineNumber + 1;
                await CGate.SendDaliFuncInMemoryReplace(daliSessionId, lineIndex, existingBadShortAddress, replacementGoodShortAddress);

                if (refreshOnSuccess)
                {
                    ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs()
                    {
                        NetworkAddress = networkaddress,
                        DeviceAddress = deviceaddress,
                        LineNumber = lineNumber
                    });
                }
            }
            finally
            {
                Log.Trace("Exited ReplaceBadDaliNetworkDeviceAsync");
            }
        }
        public async Task RemoveManyDaliNetworkDevicesAsync(int networkaddress, int deviceaddress, int lineNumber, IEnumerable<int> shortAddresses, bool refreshOnSuccess = true)
        {
            Log.Trace("Entered RemoveManyDaliNetworkDevicesAsync");
            try
            {
                var projectname = projectservice.CurrentProject.Name;
                var objectId = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
                var daliSessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);
                // shortAddresses is enumerated here and again in the loop below. A lazily
                // generated sequence must yield the same addresses both times.
                string addressHexBitMask = BitmaskUtilities.ConvertShortAddressToBitmask64HexStr16(shortAddresses);

                // NOTE: Remove is always executed in mode 0 because only a tool triggered command can determine;
                //       the other network is the one scanned and all addresses should be removed if possible
                var execMode = DaliConstants.DaliExecMode.AUTO;
                // One command removes every address in the bitmask at once. Only afterwards are
                // the in-memory entries reset one by one.
                await CGate.SendDaliRemoveManyCommandAsync(objectId, DaliConstants.ToDaliLineEnum(lineNumber), addressHexBitMask, execMode);

                // IMPORTANT: we must update the in-memory network dali device model after command completes
                int lineIndex = lineNumber + 1;
                foreach(var shortAddress in shortAddresses)
                {
                    await CGate.SendDaliFuncInMemoryReset(daliSessionId, lineIndex, shortAddress);
                }

                if(refreshOnSuccess)
                {
                    ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs()
                    {
                        NetworkAddress = networkaddress,
                        DeviceAddress = deviceaddress,
                        LineNumber = lineNumber
                    });
                }
            }
            finally
            {
                Log.Trace("Exited RemoveManyDaliNetworkDevicesAsync");
            }
        }
        public async Task FactoryResetManyDaliNetworkDevicesAsync(int networkaddress, int deviceaddress, int lineNumber, IEnumerable<int> shortAddresses, bool refreshOnSuccess = true)
        {
            Log.Trace("Entered FactoryResetManyDaliNetworkDevicesAsync");
            try
            {
                var projectname = projectservice.CurrentProject.Name;
                var objectId = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
                var daliSessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                // NOTE: the underlying protocol doesn't support reset multiple so we run each individually
                int lineIndex = lineNumber + 1;
                // Each address is reset on the network and then in memory before moving to the
                // next. If one throws partway through, earlier addresses stay reset and no event
                // is raised.
                foreach (var shortAddress in shortAddresses)
                {
                    await CGate.SendDaliFactoryResetCommandAsync(objectId, lineNumber, shortAddress);
                    await CGate.SendDaliFuncInMemoryReset(daliSessionId, lineIndex, shortAddress);
                }
                if (refreshOnSuccess)
                {
                    ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs()
                    {
                        NetworkAddress = networkaddress,
                        DeviceAddress = deviceaddress,
                        LineNumber = lineNumber
                    });
                }
            }
            finally
            {
                Log.Trace("Exited FactoryResetManyDaliNetworkDevicesAsync");
            }
        }
        public async Task ResetShortAddressManyDaliNetworkDevicesAsync(int networkaddress, int deviceaddress, int lineNumber, IEnumerable<int> shortAddresses, bool refreshOnSuccess = true)
        {
            Log.Trace("Entered ResetShortAddressManyDaliNetworkDevicesAsync");
            try
            {
                var projectname = projectservice.CurrentProject.Name;
                var objectId = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
                var daliSessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                // NOTE: the underlying protocol doesn't support reset multiple so we run each individually
                int lineIndex = lineNumber + 1;
                foreach (var shortAddress in shortAddresses)
                {
                    // Each address is reassigned to 255 on the network, and then the in-memory
                    // entry at the old address is reset.
                    await CGate.SendDaliNetworkDeviceReassignOneCommandAsync(objectId, lineNumber, shortAddress, 255);
                    await CGate.SendDaliFuncInMemoryReset(daliSessionId, lineIndex, shortAddress);
                }
                if (refreshOnSuccess)
                {
                    ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs()
                    {
                        NetworkAddress = networkaddress,
                        DeviceAddress = deviceaddress,
                        LineNumber = lineNumber
                    });
                }
            }
            finally
            {
                Log.Trace("Exited ResetShortAddressManyDaliNetworkDevicesAsync");
            }

        }

        /// <summary>
        /// Returns the first short address key from "0" to "63" that no entry uses with an OID
        /// other than 255. Returns null when all 64 are taken. Unlike the OID lookup, this one
        /// tests keys, not values.
        /// </summary>
        private string? ReconcileDaliDevice_GetNextFree(Dictionary<string, int> saToOidMap)
        {
            HashSet<string> all = new HashSet<string>();
            for (int i = 0; i <= 63; i++)
            {
                all.Add(i.ToString());
            }
            var free = all.Except(saToOidMap.Where(x => x.Key != null && x.Value != 255)
                .Select(x => x.Key));
            return free.FirstOrDefault();
        }
        private int? ReaddressDaliDevice_GetNextFreeObjectId(Dictionary<string, int> saToOidMap)
        {
            // Enumerable.Range(0, 63) yields 0 through 62. Entries whose OID is 255 do not count
            // as holding an OID. Returns null when every value in that range is held.
            var free = Enumerable.Range(0, 63).ToHashSet()
                .Except(saToOidMap.Where(x => x.Key != null && x.Value != 255).Select(x => x.Value));
            return free.Any() ? free.First() : null;
        }
        private async Task<string?> ReconcileDaliDevice_GetNextUnused(string sessionId, int lineIndex)
        {
            HashSet<string> all = new HashSet<string>();
            for (int i = 0; i <= 63; i++)
            {
                all.Add(i.ToString());
            }
            string usedAddressQuery = $"/catalog/line[{lineIndex}]/device[*]/channels[*]/shortAddress";
            var usedAddress = await CGate.SendDaliMultiGetCommandAsync(sessionId, usedAddressQuery);
            // The replies are compared as text against "0" to "63", so they must use the same
            // plain decimal form. Any short address on any channel in the project catalog counts
            // as used.
            var free = all.Except(usedAddress);
            return free.FirstOrDefault();
        }
        private async Task<string?> ReconcileDaliDevice_GetNextUnreconciled(string sessionId, int lineIndex)
        {
            HashSet<string> all = new HashSet<string>();
            for (int i = 0; i <= 63; i++)
            {
                all.Add(i.ToString());
            }
            // Only channels flagged reconciled=1 block an address. Unreconciled channels leave
            // their address available.
            string reconciledAddressQuery = $"/catalog/line[{lineIndex}]/device[*]/channels[@reconciled=1]/shortAddress";
            var reconciledAddress = await CGate.SendDaliMultiGetCommandAsync(sessionId, reconciledAddressQuery);
            var free = all.Except(reconciledAddress);
            return free.FirstOrDefault();
        }

        /// <summary>
        /// Clears the reconciled flag of the channel object at the device and channel index and saves the session.
        /// NOTE: If the UCID/SA pair was already reconciled in the project, they are moved out of "reconciled" and into the unassigned category for commissioning.
        /// </summary>
        public async Task UnReconcileDaliDevice(int networkaddress, int deviceaddress, int linenumber, int deviceIndex, int channelIndex, bool refreshOnComplete = true)
        {
            Log.Trace("Entered UnReconcileDaliDevice");
            try
            {
                CheckCGateConnection();
                int lineIndex = linenumber + 1;
                var projectname = projectservice.CurrentProject.Name;
                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                string reconcileQuery = $"/catalog/line[{lineIndex}]/device[{deviceIndex}]/channels[{channelIndex}]/reconciled";
                // Writing "0" moves the channel back among unreconciled channels. The session is
                // always saved afterwards; this method has no option to skip the save.
                await CGate.SendDaliSetCommandAsync(sessionId, reconcileQuery, "0");

                await CGate.TrySendSaveDaliSession(projectname, networkaddress, deviceaddress);

                if(refreshOnComplete)
                {
                    ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs()
                    {
                        NetworkAddress = networkaddress,
                        DeviceAddress = deviceaddress,
                        LineNumber = linenumber
                    });
                }
            }
            finally
            {
                Log.Trace("Exited UnReconcileDaliDevice");
            }
        }

        /// <summary>
        /// Checks of a dali device with the specified short address has a reconciled=1 flag in the cgate project memory
        /// NOTE: deviceaddress (SA) is not unique enough; we need to check networkaddress of the deviceaddress process model
        /// </summary>
        public async Task<bool> CheckAlreadyReconciledDaliDeviceForShortAddress(string sessionId, int lineIndex, int shortAddress)
        {
            Log.Trace("Entered CheckAlreadyReconciledDaliDeviceForShortAddress");
            try
            {
                // The count covers every device on the line. Any single channel with this address
                // and reconciled=1 makes the result true.
                string reconciledPath = $"count(/catalog/line[{lineIndex}]/device[*]/channels[@shortAddress={shortAddress} and @reconciled=1]) > 0";
                return bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, reconciledPath));
            }
            finally
            {
                Log.Trace("Exited CheckAlreadyReconciledDaliDeviceForShortAddress");
            }
        }

        /// <summary>
        /// Checks of a dali device with the specified object id has a reconciled=1 UCID/SA 
        /// NOTE: deviceaddress (SA) is not unique enough; we need to check networkaddress of the deviceaddress process model
        /// </summary>
        public async Task<bool> CheckAlreadyReconciledDaliDeviceForOid(string sessionId, int lineIndex, int objectId)
        {
            Log.Trace("Entered CheckAlreadyReconciledDaliDeviceForOid");
            try
            {
                // Any channel on the line with this OID and reconciled=1 makes the result true.
                string reconciledPath = $"count(/catalog/line[{lineIndex}]/device[*]/channels[@daliOid={objectId} and @reconciled=1]) > 0";
                return bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, reconciledPath));
            }
            finally
            {
                Log.Trace("Exited CheckAlreadyReconciledDaliDeviceForOid");
            }
        }

        /// <summary>
        /// Checks if a dali device with the specified object id exists in the cgate project memory
        /// NOTE: deviceaddress (SA) is not unique enough; we need to check networkaddress of the deviceaddress process model
        /// </summary>
        public async Task<bool> CheckAlreadyExistsDaliDeviceForOid(string sessionId, int lineIndex, int objectId)
        {
            Log.Trace("Entered CheckAlreadyExistsDaliDeviceForOid");
            try
            {
                // The reconciled flag is ignored, so an unreconciled channel holding the OID also
                // counts.
                string reconciledPath = $"count(/catalog/line[{lineIndex}]/device[*]/channels[@daliOid={objectId}]) > 0";
                return bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, reconciledPath));
            }
            finally
            {
                Log.Trace("Exited CheckAlreadyExistsDaliDeviceForOid");
            }
        }

        private async Task<int> GetAssignedShortAddressForDaliProjectDevice(string sessionId, int lineIndex, int deviceIndex, int channelIndex)
        {
            Log.Trace("Entered GetAssignedShortAddressForDaliProjectDevice");
            try
            {
                string shortAddressPath = $"/catalog/line[{lineIndex}]/device[{deviceIndex}]/channels[{channelIndex}]/shortAddress";
                // int.Parse throws if the reply is empty or not a plain integer.
                return int.Parse(await CGate.SendDaliGetCommandAsync(sessionId, shortAddressPath));
            }
            finally
            {
                Log.Trace("Exited GetAssignedShortAddressForDaliProjectDevice");
            }
        }

        public async Task<bool> CheckAlreadyExistsDaliDeviceAtShortAddress(string sessionId, int lineIndex, int shortAddress)
        {
            Log.Trace("Entered CheckAlreadyReconciledDaliDeviceForShortAddress");
            try
            {
                // This checks the project catalog; the network-side view is checked under cdg
                // below.
                string existsPath = $"count(/catalog/line[{lineIndex}]/device[*]/channels[@shortAddress={shortAddress}]) > 0";
                return bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, existsPath));
            }
            finally
            {
                Log.Trace("Exited CheckAlreadyReconciledDaliDeviceForShortAddress");
            }
        }
        public async Task<bool> CheckAlreadyExistsNetworkDaliDeviceAtShortAddress(string sessionId, int lineIndex, int shortAddress)
        {
            Log.Trace("Entered CheckAlreadyExistsNetworkDaliDeviceAtShortAddress");
            try
            {
                // Only network entries flagged isKnown=1 count. Unknown entries at the same
                // address are ignored.
                string existsPath = $"count(/cdg/line[{lineIndex}]/ecg[@shortAddress={shortAddress} and @isKnown=1]) > 0";
                return bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, existsPath));
            }
            finally
            {
                Log.Trace("Exited CheckAlreadyExistsNetworkDaliDeviceAtShortAddress");
            }
        }
        private async Task<bool> CheckIsConflictingNetworkDaliDeviceAtShortAddress(string sessionId, int lineIndex, int shortAddress)
        {
            Log.Trace("Entered CheckIsConflictingNetworkDaliDeviceAtShortAddress");
            try
            {
                string existsPath = $"count(/cdg/line[{lineIndex}]/ecg[@shortAddress={shortAddress} and @isConflicting=1]) > 0";
                return bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, existsPath));
            }
            finally
            {
                Log.Trace("Exited CheckIsConflictingNetworkDaliDeviceAtShortAddress");
            }
        }

        public async Task<bool> CheckDaliNetworkLineFull(string sessionId, int lineIndex)
        {
            Log.Trace("Entered CheckDaliNetworkLineFull");
            try
            {
                // "> 63" means at least 64 known devices, which is one for every short address
                // from 0 to 63.
                string countPath = $"count(/cdg/line[{lineIndex}]/ecg[@isKnown=1]) > 63";
                return bool.Parse(await CGate.SendDaliGetCommandAsync(sessionId, countPath));
            }
            finally
            {
                Log.Trace("Exited CheckDaliNetworkLineFull");
            }
        }
    }
}
