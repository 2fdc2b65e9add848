/*
 * Copies one DALI ballast's scanned data from the network tree (/cdg) into a project channel in
 * the catalog (/catalog), using CGate get and set commands in a single session. The method first
 * finds the ballast's item index from its short address. It then reads the project's current
 * common, emergency and LED parameters before writing anything. Next it copies device types,
 * unmatched device types, GTIN/serial and read-only parameters across as raw JSON. Emergency and
 * LED parameters are merged from project and network values, and when the ballast's physical
 * minimum is above the project's minimum level, the level limits are raised and the scene levels
 * are rescaled.
 */
using Flurl;

using Newtonsoft.Json;

using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Services;
using IxneNor.CBus.CGate.CommandApi;

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DynamicData.Binding;
using GongSolutions.Wpf.DragDrop;
using IxneNor.CBus.Language;
using Exception = System.Exception;

namespace IxneNor.CBus.Commission.Services
{
    public partial class DeviceService : BaseDataService, IDeviceService
    {
        /// <summary>
        /// Reconciles one channel with the ballast at shortAddress on the same line. lineIndex,
        /// deviceIndex and channelIndex pick the project channel that receives every write. Throws
        /// ReconcileException when the ballast can't be found, the project channel has no common
        /// parameters, or a required network read deserializes to null; writes already sent stay in
        /// place.
        /// </summary>
        private async Task ExtractCascadeReconciledDeviceAsync(
            string sessionId,
            int lineIndex,
            int deviceIndex,
            int channelIndex,
            int shortAddress
        )
        {
            Log.Trace("Entered ExtractCascadeReconciledDeviceAsync");
            try
            {
                // Project-side target: every set command below writes under this path, while reads
                // of network data use ecgPath.
                var channelPath = $"/catalog/line[{lineIndex}]/device[{deviceIndex}]/channels[{channelIndex}]/daliEcg";

                // The filter selects the ballast by its short address attribute. Item1 of the
                // result is the text from which the positional ecg index is parsed.
                var ecgShortAddress = await CGate.SendDaliGetPathAndValueCommandAsync(
                    sessionId,
                    $"/cdg/line[{lineIndex}]/ecg[@shortAddress={shortAddress}]/shortAddress");

                string ecgPath;
                // If no index can be parsed, no ballast with this short address exists on the
                // line, so the error names the network as the misconfigured side.
                if (DataHelper.TryParseDynamicItemNum(ecgShortAddress.Item1, out int item))
                {
                    ecgPath = $"/cdg/line[{lineIndex}]/ecg[{item}]";
                }
                else
                {
                    Log.Error("Ecg short address not found ExtractCascadeReconciledDeviceAsync");
                    throw new ReconcileException(
                        string.Format(Networks.Error_Dali_Cascade_InvalidConfig, Networks.Network)
                    );
                }

                // The project's common parameters are read before any write. Their minimum and
                // maximum levels are the old limits used later to rescale the scenes.
                var commonParamsResponse = await CGate.SendDaliGetCommandAsync(
                    sessionId,
                    channelPath + "/commonParams102");
                var daliCommonParamsResponse = DaliJsonConvert.DeserializeObject<DALICommonParamsResponse>(
                    commonParamsResponse);
                // A null result means the project channel itself has no usable configuration, so
                // the error names the project rather than the network.
                if (daliCommonParamsResponse is null)
                {
                    Log.Error("Illegal ProjectDevice configuration ExtractCascadeReconciledDeviceAsync");
                    throw new ReconcileException(
                        string.Format(Networks.Error_Dali_Cascade_InvalidConfig, Common.Project)
                    );
                }

                // The project's emergency parameters are captured here, before the emergency
                // section below overwrites that path. A null result is allowed and selects the
                // plain network copy later.
                var emergencyParamsResponse202 = await CGate.SendDaliGetCommandAsync(
                    sessionId,
                    channelPath + "/emergencyParams202");
                var dALIEmergencyParams202Response =
                    DaliJsonConvert
                        .DeserializeObject<DALIEmergencyParams202Response>(emergencyParamsResponse202);

                // LED parameters are captured early for the same reason; null falls back to the
                // network values.
                var ledParamsResponse207 = await CGate.SendDaliGetCommandAsync(
                    sessionId,
                    channelPath + "/ledParams207");
                var dALILedParamsResponse207 =
                    DaliJsonConvert
                        .DeserializeObject<DALILedParams207Response>(ledParamsResponse207);

                // Device types reported by the ballast decide which of the optional emergency and
                // LED sections run.
                var deviceTypeResult = await CGate.SendDaliGetCommandAsync(
                    sessionId,
                    $"{ecgPath}/deviceTypes",
                    CommandPriority.Low);

                var supportedDeviceTypes =
                    DaliJsonConvert.DeserializeObject<DALISupportedDeviceTypeResponse>(deviceTypeResult);

                // Without a device type list, the two Contains checks below cannot be evaluated,
                // so the reconcile stops and reports an incomplete scan.
                if (supportedDeviceTypes == null || supportedDeviceTypes.DeviceTypes == null)
                {
                    Log.Error(
                        "Supported DeviceTypes has not been read, ie. scan not complete ExtractCascadeReconciledDeviceAsync");
                    throw new ReconcileException(string.Format(
                        Networks.Error_Dali_Cascade_IncompleteScan,
                        nameof(DALISupportedDeviceTypeResponse)));
                }

                // The raw JSON string is written unchanged, so the project holds exactly what the
                // network returned.
                await CGate.SendDaliSetCommandAsync(
                    sessionId,
                    $"{channelPath}/deviceTypes",
                    deviceTypeResult,
                    CommandPriority.Low);

                // Unmatched device types are copied without any null or parse check; whatever text
                // comes back is written.
                var unmatchedDeviceTypesResult = await CGate.SendDaliGetCommandAsync(
                    sessionId,
                    $"{ecgPath}/unmatchedDeviceTypes",
                    CommandPriority.Low);

                await CGate.SendDaliSetCommandAsync(
                    sessionId,
                    $"{channelPath}/unmatchedDeviceTypes",
                    unmatchedDeviceTypesResult,
                    CommandPriority.Low);

                // GTIN and serial are copied raw in the same get-then-set pattern.
                var gtinSerialResponse = await CGate.SendDaliGetCommandAsync(
                    sessionId,
                    $"{ecgPath}/gtinSerial",
                    CommandPriority.Low);

                await CGate.SendDaliSetCommandAsync(
                    sessionId,
                    $"{channelPath}/gtinSerial",
                    gtinSerialResponse,
                    CommandPriority.Low
                );

                // The read-only parameters are written to the project before they are parsed, so
                // the copy happens even if the null check below then throws.
                var commonReadOnlyParams102Response = await CGate.SendDaliGetCommandAsync(
                    sessionId,
                    $"{ecgPath}/commonReadOnlyParams102",
                    CommandPriority.Low);

                await CGate.SendDaliSetCommandAsync(
                    sessionId,
                    $"{channelPath}/commonReadOnlyParams102",
                    commonReadOnlyParams102Response,
                    CommandPriority.Low);

                var dALICommonReadOnlyParams102Response =
                    DaliJsonConvert
                        .DeserializeObject<DALICommonReadOnlyParams102Response>(commonReadOnlyParams102Response);
                if (dALICommonReadOnlyParams102Response == null)
                {
                    Log.Error("NewPhysMin has not been read, ie. scan not complete ExtractCascadeReconciledDeviceAsync");
                    throw new ReconcileException(string.Format(
                        Networks.Error_Dali_Cascade_IncompleteScan,
                        nameof(DALICommonReadOnlyParams102Response)));
                }

                // Physical minimum level of the real ballast, compared with the project's minimum
                // level further down.
                var newPhysMin = dALICommonReadOnlyParams102Response.PhysicalMinimumLevel;

                // Runs only for ballasts that report the emergency device type.
                if (supportedDeviceTypes.DeviceTypes.Contains(DaliDeviceType.EMERGENCY))
                {
                    var newEmergencyParamsResponse202 = await CGate.SendDaliGetCommandAsync(
                        sessionId,
                        $"{ecgPath}/emergencyParams202",
                        CommandPriority.Low);
                    var dALINewEmergencyParams202Response =
                        DaliJsonConvert
                            .DeserializeObject<DALIEmergencyParams202Response>(newEmergencyParamsResponse202);

                    // Once the emergency type is reported, its parameters must be readable; a null
                    // result is treated as an incomplete scan.
                    if (dALINewEmergencyParams202Response == null)
                    {
                        Log.Error("EmergencyParams202 has not been read, ie. scan not complete ExtractCascadeReconciledDeviceAsync");
                        throw new ReconcileException(string.Format(
                            Networks.Error_Dali_Cascade_IncompleteScan,
                            nameof(DALIEmergencyParams202Response)));
                    }

                    // With project values present, the network parameters are the base, and the
                    // level, prolong time and timeout come from the project.
                    if (dALIEmergencyParams202Response is { } projParams)
                    {
                        // The project's level is forced into the ballast's own range. For example,
                        // project level 250 with a device range of 100 to 200 gives 200.
                        dALINewEmergencyParams202Response.EmergencyLevel = Math.Clamp(
                            projParams.EmergencyLevel,
                            dALINewEmergencyParams202Response.EmergencyMin,
                            dALINewEmergencyParams202Response.EmergencyMax);
                        dALINewEmergencyParams202Response.ProlongTime = projParams.ProlongTime;
                        dALINewEmergencyParams202Response.Timeout = projParams.Timeout;
                        var setEmergencyParams202ReponseSerialized =
                            DaliJsonConvert.SerializeObject(dALINewEmergencyParams202Response);

                        await CGate.SendDaliSetCommandAsync(
                            sessionId,
                            $"{channelPath}/emergencyParams202",
                            setEmergencyParams202ReponseSerialized,
                            CommandPriority.Low);
                    }
                    else
                    {
                        // With no project values, the network's emergency parameters replace the
                        // project's unchanged.
                        Log.Warn("EmergencyParams202 has not been set in project device. Overwriting from network. ExtractCascadeReconciledDeviceAsync");
                        await CGate.SendDaliSetCommandAsync(
                            sessionId,
                            $"{channelPath}/emergencyParams202",
                            newEmergencyParamsResponse202,
                            CommandPriority.Low);
                    }

                    // Emergency status has no project-side counterpart to merge, so it is copied
                    // straight from the network.
                    var emergencyStatus202Response = await CGate.SendDaliGetCommandAsync(
                        sessionId,
                        $"{ecgPath}/emergencyStatus202",
                        CommandPriority.Low);

                    await CGate.SendDaliSetCommandAsync(
                        sessionId,
                        $"{channelPath}/emergencyStatus202",
                        emergencyStatus202Response,
                        CommandPriority.Low
                    );
                }

                // Runs only for ballasts that report the LED device type.
                if (supportedDeviceTypes.DeviceTypes.Contains(DaliDeviceType.LED))
                {
                    var newLedParamsResponse207 = await CGate.SendDaliGetCommandAsync(
                        sessionId,
                        $"{ecgPath}/ledParams207",
                        CommandPriority.Low);

                    var dALINewLedParamsResponse207 =
                        DaliJsonConvert
                            .DeserializeObject<DALILedParams207Response>(newLedParamsResponse207);

                    if (dALINewLedParamsResponse207 == null)
                    {
                        Log.Error("LedParams207 has not been read, ie. scan not complete ExtractCascadeReconciledDeviceAsync");
                        throw new ReconcileException(string.Format(
                            Networks.Error_Dali_Cascade_IncompleteScan,
                            nameof(DALILedParams207Response)));
                    }

                    if (dALILedParamsResponse207 is { } projParams) // if the commission project has values
                    {
                        // Only the dimming curve is taken from the project, falling back to
                        // LOGARITHMIC when the project has none. All other LED fields keep the
                        // network values.
                        dALINewLedParamsResponse207.DimmCurve =
                            projParams.DimmCurve ?? DaliConstants.DaliDimmingCurveType.LOGARITHMIC.ToString();
                        var setledParams207ReponseSerialized =
                            DaliJsonConvert.SerializeObject(dALINewLedParamsResponse207);

                        await CGate.SendDaliSetCommandAsync(
                            sessionId,
                            $"{channelPath}/ledParams207",
                            setledParams207ReponseSerialized,
                            CommandPriority.Low);
                    }
                    else
                    {
                        // No project LED values exist, so the network's values are written
                        // unchanged.
                        Log.Warn("LedParams207 has not been set in project device. Overwriting from network. ExtractCascadeReconciledDeviceAsync");
                        await CGate.SendDaliSetCommandAsync(
                            sessionId,
                            $"{channelPath}/ledParams207",
                            newLedParamsResponse207,
                            CommandPriority.Low);
                    }
                }

                // minLevel is the project's original minimum. It is kept separate from the raised
                // minimumLevel below because scene rescaling needs both.
                var minLevel = daliCommonParamsResponse.minimumLevel;
                // Levels are adjusted only when the ballast cannot dim as low as the project asks.
                // For example, physical minimum 170 with project minimum 100 is out of range; 90
                // against 100 is not, and then no common parameters or scenes are written.
                var isMinimumLevelOutOfRange = newPhysMin > minLevel;
                if (isMinimumLevelOutOfRange)
                {
                    var oldmaxLevel = daliCommonParamsResponse.maximumLevel;

                    // With project minimum 100 and physical minimum 170, minimumLevel becomes 170.
                    // The maximum is then held between that and 254, so an old maximum of 150
                    // becomes 170 and one of 254 stays 254.
                    var minimumLevel = Math.Clamp(minLevel, newPhysMin, 254);
                    var maximumLevel = Math.Clamp(oldmaxLevel, minimumLevel, 254);
                    // A value of 255 is passed through unclamped. Any other value is pulled into
                    // the new range; for example, recovery 120 with a range of 170 to 254 becomes
                    // 170.
                    var realRecoveryLevel = daliCommonParamsResponse.recoveryLevel != 255
                        ? Math.Clamp(daliCommonParamsResponse.recoveryLevel, minimumLevel, maximumLevel)
                        : 255;
                    var realFailureLevel = daliCommonParamsResponse.failureLevel != 255
                        ? Math.Clamp(daliCommonParamsResponse.failureLevel, minimumLevel, maximumLevel)
                        : 255;

                    // Group and scene membership masks are carried over from the project; only the
                    // four level fields take new values.
                    var newCommonParams102 = new DALICommonParamsResponse
                    {
                        groupMembershipBitmask16 = daliCommonParamsResponse.groupMembershipBitmask16,
                        sceneMembershipBitmask16 = daliCommonParamsResponse.sceneMembershipBitmask16,
                        minimumLevel = minimumLevel,
                        maximumLevel = maximumLevel,
                        recoveryLevel = realRecoveryLevel,
                        failureLevel = realFailureLevel
                    };

                    var setcommonParams102Reponse = DaliJsonConvert.SerializeObject(newCommonParams102);
                    await CGate.SendDaliSetCommandAsync(
                        sessionId,
                        $"{channelPath}/commonParams102",
                        setcommonParams102Reponse,
                        CommandPriority.Low);

                    // Sixteen scene slots start at 254. Any slot the read does not supply,
                    // including a null entry or a null array, keeps that value.
                    var proposedScenes = Enumerable.Repeat(254, 16).ToArray();

                    var getScenesResult = await CGate.SendDaliGetCommandAsync(
                        sessionId,
                        $"{channelPath}/scene",
                        CommandPriority.Low);

                    // The scenes are read from the project channel, not the network, because they
                    // are rescaled from the project's old limits.
                    var scenesLevel = DaliJsonConvert.DeserializeObject<DALISceneLevel[]>(getScenesResult);
                    if (scenesLevel is not null)
                    {
                        for (var i = 0; i < scenesLevel.Length; i++)
                        {
                            var scene = scenesLevel[i];
                            if (scene is not null)
                            {
                                proposedScenes[i] = scene.Level;
                            }
                        }
                    }

                    var newScenes = new DALISceneLevel[16];
                    // Each scene level is converted to a C-Bus level through the old limits
                    // (minLevel, oldmaxLevel), normalised, and converted back to DALI through the
                    // new limits (minimumLevel, maximumLevel).
                    for (var i = 0; i < proposedScenes.Length; i++)
                    {
                        var level = proposedScenes[i];
                        var trueCbusLevel
                            = DaliLevelHelper.DaliLevelToCbusLevel(minLevel, oldmaxLevel, level);
                        var normalisedCbusLevel
                            = DaliLevelHelper.CbusLevelToNormalisedCbusLevel(trueCbusLevel);
                        var adjustDaliLevel
                            = DaliLevelHelper.CbusLevelToDaliLevel(minimumLevel, maximumLevel, normalisedCbusLevel);
                        newScenes[i] = new DALISceneLevel { Level = adjustDaliLevel };
                    }

                    // All sixteen slots are written back, including those that kept the 254
                    // default.
                    var setSceneString = DaliJsonConvert.SerializeObject(newScenes);
                    await CGate.SendDaliSetCommandAsync(
                        sessionId,
                        $"{channelPath}/scene",
                        setSceneString,
                        CommandPriority.Low);
                }
            }
            finally
            {
                // Runs on both normal exit and a thrown ReconcileException, so every entry trace
                // is paired with an exit trace.
                Log.Trace("Exited ExtractCascadeReconciledDeviceAsync");
            }
        }
    }
}
