/*
 * Checks a DALI control gear's data and asks a C-Bus unit about power supply support, both through
 * the CGate connection. The DALI check finds the gear on a line by its short address, reads its
 * full record and throws a ReconcileException naming the first parameter block that has not been
 * read. The power supply scan syncs the unit, locks the network queue, opens a poll queue for the
 * unit and reads one value. It releases the poll session and then the network lock in nested
 * finally blocks, in the reverse order they were taken.
 */
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Core.Exceptions;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.Services;

public partial class DeviceService : BaseDataService, IDeviceService
{
    /// <summary>
    /// Returns normally only when every required block is present. The checks run in a fixed order:
    /// supported device types, CommonReadOnlyParams102, CommonParams102, scenes, then LedParams207
    /// and EmergencyParams202, so the exception names the first gap found.
    /// </summary>
    private async Task ExtractDaliDevice_PreValidateLineDeviceAsync(string sessionId, int lineIndex, int shortAddress)
    {
        Log.Trace("Entered ExtractDaliDevice_PreValidateLineDeviceAsync");
        try
        {

            var deviceTypeAndParentChildPath =
                await CGate.SendDaliGetPathAndValueCommandAsync(
                    sessionId,
                    $"/cdg/line[{lineIndex}]/ecg[@shortAddress={shortAddress}]/shortAddress");
            var deviceTypePath = deviceTypeAndParentChildPath.Item1;

            // If no item number can be parsed from the path returned for the short-address lookup,
            // the gear is treated as not found and an invalid-config error is raised rather than a
            // missing-block one.
            if (!DataHelper.TryParseDynamicItemNum(deviceTypePath, out var itemNum))
            {
                Log.Error("Ecg short address not found ExtractDaliDevice_PreValidateLineDeviceAsync");
                throw new ReconcileException(string.Format(Language.Networks.Error_Dali_Cascade_InvalidConfig,
                    Language.Networks.Network));
            }

            // The full record is addressed by the parsed item index, not by the short address used
            // in the lookup.
            var ecgPath = $"/cdg/line[{lineIndex}]/ecg[{itemNum}]";
            deviceTypePath = null;

            var ecgJson = await CGate.SendDaliGetCommandAsync(sessionId, ecgPath);
            var ecgResponse = DaliJsonConvert.DeserializeObject<DaliEcgResponse>(ecgJson);
            if (ecgResponse == null)
            {
                Log.Error("Ecg null object ExtractDaliDevice_PreValidateLineDeviceAsync");
                throw new ReconcileException(string.Format(Language.Networks.Error_Dali_Cascade_InvalidConfig,
                    Language.Networks.Network));
            }

            var supportedDeviceTypeResponse = ecgResponse.DeviceTypes;
            if (supportedDeviceTypeResponse == null ||
                supportedDeviceTypeResponse.DeviceTypes == null)
            {
                Log.Error(
                    "Supported DeviceTypes has not been read, ie. quick scan not complete ExtractDaliDevice_PreValidateLineDeviceAsync");
                throw new ReconcileException(string.Format(Language.CGate.Error_Dali_Reconcile_FailedExtractValidate,
                    "DALISupportedDeviceTypeResponse"));
            }

            if (ecgResponse.CommonReadOnlyParams102 == null)
            {
                Log.Error(
                    "CommonReadOnlyParams102 has not been read, ie. quick scan not complete ExtractDaliDevice_PreValidateLineDeviceAsync");
                throw new ReconcileException(string.Format(Language.CGate.Error_Dali_Reconcile_FailedExtractValidate,
                    "CommonReadOnlyParams102"));
            }

            if (ecgResponse.CommonParams102 == null)
            {
                Log.Error(
                    "CommonParams102 has not been read, ie. full scan not complete ExtractDaliDevice_PreValidateLineDeviceAsync");
                throw new ReconcileException(string.Format(Language.CGate.Error_Dali_Reconcile_FailedExtractValidate,
                    "CommonParams102"));
            }

            // An empty scene array fails just like a null one. So does an array holding any null
            // entry, so a partly read scene table is rejected.
            if (ecgResponse.Scene is not { Length: > 0 } || ecgResponse.Scene.Any(x => x == null))
            {
                Log.Error("Scene has not been read, ie. full scan not complete ExtractDaliDevice_PreValidateLineDeviceAsync");
                throw new ReconcileException(string.Format(Language.CGate.Error_Dali_Reconcile_FailedExtractValidate,
                    "Scene"));
            }

            // Type-specific blocks are only required when the gear lists that device type. A gear
            // without LED in its list passes even though LedParams207 is null.
            if (supportedDeviceTypeResponse.DeviceTypes.Contains(DaliDeviceType.LED) && ecgResponse.LedParams207 == null)
            {
                Log.Error(
                    "LedParams207 has not been read, ie. full scan not complete ExtractDaliDevice_PreValidateLineDeviceAsync");
                throw new ReconcileException(string.Format(Language.CGate.Error_Dali_Reconcile_FailedExtractValidate,
                    "LedParams207"));
            }

            if (supportedDeviceTypeResponse.DeviceTypes.Contains(DaliDeviceType.EMERGENCY) &&
                ecgResponse.EmergencyParams202 == null)
            {
                Log.Error(
                    "EmergencyParams202 has not been read, ie. full scan not complete ExtractDaliDevice_PreValidateLineDeviceAsync");
                throw new ReconcileException(string.Format(Language.CGate.Error_Dali_Reconcile_FailedExtractValidate,
                    "EmergencyParams202"));
            }

            ecgPath = null;
            ecgJson = null;
            ecgResponse = null;
            supportedDeviceTypeResponse = null;
        }
        finally
        {
            Log.Trace("Exited ExtractDaliDevice_PreValidateLineDeviceAsync");
        }
    }

    /// <summary>
    /// Returns true when the unit's CBusPowerSupplyControl value converts to 1 or more and false
    /// when it converts to 0. Returns null when the lock fails, when the get returns null, or when
    /// any step after the lock throws.
    /// </summary>
    public async Task<bool?> ScanInstalledPowerSuppliesAsync(int networkAddress, int unitAddress)
    {
        var project = projectservice.CurrentProject.Name;
        var source = $"{networkAddress}/p/{unitAddress}";

        // The sync is sent before the lock is taken. An exception here propagates to the caller
        // instead of becoming null.
        await CGate.SendPSyncCommandAsync(source);

        // The poll queue name appends the unit address to this name, so each unit's poll session
        // is nested under its network's queue.
        var networkQueue = $"SLCCv2_NetQueue_{project}_N{networkAddress}";
        try
        {
            // When the lock fails, the method returns before entering the try whose finally
            // unlocks, so no unlock is sent for a lock that was never taken.
            await CGate.SendPPLockCommandAsync(networkQueue, networkAddress, false,
                CommandPriority.HighPriorityDeploymentCommand);
        }
        catch (Exception ex)
        {
            Log.Error(ex, Language.DeploymentQueue.Job_Error_LockFailed);
            return null;
        }

        try
        {
            try
            {
                var pollQueue = $"{networkQueue}_U{unitAddress}";
                await CGate.SendPPStartCommandAsync(pollQueue, networkQueue,
                    CommandPriority.HighPriorityDeploymentCommand);

                try
                {
                    var path = $"//{project}/p/{networkAddress}/{unitAddress}";
                    await CGate.SendPPLoadCommand(pollQueue, path, false,
                        CommandPriority.HighPriorityDeploymentCommand);

                    var deviceInfo =
                        await CGate.SendPPGetCommandAsync(pollQueue, "CBusPowerSupplyControl",
                            CommandPriority.HighPriorityDeploymentCommand);

                    bool? supportsHardwiredPowerSupply = null;
                    if (deviceInfo != null)
                    {
                        // Only the first returned entry is used; it is converted with a base
                        // argument of 16.
                        var needsPowerSupply = DataHelper.ConvertToInteger(deviceInfo.FirstOrDefault().Value, 16);
                        supportsHardwiredPowerSupply = needsPowerSupply >= 1;
                    }

                    return supportsHardwiredPowerSupply;
                }
                finally
                {
                    // Ends the poll session before the outer finally unlocks the network. If
                    // ending the session throws, the catch below turns the result into null even
                    // after a value was computed.
                    await CGate.SendPPEndCommandAsync(pollQueue, CommandPriority.HighPriorityDeploymentCommand);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return null;
            }
        }
        finally
        {
            // Runs on every path once the lock has succeeded, including the null returns from the
            // catch.
            await CGate.SendPPUnlockAsync(networkQueue, CommandPriority.HighPriorityDeploymentCommand);
        }
    }
}
