/*
 * Adds a batch of catalog DALI devices to one line of a device's DALI session over CGate, naming
 * each device and its channels and setting each channel's object id and short address. Short
 * addresses gathered along the way are merged into the project's short-address-to-object-id map,
 * fetched and written at line index plus one. The session is then saved and listeners are told
 * that the device's DALI devices changed. A CommandException is logged and rethrown; other
 * exceptions pass through unlogged.
 */
using DynamicData.PLinq;
using NLog.LayoutRenderers;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace IxneNor.CBus.Commission.Services
{
	public partial class DeviceService : BaseDataService, IDeviceService
	{
		#region Dali Related Device Service
		#region AddMultipleDaliDevice
		public async Task AddMultipleDaliDevice(int networkaddress, int deviceaddress, int linenumber, DynamicData.Binding.IObservableCollection<AddMultipleDaliCatalogDeviceModel> devices)
		{
			Log.Trace("Entered AddMultipleDaliDevice");
			try
			{
				CheckCGateConnection();

				var selectedNode = projectservice.CurrentProject.Name;
				// Every command below goes through this one session name, built with isDb set to
				// true.
				var sessionId = CGate.GenerateDaliSessionName(selectedNode, networkaddress, deviceaddress, isDb: true);

				// Keeps the last object id seen per short address, so a later channel with the
				// same short address overwrites an earlier one.
				Dictionary<string, string> shortAddressToOidMap = new Dictionary<string, string>();

				foreach (var device in devices)
				{
					var concreteOid = await CGate.SendDaliSessionCatalogDeviceAdd(sessionId, linenumber, device.UnitNameKey);
					var devOid = CGate.ParseDaliSessionCatalogDeviceOid(concreteOid);

					await CGate.SendDaliSetCommandAsync(sessionId, $"/oids[@name='{devOid}']/dbParams/PARAM_COMMON_NAME/value", DaliJsonConvert.SerializeObject(device.Name));
					var channelOids = CGate.ParseDaliSessionCatalogChannelsOids(concreteOid);

					// Each device's Children must have at least as many entries as its parsed
					// channel oids, since both are indexed by i.
					for (int i = 0; i < channelOids.Count; i++)
					{
						var channelDevice = device.Children[i];
						var channelPath = $"/oids[@name='{channelOids[i]}']";

						await CGate.SendDaliSetCommandAsync(sessionId, $"{channelPath}/dbParams/PARAM_COMMON_NAME/value", DaliJsonConvert.SerializeObject(channelDevice.Name));
						// A null object id or short address is sent as an empty string, and only
						// channels with a non-null short address enter the map.
						await CGate.SendDaliSetCommandAsync(sessionId, $"{channelPath}/daliOid", channelDevice.ObjectId ?? "");
						await CGate.SendDaliSetCommandAsync(sessionId, $"{channelPath}/shortAddress", channelDevice.ShortAddress ?? "");
						if (channelDevice.ShortAddress != null)
							shortAddressToOidMap[channelDevice.ShortAddress] = channelDevice.ObjectId;

						await InitDaliDeviceDefaults(sessionId, channelPath, channelDevice.UnitNameKey, channelDevice.ChannelsFeatureTypes[i]);
					}
				}

				// The map is fetched and written back only when at least one channel had a short
				// address.
				if (shortAddressToOidMap.Count > 0)
				{
					Log.Trace($"AddMultipleDaliDevice: Updating Mapping");

					(var saToOidMapResp, var saToOidMap) = await GetDaliProjectShortAddressToOidMapAsync(sessionId, linenumber + 1);

					foreach (var (sa, oid) in shortAddressToOidMap)
					{
						if (int.TryParse(oid, out int objectId))
						{
							// Entries already pointing at this object id are removed first, so
							// each id stays under only its new short address: with {"3":12} and
							// the pair ("5","12"), the result is {"5":12}.
							saToOidMap.Where(x => x.Value == objectId).Select(x => x.Key).ToList().ForEach(nameKey => saToOidMap.Remove(nameKey));
							saToOidMap[sa] = objectId;
						}
						else
						{
							Log.Warn($"{nameof(AddMultipleDaliDevice)} mapping insert failed for: sa({sa}) -> oid({oid})");
						}
					}

					await SetDaliShortAddressToOidMapAsync(sessionId, linenumber + 1, saToOidMapResp);
				}

				// The session is saved only after all set commands have run, and the change event
				// fires after the save.
				await CGate.TrySendSaveDaliSession(selectedNode, networkaddress, deviceaddress);

				ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs { NetworkAddress = networkaddress, DeviceAddress = deviceaddress, LineNumber = linenumber });

				Log.Trace("Exited AddMultipleDaliDevice");
			}
			catch (CommandException cmdEx)
			{
				Log.Error(cmdEx, $"Error {nameof(AddMultipleDaliDevice)}");
				throw;
			}
		}
		#endregion
		#endregion
	}
}
