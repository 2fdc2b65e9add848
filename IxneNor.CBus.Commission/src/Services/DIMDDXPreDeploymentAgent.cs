/*
 * Decides whether a multi-channel dimmer may be deployed by comparing each channel's dimming mode
 * as stored in the project with the mode reported by the unit's firmware. Either overload reads
 * both sets of modes and the firmware's per-channel mode-overridden flags, then rejects the dimmer
 * if any set's count differs from the channel count given at construction. When the modes agree,
 * the firmware flags are written back unchanged. When they differ, a conflict window is shown; if
 * the user confirms, a merged flag list is written. Project writes go through a parameter session
 * on the device's database record, and the second overload also updates the in-memory dimmer's
 * initial attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.Commission.Services
{
    internal class DIMDDXPreDeploymentAgent : BaseService
    {
        /// <summary>
        /// Expected channel count; every software mode list, firmware mode list and firmware flag
        /// list must have exactly this many entries, and channel loops run from 0 to this value
        /// minus one.
        /// </summary>
        protected int supportedChannels;

        private readonly IDeviceService deviceService;
        private readonly ICGateService cgateService;

        internal DIMDDXPreDeploymentAgent(int channelCount)
        {
            supportedChannels = channelCount;
            cgateService = Splat.Locator.Current.GetService<ICGateService>();
            deviceService = Splat.Locator.Current.GetService<IDeviceService>();
        }

        internal async Task<bool> ArePreDeploymentActionsComplete(string projectName, string deviceName, int networkAddress, int unitAddress)
        {
            // The device record id is used only in the "/db/!" paths of the parameter sessions
            // below.
            var deviceOid = await deviceService.GetDeviceOidAsync(networkAddress, unitAddress);

            // Project modes are read before the sync command is sent, and the firmware modes and
            // flags are read after it.
            var dimmingModesConfiguredInSoftware = await GetDimmingModeFromDeviceInSoftware(projectName, networkAddress, unitAddress, deviceOid);

            await cgateService.SendQSyncCommandAsync(projectName, networkAddress, unitAddress);

            var dimmingModesConfiguredInFirmware = await GetDimmingModeFromDeviceFirmware(networkAddress, unitAddress);

            var modeOverridenFlagConfiguredInFirmware = await GetDimmingModeOverridenFlagFromDeviceFirmware(networkAddress, unitAddress);

            // A short list here also covers an empty or missing response, because the readers
            // return an empty or partial list instead of throwing.
            if (dimmingModesConfiguredInSoftware.Count() != supportedChannels)
            {
                Log.Info("Count of dimming modes from channels of dimmer in software not equal to supported channel counts in dimmer");
                return false;
            }
            if (dimmingModesConfiguredInFirmware.Count() != supportedChannels)
            {
                Log.Info("Count of dimming modes from channels of dimmer in firmware not equal to supported channel counts in dimmer");
                return false;
            }
            if (modeOverridenFlagConfiguredInFirmware.Count() != supportedChannels)
            {
                Log.Info("Count of mode overriden flags from channels of dimmer in firmware not equal to supported channel counts in dimmer");
                return false;
            }

            // Equal modes need no user decision, so the firmware flags are saved into the project
            // as they are.
            if (AreDimmingModesInChannelSameInSoftwareAndFirmware(dimmingModesConfiguredInSoftware, dimmingModesConfiguredInFirmware))
            {
                await UpdateProjectDeviceWithModeOverridenFlag(projectName, networkAddress, unitAddress, deviceOid,
                    modeOverridenFlagConfiguredInFirmware);
                return true;
            }

            var conflictModel = new DimmingModeConflictModel
            {
                UnitAddress=unitAddress,
                DimmerName = deviceName,
                DimmerChannelInfo = GetDimmerChannelInfo().ToList(),
                SoftwareDimmingModes = dimmingModesConfiguredInSoftware.ToList(),
                NetworkDimmingModes = dimmingModesConfiguredInFirmware.ToList(),
            };

            // An empty result means the user cancelled the conflict window, since a confirmed
            // result has one entry per software channel.
            var modeOverridenFlagToUpdateInDevice = await GetModeOverridenFlagToUpdateInChannels(conflictModel, modeOverridenFlagConfiguredInFirmware);

            if (!modeOverridenFlagToUpdateInDevice.Any())
            {
                Log.Info("user do not want to proceed with deployment, so no mode overriden flag to update in device.");
                return false;
            }

            await UpdateProjectDeviceWithModeOverridenFlag(projectName, networkAddress, unitAddress, deviceOid,
                modeOverridenFlagToUpdateInDevice);
            return true;
        }

        /// <summary>
        /// Works from the dimmer object loaded in the property editor; isMatched says whether a
        /// project database record exists, which decides whether the database is written or only
        /// the in-memory attributes.
        /// </summary>
        internal async Task<bool> ArePreDeploymentActionsComplete(string projectName, IPropertyEditorObject peObject, bool isMatched)
        {
            // Only BaseDIMDDX dimmers continue; any other object makes the check fail rather than
            // being skipped.
            if (peObject is not CBusDevice cbusDevice)
                return false;
            if (cbusDevice is not BaseDIMDDX dimmer)
                return false;

            // A dimmer that is neither on the network nor matched cannot be compared, so it fails
            // the check.
            if (!cbusDevice.IsNetworkDevice && !isMatched)
            {
                return false;
            }

            // Without a match there is no database record; the empty id is never used because
            // every database write below is guarded by isMatched.
            var deviceOid = isMatched ? await deviceService.GetDeviceOidAsync(cbusDevice.NetworkAddress, cbusDevice.UnitAddress) : string.Empty;

            var dimmingModesConfiguredInSoftware = GetDimmingModeForDimmerLoadedInPE(dimmer);

            await cgateService.SendQSyncCommandAsync(projectName, cbusDevice.NetworkAddress, cbusDevice.UnitAddress);

            var dimmingModesConfiguredInFirmware = await GetDimmingModeFromDeviceFirmware(cbusDevice.NetworkAddress, cbusDevice.UnitAddress);

            var modeOverridenFlagConfiguredInFirmware = await GetDimmingModeOverridenFlagFromDeviceFirmware(cbusDevice.NetworkAddress, cbusDevice.UnitAddress);

            if (dimmingModesConfiguredInSoftware.Count() != supportedChannels)
            {
                Log.Info("Count of dimming modes from channels of dimmer in software not equal to supported channel counts in dimmer");
                return false;
            }
            if (dimmingModesConfiguredInFirmware.Count() != supportedChannels)
            {
                Log.Info("Count of dimming modes from channels of dimmer in firmware not equal to supported channel counts in dimmer");
                return false;
            }
            if (modeOverridenFlagConfiguredInFirmware.Count() != supportedChannels)
            {
                Log.Info("Count of mode overriden flags from channels of dimmer in firmware not equal to supported channel counts in dimmer");
                return false;
            }

            if (AreDimmingModesInChannelSameInSoftwareAndFirmware(dimmingModesConfiguredInSoftware, dimmingModesConfiguredInFirmware))
            {
                if (isMatched)
                {
                    await UpdateProjectDeviceWithModeOverridenFlag(projectName, cbusDevice.NetworkAddress, cbusDevice.UnitAddress, deviceOid,
                    modeOverridenFlagConfiguredInFirmware);
                }

                // The in-memory dimmer gets the flags whether or not a database record was
                // written.
                UpdateModeOverridenFlagInitialAttributesForDimmenr(dimmer, modeOverridenFlagConfiguredInFirmware);

                return true;
            }

            var conflictModel = new DimmingModeConflictModel
            {
                UnitAddress = cbusDevice.UnitAddress,
                DimmerName = cbusDevice.PartName,
                DimmerChannelInfo = GetDimmerChannelInfo().ToList(),
                SoftwareDimmingModes = dimmingModesConfiguredInSoftware.ToList(),
                NetworkDimmingModes = dimmingModesConfiguredInFirmware.ToList(),
            };

            var modeOverridenFlagToUpdateInDevice = await GetModeOverridenFlagToUpdateInChannels(conflictModel, modeOverridenFlagConfiguredInFirmware);

            if (!modeOverridenFlagToUpdateInDevice.Any())
            {
                Log.Info("user do not want to proceed with deployment, so no mode overriden flag to update in device.");
                return false;
            }
            if (isMatched)
            {
                await UpdateProjectDeviceWithModeOverridenFlag(projectName, cbusDevice.NetworkAddress, cbusDevice.UnitAddress, deviceOid,
                    modeOverridenFlagToUpdateInDevice);
            }
            UpdateModeOverridenFlagInitialAttributesForDimmenr(dimmer, modeOverridenFlagToUpdateInDevice);
            return true;
        }

        /// <summary>
        /// Opens a parameter session, loads the device record and reads Ch0DimmerMode,
        /// Ch1DimmerMode and so on up to the channel count. A channel whose attribute is missing is
        /// skipped, so the list comes back short and the caller's count check fails. The session is
        /// disposed when the method returns.
        /// </summary>
        private async Task<IEnumerable<DimmerChannelMode>> GetDimmingModeFromDeviceInSoftware(string projectName, int networkAddress, int unitAddress, string deviceOid)
        {
            var listOfDimmingModes = new List<DimmerChannelMode>();
            await using var session = await cgateService.StartDatabasePPSession(projectName, networkAddress, unitAddress);

            await cgateService.SendPPLoadCommand(session.SessionName, "/db/!" + deviceOid);
            for (var i = 0; i < supportedChannels; i++)
            {
                var ppattr = await cgateService.SendPPGetCommandAsync(session.SessionName, $@"Ch{i}DimmerMode");
                if (ppattr != null && ppattr.Any())
                {
                    listOfDimmingModes.Add(new DimmerChannelMode(i, Convert.ToInt32(ppattr.First().Value)));
                }
            }
            return listOfDimmingModes;
        }

        /// <summary>
        /// Takes the modes straight from the dimmer's channel objects, using each channel's own
        /// ChannelIndex, and sorts them by that index. The count is dimmer.Channels.Count, which
        /// the caller compares with the channel count.
        /// </summary>
        private IEnumerable<DimmerChannelMode> GetDimmingModeForDimmerLoadedInPE(BaseDIMDDX dimmer)
        {
            var listOfDimmingModes = new List<DimmerChannelMode>();
            for (var i = 0; i < dimmer.Channels.Count; i++)
            {
                listOfDimmingModes.Add(new DimmerChannelMode(dimmer.Channels[i].ChannelIndex, dimmer.Channels[i].DimmingMode));
            }
            return listOfDimmingModes.OrderBy(ch => ch.ChannelIndex).ToList();
        }

        /// <summary>
        /// Reads the unit's DimmerModes value at the path "network/p/unit" and splits its first
        /// response value on spaces. The position in the split becomes the channel index, so "0 2
        /// 1" gives channel 0 mode 0, channel 1 mode 2 and channel 2 mode 1. A non-numeric token
        /// makes Convert.ToInt32 throw.
        /// </summary>
        private async Task<IEnumerable<DimmerChannelMode>> GetDimmingModeFromDeviceFirmware(int networkAddress, int unitAddress)
        {
            var listOfDimmingModes = new List<DimmerChannelMode>();
            var unitpath = $@"{networkAddress}/p/{unitAddress}";
            var response = await cgateService.SendGetCommandAsync(unitpath, "DimmerModes");

            // No response gives an empty list, which the caller rejects through its count check.
            if (response == null || !response.Any())
                return listOfDimmingModes;
            var splitResponse = response.First().Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < splitResponse.Length; i++)
            {
                listOfDimmingModes.Add(new DimmerChannelMode(i, Convert.ToInt32(splitResponse[i])));
            }
            return listOfDimmingModes;
        }

        /// <summary>
        /// Same parsing as the mode read but for DimmerModeOverriddenFlags; "1 0" gives channel 0
        /// flag 1 and channel 1 flag 0.
        /// </summary>
        private async Task<IEnumerable<DimmerChannelModeOverridenFlag>> GetDimmingModeOverridenFlagFromDeviceFirmware(int networkAddress, int unitAddress)
        {
            var listOfDimmingModesOverridenFlag = new List<DimmerChannelModeOverridenFlag>();
            var unitpath = $@"{networkAddress}/p/{unitAddress}";
            var response = await cgateService.SendGetCommandAsync(unitpath, "DimmerModeOverriddenFlags");

            if (response == null || !response.Any())
                return listOfDimmingModesOverridenFlag;
            var splitResponse = response.First().Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < splitResponse.Length; i++)
            {
                listOfDimmingModesOverridenFlag.Add(new DimmerChannelModeOverridenFlag(i, Convert.ToInt32(splitResponse[i])));
            }
            return listOfDimmingModesOverridenFlag;
        }

        /// <summary>
        /// Both sides are sorted by channel index before the element-by-element comparison, which
        /// uses the equality that DimmerChannelMode defines. The software list from the editor is
        /// already sorted, and the firmware list is in split order.
        /// </summary>
        private bool AreDimmingModesInChannelSameInSoftwareAndFirmware(IEnumerable<DimmerChannelMode> dimmingChannelModeInSoftware, IEnumerable<DimmerChannelMode> dimmingChannelModeInFirmware)
        {
            return dimmingChannelModeInSoftware.OrderBy(ch => ch.ChannelIndex).SequenceEqual(dimmingChannelModeInFirmware.OrderBy(ch => ch.ChannelIndex));
        }

        /// <summary>
        /// Builds display labels that are one-based, so channel index 0 is shown as "Channel 1".
        /// </summary>
        private IEnumerable<DimmerChannelInfo> GetDimmerChannelInfo()
        {
            var list = new List<DimmerChannelInfo>();
            for (var channelIndex = 0; channelIndex < supportedChannels; channelIndex++)
            {
                list.Add(new DimmerChannelInfo(channelIndex, $@"Channel {channelIndex + 1}"));
            }
            return list;
        }

        /// <summary>
        /// Loads the device record, sets one Ch{n}DimmerModeOverriddenFlag attribute for each entry
        /// given, and saves back to the same record address. Channels missing from the list are
        /// left untouched. The save must come before the session is disposed at the end of the
        /// method.
        /// </summary>
        private async Task UpdateProjectDeviceWithModeOverridenFlag(string projectName, int networkAddress, int unitAddress, string deviceOid,
            IEnumerable<DimmerChannelModeOverridenFlag> networkDeviceModeOverridenFlag)
        {
            var sourceAddress = "/db/!" + deviceOid;
            await using var session = await cgateService.StartDatabasePPSession(projectName, networkAddress, unitAddress);

            await cgateService.SendPPLoadCommand(session.SessionName, sourceAddress);
            foreach (var x in networkDeviceModeOverridenFlag)
            {
                await cgateService.SendPPSetCommandAsync(session.SessionName, $@"Ch{x.ChannelIndex}DimmerModeOverriddenFlag", x.ModeOverridenFlag.ToString());
            }

            await cgateService.SendPPSaveCommandAsync(session.SessionName, sourceAddress, string.Empty);
        }

        /// <summary>
        /// Writes a flag for every channel from 0 to the channel count minus one. A channel with no
        /// entry in the list gets the default value of the flag's type, so its attribute is still
        /// overwritten.
        /// </summary>
        private void UpdateModeOverridenFlagInitialAttributesForDimmenr(BaseDIMDDX dimmer,
            IEnumerable<DimmerChannelModeOverridenFlag> deviceModeOverridenFlagToUpdate)
        {
            for (var channelIndex = 0; channelIndex < supportedChannels; channelIndex++)
            {
                var modeOverridenFlag = deviceModeOverridenFlagToUpdate.Where(x => x.ChannelIndex.Equals(channelIndex))
                    .Select(x => x.ModeOverridenFlag).FirstOrDefault();
                dimmer.InitialPpAttributes[$@"Ch{channelIndex}DimmerModeOverriddenFlag"] = $@"{modeOverridenFlag}";
            }
        }

        /// <summary>
        /// Returns an empty list when the user declines. Otherwise channels whose network and
        /// software entries are equal keep the firmware flag. Each remaining software channel gets
        /// a new entry whose flag is that channel's software mode value. For example, with network
        /// modes (0,1),(1,2) and software modes (0,1),(1,3), channel 0 keeps its firmware flag and
        /// channel 1 gets flag 3.
        /// </summary>
        private async Task<IEnumerable<DimmerChannelModeOverridenFlag>> GetModeOverridenFlagToUpdateInChannels(DimmingModeConflictModel conflictModel, IEnumerable<DimmerChannelModeOverridenFlag> networkDeviceModeOverridenFlag)
        {
            var userInput = await GetUserInputFromConflictWindow(conflictModel);
            if (!userInput)
            {
                return new List<DimmerChannelModeOverridenFlag>();
            }

            // Intersect matches whole DimmerChannelMode values, so a channel counts as unchanged
            // only when both its index and its mode are equal.
            var channelsWithoutModeChange = conflictModel.NetworkDimmingModes.OrderBy(ch => ch.ChannelIndex).ToList()
                .Intersect(conflictModel.SoftwareDimmingModes.OrderBy(ch => ch.ChannelIndex).ToList())
                .Select(x => x.ChannelIndex);

            var modeOverridenListToUpdate = channelsWithoutModeChange.Any() ? networkDeviceModeOverridenFlag.Where(x => channelsWithoutModeChange.Contains(x.ChannelIndex)).ToList() :
                new List<DimmerChannelModeOverridenFlag>();

            // Adds an entry only for channels not already carried over, so no channel index
            // appears twice.
            foreach (var item in conflictModel.SoftwareDimmingModes.ToList())
            {
                if (!modeOverridenListToUpdate.Any(x => x.ChannelIndex.Equals(item.ChannelIndex)))
                {
                    modeOverridenListToUpdate.Add(new DimmerChannelModeOverridenFlag
                    (item.ChannelIndex, item.ChannelMode));
                }
            }

            // Sorted so that the flags are written and applied in channel order.
            return modeOverridenListToUpdate.OrderBy(ch => ch.ChannelIndex).ToList();
        }

        /// <summary>
        /// Shows the dimmer mode conflict window through the shared interaction and waits for its
        /// result. Convert.ToBoolean turns a null result into false, which is then treated as a
        /// refusal.
        /// </summary>
        private async Task<bool> GetUserInputFromConflictWindow(DimmingModeConflictModel conflictModel)
        {
            var dimmingModeConflictViewModel = new DimmingModeConflictViewModel(conflictModel);

            var secondaryWindowArgs = new SecondaryWindowArgs(SecondaryWindow.DimmerModeConflict, dimmingModeConflictViewModel);

            var result = await Interactions.DisplaySecondaryWindow.Handle(secondaryWindowArgs);
            return Convert.ToBoolean(result);
        }
    }
}
