/*
 * Saves property-editor edits for C-Bus devices and device groups. For a device,
 * SaveCBusDeviceObjectAsync branches on IsNetworkDevice. Network devices serialise all attributes,
 * filter them through the unit type's group agent and save via SaveNetworkDevice. Other devices
 * serialise only modified attributes and go through SaveDbDevice and then DbSecondarysave. After a
 * successful save with changed DALI attributes, those attributes are written to the gateway.
 * SaveNetworkGroup sends modified group attributes as C-Gate DB set commands, updates custom
 * attributes and device names, and saves the project once if anything changed.
 */
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.EcgParams;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.Services
{
	public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
	{
		async Task<bool> SaveCBusDeviceObjectAsync(IPropertyEditorObject device, PropertyEditorSaveArgs args)
		{
			if (device == null) throw new ArgumentNullException(nameof(device));
			if (args == null) throw new ArgumentNullException(nameof(args));
			// The type is checked here, before the cast below, so a wrong type raises
			// ArgumentException rather than an InvalidCastException.
			if (!(device is PropertyEditor.Model.Devices.CBusDevice)) throw new ArgumentException("device must be of type CBusDevice");
			if (!args.Network.HasValue) throw new ArgumentException("args.Network must not be null");

			var cbusdevice = (PropertyEditor.Model.Devices.CBusDevice)device;
			// GetValueOrDefault cannot fall back to the default here, because the HasValue check
			// above has already rejected a missing network.
			var network = args.Network.GetValueOrDefault();
			var unitAddress = cbusdevice.UnitAddress;
			if (cbusdevice.IsNetworkDevice)
			{
				// Network devices serialise every attribute, not just modified ones, so this save
				// writes the full attribute set.
				device.SerialiseAllAttributes(out var oidattributes, out var projattributes, out var secondaryattributes, out var modifieddali);

				var groupAgent = DeviceRegistry.GetGroupAgents(cbusdevice.UnitType);
				// When the unit type has no group agent, the project attributes pass through
				// unfiltered.
				projattributes = groupAgent != null ? groupAgent.GetValidAttributesForSaving(projattributes) : projattributes;

				(var projectsaveresult, var secondaryresult) = await this.SaveNetworkDevice(device, args, oidattributes, projattributes, secondaryattributes);
				// DALI writes run only after the project save succeeded; a null or empty DALI set
				// skips them.
				if (projectsaveresult && modifieddali != null && modifieddali.Any())
				{
					await WriteDaliGatewayNetworkAttributesAsync(cbusdevice, modifieddali);

					if ("SYS_DAL2".Equals(cbusdevice.UnitType))
					{
						Log.Trace("SaveCBusDeviceObjectAsync IsNetwork=true Create CreateDeployDaliGatewayJob");
						// Passes false when a secondary save is selected and null otherwise.
						bool? deploysecondary = SecondarySaveIsSelected ? false : null;
						var deploymentjob = this.deploymentQueueService.CreateDeployDaliGatewayJob(args.ProjectName, network, unitAddress, -1, cbusdevice.TagName ?? cbusdevice.Name, deploysecondary);

						deploymentjob.WhenAnyValue(x => x.State).Subscribe(x => Log.Trace("[Commisson -> {0}] Network Deployment Job State: {1}", device.DisplayName, x));
						// The deploy job is queued before the save-to-NVM job created below.
						await deploymentQueueService.AddJobAsync(deploymentjob);
						Log.Trace("SaveCBusDeviceObjectAsync IsNetwork=true Create CreateSaveToNvmDaliJob");
						var nvmjob = this.deploymentQueueService.CreateSaveToNvmDaliJob(args.ProjectName, network, unitAddress, -1, cbusdevice.TagName ?? cbusdevice.Name);
						await deploymentQueueService.AddJobAsync(nvmjob);
					}

					// This path returns true without consulting secondaryresult.
					return true;
				}

				// Without DALI changes, both the project save and the secondary save must succeed.
				return projectsaveresult && secondaryresult;
			}
			else
			{
				// Non-network devices serialise only the attributes that were modified.
				device.SerialiseModifiedAttributes(out var oidattributes, out var projattributes, out var secondaryattributes, out var modifieddali);

				var shouldsaveindb = await SaveDbDevice(device, args, oidattributes, projattributes, secondaryattributes);
				if (shouldsaveindb && modifieddali != null && modifieddali.Any())
				{
					await WriteDaliGatewayProjectAttributesAsync(cbusdevice, args, modifieddali);
				}

				// The secondary save runs whenever SaveDbDevice returned true, whether or not DALI
				// attributes changed.
				if (shouldsaveindb) await DbSecondarysave(device, args);
				return shouldsaveindb;
			}
		}

		async Task<bool> SaveNetworkGroup(IPropertyEditorObject deviceGroup, PropertyEditorSaveArgs args)
		{
			if (deviceGroup == null) throw new ArgumentNullException(nameof(deviceGroup));
			if (args == null) throw new ArgumentNullException(nameof(args));
			if (!args.Network.HasValue) throw new ArgumentException("args.Network must not be null");
			if (!(deviceGroup is CBusDeviceGroup)) throw new ArgumentException("deviceGroup must be of type CBusDeviceGroup");

			deviceGroup.SerialiseModifiedAttributes
			(out var modifiedoidattributes,
				out var modifiedprojattributes,
				out var modifiedsecondaryattributes,
				out var modifieddaliattributes);

			var shouldsaveininproject = false;

			// Only the set stored under the default AttribueDetail key is sent as DB set commands.
			// The key being present, even with an empty set, still marks the project for saving.
			if (modifiedoidattributes != null && modifiedoidattributes.ContainsKey(default(AttribueDetail)))
			{
				if (modifiedoidattributes[default(AttribueDetail)] != null && modifiedoidattributes[default(AttribueDetail)].Any())
				{
					foreach (var modifiedattribute in modifiedoidattributes[default(AttribueDetail)])
					{
						var key = modifiedattribute.Key;
						var value = modifiedattribute.Value;
						// The path is "!" plus the group OID plus the key; for example, OID 12 and
						// key DeviceName give "!12/DeviceName".
						await CGate.SendDBSetCommandAsync($"!{deviceGroup.OID}/{key}", value);
					}
				}

				shouldsaveininproject = true;
			}

			if (modifiedsecondaryattributes != null && modifiedsecondaryattributes.Any())
			{
				await TryUpdateCustomAttributes(modifiedsecondaryattributes, $"//{args.ProjectName}/!{deviceGroup.OID}");
				shouldsaveininproject = true;
			}

			// A DeviceName change under any key, not only the default one, triggers the group name
			// update.
			if (modifiedoidattributes != null && modifiedoidattributes.Any(x => x.Value != null && x.Value.Any(y => "DeviceName".Equals(y.Key))))
			{
				await deviceservice.UpdateDeviceNameInGroup(Convert.ToInt32(args.Network), deviceGroup.OID);
				shouldsaveininproject = true;
			}

			// The project is saved once, after all changes have been sent, and only if something
			// changed.
			if (shouldsaveininproject)
				await CGate.SendProjectSaveAsync(args.ProjectName);

			// Always returns true, whether or not anything was saved.
			return true;
		}
	}
}
