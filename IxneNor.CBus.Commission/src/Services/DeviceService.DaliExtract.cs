namespace IxneNor.CBus.Commission.Services {
    using IxneNor.CBus.Core.Classes;
    using IxneNor.CBus.Core.Exceptions;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Services;
    using System.Threading.Tasks;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using CBus.CGate.CommandApi;
    using System.Text.RegularExpressions;
    using IxneNor.CBus.Models.Dali;
    using IxneNor.CBus.Models.Dali.ExtParams;
    using CGateStrings = IxneNor.CBus.Language.CGate;

    public partial class DeviceService : BaseDataService, IDeviceService
    {
        /// <summary>
        /// Finds the project channel on one line whose daliOid equals objectId. It returns the
        /// device index, channel index and channel OID. The indices come from the full path the
        /// query resolved to, and int.Parse throws if that path does not match the pattern.
        /// </summary>
        private async Task<(int deviceIndex, int channelIndex, string channelOid)> GetDaliDeviceChannelIndicesInfoForDaliOid(string sessionId, int lineIndex, int objectId)
        {
            Log.Trace($"Entered {nameof(GetDaliDeviceChannelIndicesInfoForDaliOid)}");

            var qdaliOidChannelPath = $"/catalog/line[{lineIndex}]/device[*]/channels[@daliOid='{objectId}']/OID";

            (string channelFullPath, string channelOidJson) = await CGate.SendDaliGetPathAndValueCommandAsync(sessionId, qdaliOidChannelPath, CommandPriority.Medium);

            var channelMatch = catalogLineDeviceChannelPathOID.Match(channelFullPath);

            var deviceIndex = int.Parse(channelMatch.Groups["deviceIndex"].Value);
            var channelIndex = int.Parse(channelMatch.Groups["channelIndex"].Value);

            var channelOid = DaliJsonConvert.DeserializeObject<string>(channelOidJson);

            return (deviceIndex, channelIndex, channelOid);
        }

        /// <summary>
        /// Reverse of the lookup above: goes from a channel OID to its indices and numeric object
        /// id.
        /// </summary>
        private async Task<(int deviceIndex, int channelIndex, int channelObjectId)> GetDaliDeviceChannelIndicesInfoForDaliChannelOid(string sessionId, int lineIndex, string channelOid)
        {
            Log.Trace($"Entered {nameof(GetDaliDeviceChannelIndicesInfoForDaliChannelOid)}");

            var qdaliDaliOidPath = $"/catalog/line[{lineIndex}]/device[*]/channels[@OID='{channelOid}']/daliOid";

            (string channelFullPath, string channelDaliOid) = await CGate.SendDaliGetPathAndValueCommandAsync(sessionId, qdaliDaliOidPath, CommandPriority.Medium);

            var channelMatch = catalogLineDeviceChannelPath.Match(channelFullPath);

            var deviceIndex = int.Parse(channelMatch.Groups["deviceIndex"].Value);
            var channelIndex = int.Parse(channelMatch.Groups["channelIndex"].Value);

            // daliOid arrives as plain text and is parsed directly, whereas the OID above is
            // deserialized through DaliJsonConvert.
            var channelObjectId = int.Parse(channelDaliOid);

            return (deviceIndex, channelIndex, channelObjectId);
        }

        private async Task ExtractDaliDevice_ValidateReassignReconcileExistingDaliDeviceAsync(string projectname, int networkaddress, int deviceaddress, int linenumber, int networkObjectId, int networkShortAddress, int deviceIndex, int channelIndex, string channelOid, bool shouldValidateConflictingMapping = false, bool forceReassign = false, bool forceReconcile = false)
        {
            Log.Trace($"Entered {nameof(ExtractDaliDevice_ValidateReassignReconcileExistingDaliDeviceAsync)}");

            try
            {
                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                // Catalog paths count lines from 1 while linenumber counts from 0, so linenumber 0
                // becomes line[1].
                var lineIndex = linenumber + 1;

                // This check must pass before any readdressing or reconciling. On false the method
                // throws before changing anything.
                var validSubset = await CGate.SendDaliFuncSupportsAllChannelFeatures(sessionId, lineIndex, deviceIndex, channelIndex, networkShortAddress);

                if (!validSubset)
                {
                    Log.Error($"{nameof(ExtractDaliDevice_ValidateReassignReconcileExistingDaliDeviceAsync)} oid {networkObjectId} is NOT valid subset.");

                    throw new ReconcileException(CGateStrings.Error_Dali_Reconcile_NotValidSubset);
                }

                var channelSrcShortAddress = await CGate.SendDaliGetCommandAsync(sessionId, $"/catalog/line[{lineIndex}]/device[{deviceIndex}]/channels[{channelIndex}]/shortAddress", CommandPriority.Medium);
                var channelShortAddress = int.Parse(channelSrcShortAddress);

                // True when the project channel sits at a different short address than the live
                // device, for example project 5 against network 12.
                var conflictingMapping = channelShortAddress != networkShortAddress;

                // With validation on, a differing address is an error. With it off, the project
                // channel is readdressed below instead.
                if (conflictingMapping && shouldValidateConflictingMapping)
                {
                    Log.Error($"{nameof(ExtractDaliDevice_ValidateReassignReconcileExistingDaliDeviceAsync)} {networkShortAddress} is already in use. can not readdress project device with network mapping for oid {networkObjectId}.");

                    throw new ReconcileException(string.Format(CGateStrings.Error_Dali_ExtractSingle_ConflictingMapping, networkObjectId));
                }

                // Reassignment comes before reconciliation, and both are given
                // networkShortAddress.
                if (forceReassign || conflictingMapping)
                {
                    await this.ReassignProjectDeviceShortAddressToOidAsync(networkaddress, deviceaddress, projectname, deviceIndex, channelIndex, linenumber, channelShortAddress, networkObjectId, networkShortAddress);
                }

                // Reconciling is skipped for an object id that is already reconciled, unless
                // forceReconcile is set.
                if (forceReconcile || !(await this.CheckAlreadyReconciledDaliDeviceForOid(sessionId, lineIndex, networkObjectId)))
                {
                    await this.ReconcileDaliDevice(networkaddress, deviceaddress, projectname, deviceIndex, channelIndex, linenumber, networkShortAddress, networkObjectId);
                }
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExtractDaliDevice_ValidateReassignReconcileExistingDaliDeviceAsync)}");
            }
        }

        private async Task<string> ExtractDaliDevice_CreateNewDaliDeviceAsync(string projectname, int networkaddress, int deviceaddress, int linenumber, int networkObjectId, int networkShortAddress, string networkDeviceType, bool shouldValidateConflictingMapping = true)
        {
            Log.Trace($"Entered {nameof(ExtractDaliDevice_CreateNewDaliDeviceAsync)}");

            try
            {
                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                var lineIndex = linenumber + 1;

                // This is only checked when validating. Otherwise the device is added even if
                // another project channel already holds networkShortAddress.
                if (shouldValidateConflictingMapping && await this.CheckAlreadyExistsDaliDeviceAtShortAddress(sessionId, lineIndex, networkShortAddress))
                {
                    Log.Error($"{nameof(ExtractDaliDevice_CreateNewDaliDeviceAsync)} {networkShortAddress} is already in use. can not readdress project device existing with network mapping for oid {networkObjectId}.");

                    throw new ReconcileException(string.Format(CGateStrings.Error_Dali_ExtractSingle_ConflictingMapping, networkObjectId));
                }

                var (channelFeatures, closestMatchChannelFunc) = ParseDeviceTypeIntoUnitTitle(networkDeviceType);

                var channelsOid = await this.AddDaliDevice(networkaddress, deviceaddress, linenumber, closestMatchChannelFunc, [channelFeatures], [(networkObjectId, networkShortAddress)]);

                // Only one channel was requested, so exactly one OID is expected. Single throws if
                // AddDaliDevice returns none or several.
                var channelOid = channelsOid.Single();

                // The new channel's device and channel indices are only known after adding it, so
                // they are looked up through its OID.
                var (deviceIndex, channelIndex, _channelObjectId) = await GetDaliDeviceChannelIndicesInfoForDaliChannelOid(sessionId, lineIndex, channelOid);

                // A freshly added channel is forced through reassignment and reconciliation with
                // no conflict check. The short address was already checked above when validation
                // is on, and the already-reconciled test is bypassed.
                await ExtractDaliDevice_ValidateReassignReconcileExistingDaliDeviceAsync(projectname, networkaddress, deviceaddress, linenumber, networkObjectId, networkShortAddress, deviceIndex, channelIndex, channelOid, false, true, true);

                return channelOid;
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExtractDaliDevice_CreateNewDaliDeviceAsync)}");
            }
        }

        /// <summary>
        /// Uses the existing project channel for networkObjectId when there is one, otherwise
        /// creates a new device. Either way it returns the channel OID.
        /// </summary>
        private async Task<string> ExtractDaliDevice_GetOrCreateValidDaliDeviceAsync(string projectname, int networkaddress, int deviceaddress, int linenumber, int networkObjectId, int networkShortAddress, string networkDeviceType, bool shouldValidateConflictingMapping)
        {
            Log.Trace($"Entered {nameof(ExtractDaliDevice_GetOrCreateValidDaliDeviceAsync)}");

            try
            {
                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                var lineIndex = linenumber + 1;

                var alreadyExists = await this.CheckAlreadyExistsDaliDeviceForOid(sessionId, lineIndex, networkObjectId);

                if (alreadyExists)
                {
                    Log.Trace($"{nameof(ExtractDaliDevice_GetOrCreateValidDaliDeviceAsync)} already exists.");

                    var (deviceIndex, channelIndex, channelOid) = await this.GetDaliDeviceChannelIndicesInfoForDaliOid(sessionId, lineIndex, networkObjectId);

                    await ExtractDaliDevice_ValidateReassignReconcileExistingDaliDeviceAsync(projectname, networkaddress, deviceaddress, linenumber, networkObjectId, networkShortAddress, deviceIndex, channelIndex, channelOid, shouldValidateConflictingMapping);

                    return channelOid;
                }

                return await ExtractDaliDevice_CreateNewDaliDeviceAsync(projectname, networkaddress, deviceaddress, linenumber, networkObjectId, networkShortAddress, networkDeviceType, shouldValidateConflictingMapping);
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExtractDaliDevice_GetOrCreateValidDaliDeviceAsync)}");
            }
        }

        /// <summary>
        /// Shared body of both public extract calls, and the order matters. The line checks run
        /// first, so a line without bus power or already full is rejected before the catalog is
        /// touched. ECG parameters are transferred only once the channel OID exists. Failures are
        /// logged and rethrown.
        /// </summary>
        private async Task ExtractDaliDevice_TryWithOptionsAsync(string projectname, int networkaddress, int deviceaddress, int linenumber, int networkObjectId, int networkShortAddress, string networkDeviceType, bool shouldValidateConflictingMapping)
        {
            Log.Trace($"Entered {nameof(ExtractDaliDevice_TryWithOptionsAsync)}");

            try
            {
                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                var lineIndex = linenumber + 1;

                await ExtractDaliDevice_PreValidateLineDeviceAsync(sessionId, lineIndex, networkShortAddress);

                var channelOid = await this.ExtractDaliDevice_GetOrCreateValidDaliDeviceAsync(projectname, networkaddress, deviceaddress, linenumber, networkObjectId, networkShortAddress, networkDeviceType, shouldValidateConflictingMapping);

                await this.CGate.SendDaliFuncTransferEcgParamsCommandAsync(sessionId, lineIndex, channelOid, networkShortAddress, true).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed extract");

                throw;
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExtractDaliDevice_TryWithOptionsAsync)}");
            }
        }

        // Another version of ExtractDaliDevice_PreValidateLineDeviceAsync; the one built is in DeviceService.DaliPreValidateAndPowerSupplyScan.cs.
#if OTHER_VERSION
        private async Task ExtractDaliDevice_PreValidateLineDeviceAsync(string sessionId, int lineIndex, int shortAddress)
        {
            var (bus, psu) = await CGate.SendDaliFuncGetBusPowerSupplyAsync(sessionId).ConfigureAwait(false);

            if (bus == false)
            {
                Log.Error($"{nameof(ExtractDaliDevice_PreValidateLineDeviceAsync)} {nameof(ExtractDaliDevice_CreateNewDaliDeviceAsync)} no power.");

                throw new DeviceNoPowerException(CGateStrings.Error_Dali_No_Power);
            }

            var lineAddressingMode = (AdressingMode)Convert.ToInt32(await CGate.SendDaliGetCommandAsync(sessionId, $"/catalog/extParams/proxy/line[{lineIndex}]/addressingMode").ConfigureAwait(false));

            // General addressing allows DevicePerLineMax devices; any other mode is limited to
            // DevicePerLuminaireLineMax.
            var maxDeviceCount = lineAddressingMode == AdressingMode.General ? DaliConstants.DevicePerLineMax : DaliConstants.DevicePerLuminaireLineMax;

            var deviceCount = int.Parse(await CGate.SendDaliGetCommandAsync(sessionId, $"/catalog/line[{lineIndex}]/deviceCount").ConfigureAwait(false));

            // Reaching the limit already counts as full: a device count equal to the maximum
            // fails.
            if (deviceCount >= maxDeviceCount)
            {
                Log.Error($"{nameof(ExtractDaliDevice_PreValidateLineDeviceAsync)} {nameof(ExtractDaliDevice_CreateNewDaliDeviceAsync)} invalid short address: {shortAddress}.");

                throw new DeviceMaxOutExceedException(CGateStrings.Error_DeviceCreation_MaximumNumberOfDevicesExceeded);
            }

        }
#endif

        // Another version of ExtractCascadeReconciledDeviceAsync; the one built is in DeviceService.DaliCascadeReconcile.cs.
#if OTHER_VERSION
        /// <summary>
        /// Rewrites one channel's group application mappings twice, first to 255 and then back to
        /// the group address read at the start. The end state matches the start, but every entry is
        /// written again.
        /// </summary>
        private async Task ExtractCascadeReconciledDeviceAsync(string sessionId, int lineIndex, int deviceIndex, int channelIndex, int shortAddress)
        {
            //note: Sending a ReconcileDevice will overwrite the existing DALICommand mode Cache on the PCI interface.
            //It's important that we can set from 'NoCookie' to 'Cascade' 
            //The only way that I could see of 'refreshing the cache' is to detach the cache
            //refresh and revert back.

            var mappedGroupAddress = await this.CGate.SendDaliFuncSetAndGetGroupApplicationMappingAsync(sessionId, lineIndex, deviceIndex, channelIndex, shortAddress, 255, Convert.ToInt32(DaliConstants.DALI_UNMAPPED_GROUP_ADDRESS)).ConfigureAwait(false);

            // Both the 253 and the 255 entries are set to 255 before either is restored.
            // mappedGroupAddress was read above while the 255 entry was set to the unmapped group
            // address.
            _ = await this.CGate.SendDaliFuncSetGroupApplicationMappingAsync(sessionId, lineIndex, deviceIndex, channelIndex, shortAddress, 253, 255).ConfigureAwait(false);
            _ = await this.CGate.SendDaliFuncSetGroupApplicationMappingAsync(sessionId, lineIndex, deviceIndex, channelIndex, shortAddress, 255, 255).ConfigureAwait(false);

            // These restores must follow both detach writes. Stopping after the lines above would
            // leave both entries mapped to 255.
            _ = await this.CGate.SendDaliFuncSetGroupApplicationMappingAsync(sessionId, lineIndex, deviceIndex, channelIndex, shortAddress, 253, mappedGroupAddress).ConfigureAwait(false);
            _ = await this.CGate.SendDaliFuncSetGroupApplicationMappingAsync(sessionId, lineIndex, deviceIndex, channelIndex, shortAddress, 255, mappedGroupAddress).ConfigureAwait(false);
        }
#endif

        /// <summary>
        /// Picks a catalog entry for a new single-channel device from the live device type text.
        /// deviceType is split on ", ". Every single-channel entry whose feature display names all
        /// appear in that set is a candidate. The candidate with the most features wins, and ties
        /// keep the earlier cache item. For example, type "A, B" against entries {A} and {A, B}
        /// gives the {A, B} entry.
        /// </summary>
        private (HashSet<DaliCatalogChannelType> channelFeatures, string closestMatchChannelFunc) ParseDeviceTypeIntoUnitTitle(string deviceType)
        {
            var cache = this.catalogservice.ObservableDALIDeviceCatalogCache;

            var deviceTypeSet = new HashSet<string>(deviceType.Split(", "));

            // First() yields the only channel's features, because only single-channel entries are
            // kept. An entry with no features is a subset of any type, so it is always a
            // candidate.
            var closestsubsets = cache.Items.Where(x => x.ChannelCount == 1)
                                            .Select(x => (channelFeatures: x.ChannelsFeatureTypes.First(), closestMatchChannelFunc: x.Name))
                                            .Where(x => new HashSet<string>(x.channelFeatures.Select(a => DaliConstants.ToDaliDisplayDeviceType(a))).IsSubsetOf(deviceTypeSet)).ToList();

            // This fallback is used when nothing matches or the best match has no name: an empty
            // feature set with DALI_ECG_GENERIC.
            var closestInfo = (channelFeatures: new HashSet<DaliCatalogChannelType>(), closestMatchChannelFunc: "DALI_ECG_GENERIC");

            if (closestsubsets.Count == 0)
            {
                return closestInfo;
            }

            var closestMatch = closestsubsets.MaxBy(x => x.channelFeatures.Count);

            if (string.IsNullOrEmpty(closestMatch.closestMatchChannelFunc))
            {
                Log.Error($"{nameof(ParseDeviceTypeIntoUnitTitle)} closestInfo has no name for title");

                return closestInfo;
            }

            return closestMatch;
        }

        /// <summary>
        /// Validating variant: a live short address already used by another project channel aborts
        /// with ReconcileException.
        /// </summary>
        public async Task ExtractSingleDaliNetworkDeviceAsync(string projectname, int networkaddress, int deviceaddress, int linenumber, int networkObjectId, int networkShortAddress, string networkDeviceType)
        {
            Log.Trace($"Entered {nameof(ExtractSingleDaliNetworkDeviceAsync)}");

            try
            {
                await ExtractDaliDevice_TryWithOptionsAsync(projectname, networkaddress, deviceaddress, linenumber, networkObjectId, networkShortAddress, networkDeviceType, true).ConfigureAwait(false);
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExtractSingleDaliNetworkDeviceAsync)}");
            }
        }

        /// <summary>
        /// Non-validating variant: the short address conflict checks are skipped, so project
        /// channels are readdressed to the network short address instead of failing.
        /// </summary>
        public async Task ExtractUnconditionallyDaliNetworkDeviceAsync(string projectname, int networkaddress, int deviceaddress, int linenumber, int networkObjectId, int networkShortAddress, string networkDeviceType)
        {
            Log.Trace($"Entered {nameof(ExtractUnconditionallyDaliNetworkDeviceAsync)}");

            try
            {
                await ExtractDaliDevice_TryWithOptionsAsync(projectname, networkaddress, deviceaddress, linenumber, networkObjectId, networkShortAddress, networkDeviceType, false).ConfigureAwait(false);
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExtractUnconditionallyDaliNetworkDeviceAsync)}");
            }
        }

        /// <summary>
        /// Gateway parameters are copied before the line's parameters, and only the line at
        /// linenumber is copied.
        /// </summary>
        public async Task TransferDaliExtParamsGatewayAndSingleLineAsync(string projectname, int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace($"Entered {nameof(TransferDaliExtParamsGatewayAndSingleLineAsync)}");

            try
            {
                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                var lineIndex = linenumber + 1;

                //get projects + set projects: Gateway and Line
                await this.CGate.SendDaliFuncCopyGatewayParamsCommandAsync(sessionId, false).ConfigureAwait(false);
                await this.CGate.SendDaliFuncCopyGatewayLineParamsCommandAsync(sessionId, lineIndex, false).ConfigureAwait(false);
            }
            finally
            {
                Log.Trace($"Exited {nameof(TransferDaliExtParamsGatewayAndSingleLineAsync)}");
            }
        }

        /// <summary>
        /// Copies the line's shortAddressToOid map from the cdg tree into the catalog tree. The
        /// JSON is passed through as raw text, without parsing.
        /// </summary>
        public async Task TransferDaliLineSaToOidMapAsync(string projectname, int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace($"Entered {nameof(TransferDaliLineSaToOidMapAsync)}");

            try
            {
                var sessionId = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                var lineIndex = linenumber + 1;

                //pull shortAddressToOid 
                var mapPath = $"catalog/extParams/proxy/line[{lineIndex}]/shortAddressToOid";
                var mapPathNet = $"cdg/extParams/proxy/line[{lineIndex}]/shortAddressToOid";

                var saToOidMapNetObjJson = await this.CGate.SendDaliGetCommandAsync(sessionId, mapPathNet);

                //insert shortAddressToOid 
                await this.CGate.SendDaliSetCommandAsync(sessionId, mapPath, saToOidMapNetObjJson).ConfigureAwait(false);
            }
            finally
            {
                Log.Trace($"Exited {nameof(TransferDaliLineSaToOidMapAsync)}");
            }
        }

        /// <summary>
        /// Lists one line's project devices with usage and group mappings. It returns an empty list
        /// when the connection check fails, and whatever was read so far if the device query fails.
        /// The three enrichment reads after that fail independently and leave their fields at
        /// defaults.
        /// </summary>
        public async Task<IEnumerable<DaliDeviceSummary>> GetDaliDevicesAsync(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace($"Entered {nameof(GetDaliDevicesAsync)}");
            var devices = new List<DaliDeviceSummary>();

            try
            {
                try
                {
                    this.CheckCGateConnection();
                }
                catch (CBus.CGate.ConnectionException e)
                {
                    this.Log.Error($"DaliDeviceSummary {nameof(this.CheckCGateConnection)}: {e.Message}");

                    return devices;
                }

                // Session names here are built from the current project's name, whereas the
                // extract methods take the name as a parameter.
                var projectname = this.projectservice.CurrentProject.Name;

                var sessionid = this.CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                try
                {
                    var path = $"/catalog/line[{linenumber+1}]/device[*]";

                    var response = await CGate.SendDaliMultiGetCommandAsync(sessionid, path, CommandPriority.Medium);

                    // index numbers only devices that deserialize, starting at 1, so a skipped
                    // entry leaves no gap.
                    var index = 1;

                    if (response != null)
                    {
                        foreach (var d in response)
                        {
                            try
                            {
                                var dalidevicedata = DaliJsonConvert.DeserializeObject<DaliCatalogDeviceResponse>(d);
                                var dalidevice = new DaliDeviceSummary(dalidevicedata, index);

                                devices.Add(dalidevice);
                                index++;
                            }
                            catch (JsonException e)
                            {
                                Log.Error($"DaliDeviceSummary {nameof(GetDaliDevicesAsync)}: {e.Message}");
                            }
                        }
                    }
                }
                catch (CommandException e)
                {
                    Log.Error($"DaliDeviceSummary {nameof(GetDaliDevicesAsync)}: {e.Message}", e);
                    return devices;
                }

                try
                {
                    var path = $"catalog/extParams/proxy/line[{linenumber+1}]/usedDevices/members";
                    var json = await CGate.SendDaliGetCommandAsync(sessionid, path, CommandPriority.Medium);

                    var useddevices = DaliJsonConvert.DeserializeObject<HashSet<int>>(json);

                    foreach (var device in devices)
                    {
                        foreach (var channel in device.Channels)
                        {
                            var oid = channel.DaliOid;

                            // A channel counts as used when its object id is in the line's
                            // usedDevices members set.
                            channel.DeviceUsed = useddevices.Contains(oid);
                        }
                    }
                }
                catch (JsonException e)
                {
                    Log.Error($"UsedDevice {nameof(GetDaliDevicesAsync)}: {e.Message}");
                }
                catch (CommandException e)
                {
                    Log.Error($"UsedDevice {nameof(GetDaliDevicesAsync)}: {e.Message}");
                }

                // All four application slots default to 255 and keep that value when the read
                // fails or returns null.
                var lightingApplications = new List<int> { 255, 255, 255, 255 };
                try
                {
                    var path = "catalog/extParams/proxy/lightingApplications";
                    var json = await CGate.SendDaliGetCommandAsync(sessionid, path, CommandPriority.Medium);

                    var data = DaliJsonConvert.DeserializeObject<LightingApplicationsResponse>(json);

                    if (data != null)
                    {
                        lightingApplications[0] = data.App1;
                        lightingApplications[1] = data.App2;
                        lightingApplications[2] = data.App3;
                        lightingApplications[3] = data.App4;
                    }
                }
                catch (JsonException e)
                {
                    Log.Error($"LightingApplications {nameof(GetDaliDevicesAsync)}: {e.Message}");
                }
                catch (CommandException e)
                {
                    Log.Error($"LightingApplications {nameof(GetDaliDevicesAsync)}: {e.Message}");
                }

                foreach (var device in devices)
                {
                    // Every device gets the same list instance.
                    device.LightingApplications = lightingApplications;
                }

                try
                {
                    var path = $"catalog/extParams/proxy/line[{linenumber + 1}]/objectProperties";
                    var json = await CGate.SendDaliGetCommandAsync(sessionid, path, CommandPriority.Medium);

                    var objectProperties = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse[]>(json);

                    foreach (var device in devices)
                    {
                        foreach (var channel in device.Channels)
                        {
                            var oid = channel.DaliOid;

                            // objectProperties is indexed by object id, so a channel's DaliOid is
                            // its position in the array.
                            var objProp = objectProperties[oid];

                            channel.MappedGroupAddress = objProp.GroupAddress;

                            var appIndex = objProp.ApplicationIndex;

                            // appIndex picks one of the four applications, for example 1 gives
                            // App2. Anything outside 0 to 3 maps to 255.
                            channel.MappedApplicationAddress = appIndex >= 0 && appIndex < device.LightingApplications.Count ? device.LightingApplications[appIndex] : 255;
                        }
                    }

                }
                catch (JsonException e)
                {
                    Log.Error($"MappedApplicationAddress {nameof(GetDaliDevicesAsync)}: {e.Message}");
                }
                catch (CommandException e)
                {
                    Log.Error($"MappedApplicationAddress {nameof(GetDaliDevicesAsync)}: {e.Message}");
                }

                return devices;
            }
            finally
            {
                Log.Trace($"Exited {nameof(GetDaliDevicesAsync)}");
            }
        }
    }
}
