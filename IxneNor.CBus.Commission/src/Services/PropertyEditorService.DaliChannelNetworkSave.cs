using System.Collections;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.EcgParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.Services;

/// <summary>
///     Property editor service
/// </summary>
public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
{
    private async Task SaveDaliChannelNetworkObjectAsync(DaliDevice dalidevice, PropertyEditorSaveArgs args,
        IDictionary<int, IDictionary<string, string>> modifieddali)
    {
        Log.Trace("Entered SaveDaliChannelNetworkObjectAsync");

        // Rejected before any command is sent, so a bad address leaves the device untouched.
        if (dalidevice.ShortAddress < 0)
            throw new ArgumentException(
                $"{nameof(dalidevice.ShortAddress)} is invalid {dalidevice.ShortAddress}");
        var deviceAddress = dalidevice.ShortAddress + 1;

        // Keys are matched by prefix, and any modified key in a group resends the whole group from
        // the device's current fields. The dictionary must hold an entry for this line, otherwise
        // the indexer throws. Groups go out in this fixed order, and a throw skips every later
        // group and the gateway push.
        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("commonParams102")))
        {
            var commandDaliCommonParams102 =
                $"/cdg/line[{dalidevice.LineNumber + 1}]/ecg[{deviceAddress}]/commonParams102";
            var daliCommonParams102 = new DaliCommonParams102Response
            {
                MinimumLevel = dalidevice.MinimumLevel,
                MaximumLevel = dalidevice.MaximumLevel,
                RecoveryLevel = dalidevice.RecoveryLevel,
                FailureLevel = dalidevice.FailureLevel,
                SceneMembershipBitmask16 = dalidevice.SceneMembershipBitmask16,
                GroupMembershipBitmask16 = dalidevice.GroupMembershipBitmask16
            };
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDaliCommonParams102,
                DaliJsonConvert.SerializeObject(daliCommonParams102));
        }

        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("emergencyParams202")))
        {
            var commandDaliEmergencyParams202 =
                $"/cdg/line[{dalidevice.LineNumber + 1}]/ecg[{deviceAddress}]/emergencyParams202";
            // Maintained and Switched are always sent as true, whatever the device holds.
            var DaliEmergencyParams202 = new DALIEmergencyParams202Response
            {
                RatedDuration = dalidevice.RatedDuration,
                FeaturesByte = dalidevice.EmergencyFeaturesBitMask,
                Timeout = dalidevice.TestTimeout,
                ProlongTime = dalidevice.ProlongTime,
                Maintained = true,
                Switched = true,
                EmergencyLevel = dalidevice.EmergencyLevel,
                EmergencyMin = dalidevice.EmergencyMinimumLevel,
                EmergencyMax = dalidevice.EmergencyMaximumLevel
            };
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDaliEmergencyParams202,
                DaliJsonConvert.SerializeObject(DaliEmergencyParams202));
        }

        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("emergencyStatus202")))
        {
            var commandDaliEmergencyStatus202 =
                $"/cdg/line[{dalidevice.LineNumber + 1}]/ecg[{deviceAddress}]/emergencyStatus202";
            var DALIEmergencyStatus202 = new DALIEmergencyStatus202Response
            {
                EmergencyStatus = dalidevice.EmergencyStatusBitMask,
                LampEmergencyTime = dalidevice.LampEmergencyTime,
                DurationTestResult = dalidevice.DurationTestResultMinutes,
                EmergencyMode = dalidevice.EmergencyModeBitMask,
                LampTotalTime = dalidevice.LampTotalTime,
                BatteryCharge = dalidevice.BatteryChargePercent,
                FailureStatus = dalidevice.EmergencyFailureStatusBitMask
            };
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDaliEmergencyStatus202,
                DaliJsonConvert.SerializeObject(DALIEmergencyStatus202));
        }

        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("ledParams207")))
        {
            var commandDALILedParams207 =
                $"/cdg/line[{dalidevice.LineNumber + 1}]/ecg[{deviceAddress}]/ledParams207";
            var DALILedParams207 = new DALILedParams207Response
            {
                StatusByte = dalidevice.LedStatusBitMask, DimmCurve = dalidevice.DimmingCurveType
            };
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDALILedParams207,
                DaliJsonConvert.SerializeObject(DALILedParams207));
        }

        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("daliSceneLevelArray")))
        {
            var commandDaliSceneLevelArray = string.Format(
                "/cdg/line[{0}]/ecg[{1}]/{2}",
                dalidevice.LineNumber + 1,
                deviceAddress,
                "scene");
            // Read by exact key, so the modified entry must be named exactly daliSceneLevelArray.
            // The stored string is sent as is, without serialising it again.
            var daliLevelArray = modifieddali[dalidevice.LineNumber]["daliSceneLevelArray"];
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDaliSceneLevelArray, daliLevelArray);
        }

        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("lampRunningTime")))
        {
            // Proxy settings belong to the whole line rather than one ECG, so the device's full
            // array for the line is sent.
            var commandDaliLampRunningTime =
                $"cdg/extParams/proxy/line[{dalidevice.LineNumber + 1}]/lampRunningTime";
            var daliLampRunningTime = dalidevice.LampTimeArray;
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDaliLampRunningTime,
                DaliJsonConvert
                    .SerializeObject(daliLampRunningTime));
        }

        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("remoteOn")))
        {
            var commandDaliRemoteOnMembers =
                $"cdg/extParams/proxy/line[{dalidevice.LineNumber + 1}]/remoteOnMask/members";
            var DaliRemoteOnArray = dalidevice.RemoteOnArray;
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDaliRemoteOnMembers,
                DaliJsonConvert.SerializeObject(
                    DaliRemoteOnArray));
        }

        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("remoteOff")))
        {
            var commandDaliRemoteOffMembers =
                $"cdg/extParams/proxy/line[{dalidevice.LineNumber + 1}]/remoteOffMask/members";
            var DaliRemoteOffArray = dalidevice.RemoteOffArray;
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDaliRemoteOffMembers,
                DaliJsonConvert.SerializeObject(DaliRemoteOffArray));
        }

        if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("usedDevices")))
        {
            var commandDaliusedDevices =
                $"cdg/extParams/proxy/line[{dalidevice.LineNumber + 1}]/usedDevices/members";
            var DaliUsedDevicesArray = dalidevice.DeviceUsedArray;
            await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandDaliusedDevices,
                DaliJsonConvert.SerializeObject(DaliUsedDevicesArray));
        }

        // Several keys such as virtualGroups[0] and virtualGroups[3] can be modified at once, and
        // each one is sent as its own command. Keys whose index cannot be parsed are skipped
        // without notice.
        foreach (var kvp in modifieddali[dalidevice
                     .LineNumber] //non unique names, hence linq
                     .Where(x => x.Key
                         .StartsWith("virtualGroups")))
            if (DataHelper
                .TryParseDynamicItemNum(kvp.Key,
                    out var virtualgroup)) //extract the virtual group number from naming construct virtualGroups[0]
            {
                var commandVirtualGroups =
                    $"cdg/extParams/proxy/line[{dalidevice.LineNumber + 1}]/virtualGroups[{virtualgroup}]/members";
                await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandVirtualGroups, kvp.Value);
            } //end if

        // Same pattern as virtual groups: one command per parsed objectProperties[n] key, sending
        // the stored string unchanged.
        foreach (var kvp in modifieddali[dalidevice.LineNumber]
                     .Where(x => x.Key.StartsWith("objectProperties")))
            if (DataHelper.TryParseDynamicItemNum(kvp.Key,
                    out var propertyIndex))
            {
                var commandObjectProperties =
                    $"cdg/extParams/proxy/line[{dalidevice.LineNumber + 1}]/objectProperties[{propertyIndex}]";
                var propertyXvalue = kvp.Value;
                await CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, commandObjectProperties, propertyXvalue);
            } //end if

        // Runs only after every group command has succeeded. A missing network or unit address is
        // passed on as -1.
        await SaveDaliChannelNetworkObjectAsync_DeployNetworkDaliDevice(args.ProjectName, args.Network ?? -1,
            args.DeviceAddress ?? -1,
            dalidevice.LineNumber, dalidevice.ShortAddress);

        // Extraction runs only after the gateway push has finished. The extract built is the one
        // SaveDaliChannelNetworkObjectAsync(IPropertyEditorObject, ...) in PropertyEditorService.DaliExtractAndCancel.cs starts;
        // the copies below and in PropertyEditorService.SaveByObjectType.cs need types no part holds.
        if (SecondarySaveIsSelected)
#if OTHER_VERSION
            await SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync(
                args.ProjectName, args.Network ?? -1,
                args.DeviceAddress ?? -1,
                dalidevice);
#else
            await SaveDaliChannelNetworkObjectAsync(dalidevice, null);
#endif

        Log.Trace("Exited SaveDaliChannelNetworkObjectAsync");
    }

    // Another version of SaveDaliChannelNetworkObjectAsync_DeployNetworkDaliDevice; the one built is in PropertyEditorService.SaveByObjectType.cs.
#if OTHER_VERSION
    async Task
        SaveDaliChannelNetworkObjectAsync_DeployNetworkDaliDevice(string projectname, int networkaddress,
            int deviceaddress,
            int linenumberindex, int shortaddress)
    {
        Log.Trace("Entered (SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)");

        // The whole push is marshalled onto the scheduler service's dispatcher.
        await schedulerService.Dispatcher.AwaitableObserver(async () =>
        {
            // Embedded networks skip gateway discovery and the push entirely.
            if (!MainWindowViewModel.IsEmbeddedNetwork(networkaddress, deviceaddress))
            {
                var IpRouterTable = await NetworkDiscoveryService.DiscoverNetworkAndUnitRoutesAsync(projectname);
                if (IpRouterTable != null)
                {
                    //deploy cgate instances throughout the project
                    var cgates =
                        NetworkEditorHelper.FlattenCgateTreeList(await
                                NetworkDiscoveryService.LoadNetworksAsync(projectname))
                            .ToList();
                    if (cgates.Count != 0)
                    {
                        var responses = Enumerable.Empty<DaliResponse>();
                        // A single entry keyed by the zero-based line index. The key labels the
                        // responses built from that request.
                        var tasks = new Dictionary<int, Task<IEnumerable<DaliResponse>>>
                        {
                            { linenumberindex, CGate.SendDaliGetCommandAsync(networkaddress, deviceaddress, $"line[{linenumberindex + 1}]") }
                        };
                        responses = await Task.WhenAll(tasks.Values.ToArray()).ContinueWith(res =>
                            tasks.SelectMany(t =>
                            {
                                // A null result counts as no responses, not as a failure.
                                if (t.Value.Result == null) return Array.Empty<DaliResponse>();
                                return (from childResponse in t.Value.Result
                                        where childResponse is DaliGetCgateResponse
                                        select childResponse.Deserialize<DaliValue>()
                                        into daliValue
                                        where daliValue != null
                                        select ModelFactory.CreateModel(t.Key.ToString(), daliValue,
                                            x => new DaliResponse(t.Key.ToString(), x)))
                                    .Where(djj => djj != null).OfType<DaliResponse>();
                            }));

                        // Materialised once so the two filters below do not enumerate the query
                        // again.
                        var DaliUnitPayloadTemplateResponse =
                            responses as DaliResponse[] ?? responses.ToArray();

                        // Keeps only the Line-class value whose Address equals this zero-based
                        // line index. Null groups become empty arrays so the union never sees
                        // null.
                        var deviceIndexesLine = DaliUnitPayloadTemplateResponse
                            .Where(x =>
                            {
                                if (x.Base is not DaliValue daliValue) return false;
                                if (daliValue.ClassCode != (int)DALIClassCodes.Line) return false;
                                if (daliValue.Address != linenumberindex) return false;
                                return true;
                            })
                            .SelectMany(x =>
                                DynamicData.DataHelper.ParseBytesToDaliShortAddressGroups(
                                    (x.Base as DaliValue)?.AvailableDevices ?? Array.Empty<int>()))
                            .Select(x => x == null ? Array.Empty<int>() : x)
                            .ToArray();

                        var payload = $"//cdg:0/extParams/proxy/line[{linenumberindex + 1}]/availableDevices";
                        // Reads the proxy's available devices for this line from every gateway, so
                        // the union includes devices the line reply may not report.
                        var responses2 = await CGate.UpdateMultipleNetworksAsync(cgates
                            , new[] { Constants.Command_254_133_24_8 }
                            , payload);

                        var AvailableDevices =
                            responses2
                                .Where(r => r is DaliGetCgateResponse)
                                .Select(r =>
                                    r.Deserialize<DaliValue>())
                                .ToArray();

                        // Only Proxy-class values count here. Responses from every gateway are
                        // merged.
                        var deviceIndexesProxy =
                            AvailableDevices
                                .Where(x =>
                                {
                                    if (x is not DaliValue daliValue) return false;
                                    if (daliValue.ClassCode != (int)DALIClassCodes.Proxy) return false;
                                    return true;
                                })
                                .SelectMany(x =>
                                    DynamicData.DataHelper.ParseBytesToDaliShortAddressGroups(
                                        ((DaliValue)x)?.AvailableDevices ??
                                        Array.Empty<int>()))
                                .Select(x => x == null ? Array.Empty<int>() : x)
                                .ToArray();

                        var deviceIndexes = deviceIndexesLine.Union(deviceIndexesProxy).ToArray();

                        foreach(var cgate in cgates)
                        {
                            // Gateways without a discovered route, or whose route formats to a
                            // blank address, are left out.
                            if (!IpRouterTable.ContainsKey(cgate.Network.ToFormattedNetworkAddressString()))
                                continue;
                            var url = Core.DataHelper.ConvertNetworkAddressIntToFormattedNetworkAddressString(
                                IpRouterTable[cgate.Network.ToFormattedNetworkAddressString()]);
                            if (string.IsNullOrWhiteSpace(url)) continue;
                            // The gateway's position in the list serves as the object id.
                            // ConfigAddress and UnitAddress are those of the edited device, not of
                            // the gateway.
                            var target = new NetworkObject(cgates.IndexOf(cgate), projectname)
                            {
                                CGateWebAddress = url,
                                CGateWebPort = 10001,
                                ConfigAddress = networkaddress,
                                UnitAddress = deviceaddress
                            };

                            // Each int becomes four bytes in machine byte order, so on a
                            // little-endian machine [3, 5] is sent as 03 00 00 00 05 00 00 00. The
                            // line index is one-based here. Gateways are awaited one after
                            // another, so a throw stops the remaining gateways.
                            await target.SetDaliProperty(NetworkEditor.Services.DaliService.DaliApi.DaliVariable
                                .line_params_availabledevices, NetworkEditor.Services.DaliService.DaliApi.DaliDataType
                                .byteArray,
                                linenumberindex + 1,
                                0,
                                deviceIndexes.SelectMany(BitConverter.GetBytes).ToList());
                        }
                    } // if cgates
                } // if IpRouterTable
            }
        });

        Log.Trace("Exited (SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)");
    }
#endif

    // Another version of SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync (needs NetworkDiscoveryService,
    // NetworkEditorHelper and MainWindowViewModel.IsEmbeddedNetwork, which no part holds); the one built is the local function
    // of SaveDaliChannelNetworkObjectAsync(IPropertyEditorObject, ...) in PropertyEditorService.DaliExtractAndCancel.cs.
#if OTHER_VERSION
    async Task SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync(string projectname,
        int networkaddress,
        int deviceaddress, DaliDevice daliDevice)
    {
        Log.Trace("Entered (SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)");

        await await Observable.Start(async () =>
        {
            // The result is only logged; the description refresh below runs either way.
            var result = await ExtractDeviceToNetwork(projectname, networkaddress,
                deviceaddress, daliDevice.LineNumber, daliDevice.ShortAddress);
            Log.Trace($"Result from ExtractDeviceToNetwork = {(result ? "Success" : "Failure")}");

            var network = string.Empty;

            NetworkObject? networkObject = null;
            var networks = await NetworkDiscoveryService.LoadNetworksAsync(projectname);
            if (networks != null)
            {
                // The first network whose ConfigAddress matches is used.
                networkObject = networks.FirstOrDefault(a => a.ConfigAddress == networkaddress);

                if (networkObject != null)
                    network = $@"{projectname}.ross.{networkObject.RootPathKey}";
            }

            var ipRouterTable = await NetworkDiscoveryService.DiscoverNetworkAndUnitRoutesAsync(projectname);

            // Route discovery above has already run even when this returns.
            if (string.IsNullOrEmpty(network) || (networkObject == null)) return;

            if (!MainWindowViewModel.IsEmbeddedNetwork(networkaddress, deviceaddress))
            {
                // An empty or missing route table is logged at info level and ends the refresh.
                if (ipRouterTable == null || !ipRouterTable.Any())
                {
                    Log.Info(Constants.argCouldNotDiscoverIPProjectdDevice);
                }
                else
                {
                    IEnumerable<NetworkObject>? cgateTreeViews = NetworkEditorHelper
                        .FlattenCgateTreeList(await NetworkDiscoveryService.LoadNetworksAsync(projectname)).ToArray();
                    if (!cgateTreeViews.Any())
                    {
                        Log.Info(Constants.argCouldNotDiscoverIPProjectdDevice);
                    }
                    else
                    {
                        // Gateways are queried in parallel on the thread pool, and any one that
                        // finds the network overwrites the shared description.
                        var tasks = cgateTreeViews.Select(async cgateTreeView =>
                        {
                            await Task.Run(() =>
                            {
                                if (!ipRouterTable.ContainsKey(cgateTreeView.Network.ToFormattedNetworkAddressString()))
                                    return;
                                var url = Core.DataHelper.ConvertNetworkAddressIntToFormattedNetworkAddressString(
                                    ipRouterTable[cgateTreeView.Network.ToFormattedNetworkAddressString()]);

                                if (string.IsNullOrWhiteSpace(url)) return;
                                var nobject =
                                    NetworkDiscoveryService
                                        .DiscoverLightingApplicationAndChildNetworks(url, networkaddress);
                                if (nobject != null)
                                    networkObject.Description = nobject.Description;
                            });
                        });
                        await Task.WhenAll(tasks.ToArray());
                    }
                }
            }
        }, schedulerService.Dispatcher);
    }
#endif

    // Called only by the other-version SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync below; needs NetworkDiscoveryService and NetworkEditorHelper, which no part holds.
#if OTHER_VERSION
    /// <summary>
    /// Backs up the extract file for this line and short address, then reloads the project
    /// networks. Returns whether the extract file exists afterwards.
    /// </summary>
    async Task<bool> ExtractDeviceToNetwork(string project, int network, int device, int linenumberindex,
        int shortaddress)
    {
        var cgateInstancesOfNetwork = NetworkEditorHelper.FlattenCgateTreeList(await
                NetworkDiscoveryService.LoadNetworksAsync(project))
            .Where(cgate => cgate.ConfigAddress == network).ToList();
        // 1. Locate the RossFile.ross file in the current project
        var FileLocation = NetworkDiscoveryService.BuildProjectFileDefinition(project);
        bool succeeded;
        // 2. Derive a name for the new file that is to be created as part of this feature 
        var ExtractFileLocation = string.Format("{0}_Line_{1}_ShortAddress_{2}_DaliDevice.dd", FileLocation,
            linenumberindex, shortaddress);
        // 3. Backup the file - to avoid file locked might require thread sleep(10000) 
        //below may result in file locked issue but needs testing on a windows server
        var ExtractFileBackupLoc =
            string.Format("{0}_backup", ExtractFileLocation); /* no file extension */

        // Overwrites any earlier backup. Move throws when the extract file does not exist, and
        // that exception leaves this method.
        File.Move(ExtractFileLocation, ExtractFileBackupLoc, true);
        //appears to be a natural process to call this as it registers networks in the container
        await NetworkDiscoveryService.LoadNetworksAsync(project);
        // The extract file was just moved away, so this is true only if the network reload has
        // written it again.
        if (System.IO.File.Exists(ExtractFileLocation))
            succeeded = true;
        else
            succeeded = false;
        return succeeded;
    }
#endif

    // Called nowhere; from another version (needs IPropertyEditorObject.GetModifiedProperties, which no part holds).
#if OTHER_VERSION
    public async Task<bool> SaveDALIRangeAsync(IPropertyEditorObject device, PropertyEditorSaveArgs args)
    {
        Log.Trace("Entered");
        // Only DALI devices are handled; any other editor object reports failure without sending
        // anything.
        if (device is not DaliDevice daliDevice) return false;
        try
        {
            // perform cgate specific restrictions
            daliDevice.RecoveryLevel = Math.Clamp(daliDevice.RecoveryLevel, daliDevice.MinimumLevel, daliDevice.MaximumLevel);
            var modifieddali = ((IPropertyEditorObject)daliDevice).GetModifiedProperties();
            // Nothing modified means success with no controller command and no gateway push.
            if (modifieddali.Count > 0)
            {
                try
                {
                    // Failures here are logged with the device type and reported as false. The
                    // outer catch only sees failures from reading the modified properties.
                    await SaveDaliChannelNetworkObjectAsync(daliDevice, args, modifieddali);
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception {ex.Message} caught while processing {device.GetType().Name}");
                    return false;
                }
            } // if modifieddali
            else
            {
                return true;
            }

            Log.Trace("inner save daliValueObject successfully");
            return true;
        }
        catch (Exception ex)
        {
            Log.Error($"PropertyEditorService.SaveDALIRangeAsync -> Error: {ex.Message}");
        }
        finally
        {
            Log.Trace("Exited");
        }

        // Reached only after the outer catch has logged an error.
        return false;
    }
#endif
}
