/*
 * Refreshes the view model's DALI rows after a device changes, opens a closed network before
 * running a scan, re-applies the list filter and sends identify flash commands. Each command
 * addresses the same line through networkaddress, deviceaddress and linenumber, and the per-device
 * methods act on daliDevice. Network devices are refreshed by rescanning, while other devices are
 * re-read and copied onto their matching row in projectslist.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using DynamicData;

using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Core;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.ViewModels
{
	public partial class DaliLineViewModel : BaseViewModel
	{
		private async Task OnDeviceChanged()
		{
			Log.Trace("Entered (OnDeviceChanged).Run");
			try 
			{
				if (daliDevice.IsNetworkDevice)
				{
					// This will flash the checkbox on in the network device list
					var checkedDeviceAddress = this.NetworkDevices.Where(device => device.IsChecked).Select(device => device.ShortAddress).ToArray();
					// Snapshot the checked short addresses first, because the rescan rebuilds
					// NetworkDevices.
					await this.livenetworkservice.StartDaliNetworkAlreadyExtractedScan(this.networkaddress, this.deviceaddress, this.linenumber);

					// Skip(1) drops the current value WhenAnyValue emits at once. Timeout
					// substitutes Scanned after 1.5 seconds, so the wait always ends even if the
					// status never changes.
					await this.WhenAnyValue(x => x.NetworkStatus)
						.Skip(1)
						.Timeout(TimeSpan.FromSeconds(1.5), Observable.Return(NetworkStatusEnum.Scanned))
						.Where(x => NetworkStatusEnum.Scanned.Equals(x))
						.FirstOrDefaultAsync();

					// Restores the checks on rows that have the same short address as a row
					// checked before the rescan.
					foreach (var device in this.NetworkDevices.Where(device => checkedDeviceAddress.Contains(device.ShortAddress)))
                    {
						device.IsChecked = true;
					}
				}
				else
				{
					// This throw is caught below and only logged, so callers never see it.
					if (!daliDevice.DeviceIndex.HasValue)
                    {
						throw new ArgumentNullException("obj", "DeviceIndex");
					}

					var devices = await deviceservice.GetDaliDevicesAsync(this.networkaddress, this.deviceaddress, this.linenumber);

					// First throws if the refreshed list lacks this DeviceIndex; that exception is
					// also only logged.
					var daliDeviceData = devices.First(x => x.DeviceIndex == daliDevice.DeviceIndex);

					var updatedDeviceViewModel = DaliDeviceRowModelFactory.Create(daliDeviceData, this.networkaddress, this.deviceaddress, this.linenumber);

					// Edit applies the property mapping as one change to the source list.
					projectslist.Edit(c =>
					{
						DaliDeviceRowModel viewmodel = c.First(d => d.DeviceIndex == daliDevice.DeviceIndex);

						MapViewModelProperties(viewmodel, updatedDeviceViewModel);
					});
				}
			}
			catch (Exception ex)
			{
				this.Log.Error(ex, "Exception in OnDeviceChanged.Run");
			}
			finally
			{
				Log.Trace("Exited OnDeviceChanged.Run");
			}
		}

		#region StartIdentify Flow
		private async Task ExecuteOpenCloseNetwork(Func<Task> scanTypeFunc)
		{
			var network = networkservice.LookupNetwork(networkaddress);

			if (network == null)
			{
				Log.Error($"Network not found: {networkaddress}");
				return;
			}

			// The network is opened only when CLOSED. If opening fails, the error is logged and
			// the scan still runs.
			if (network.InterfaceState == NetworkInterfaceState.CLOSED)
			{
				try
				{
					await networkservice.OpenNetworkAsync(networkaddress);
					await Task.Delay(OPEN_SCAN_DELAY);
				}
				catch (Exception ex)
				{
					this.Log.Error(ex, "Exception in ExecuteOpenCloseNetwork.Run");
				}
			}

			await scanTypeFunc();
		}

		/// <summary>
		/// Filters the list
		/// </summary>
		/// <param name="projectOnly">Also remove all checks from missing devices</param>
		private void DoFilter(bool projectOnly = false)
		{
			// A null filter becomes an empty string, which every row's text contains.
			var searchterm = NetworkFilter ?? "";

			bool TextFilterFunc(DaliDeviceRowModel row)
			{
				return (row?.Name ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
					(row?.ShortAddress.ToString() ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
					(row?.UnitType ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
					(row?.Description ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase); // Search case insensitive
			}

			// Notifies getProjectsSubject subscribers to refresh the project rows.
			getProjectsSubject.OnNext(Unit.Default);

			if (projectOnly)
			{
				// Remove all other rows that doesn't have project data
				projectslist.Edit(list =>
				{
					// Rows with neither an ObjectId nor a Parent have IsMissing cleared.
					foreach (DaliDeviceRowModel l in list.Where(a => a.ObjectId == null && a.Parent == null))
					{
						l.IsMissing = false;
					}
				});
			}
		}

		#endregion

		#region Filtering and sorting

		private async Task ExecuteIdentifyDevice(bool flashState)
		{
			this.Log.Trace("Entered DaliLineViewModel.ExecuteIdentifyDevice");

			// Unlike in OnDeviceChanged, this throw is outside the try, so it reaches the caller.
			if (!this.daliDevice.DeviceIndex.HasValue)
			{
				throw new ArgumentNullException(nameof(this.daliDevice), "DeviceIndex");
			}

			try
			{
				await this.deviceservice.SetDaliDeviceIdentifyAsync(this.networkaddress, this.deviceaddress, this.linenumber, this.daliDevice.DeviceIndex.Value, flashState);
			}
			catch (CommandException ce)
			{
				Log.Error(ce, "Exception in ExecuteIdentifyDevice.Run");
				// Prefers the server's message and falls back to the exception text.
				await this.dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_IdentifyFailed, ce.ServerMessage ?? ce.Message);
			}
			catch (Exception e)
			{
				// Other failures are not logged. Instead, the stack trace and message are shown in
				// a data error dialog.
				this.dialogservice.ShowDataErrorMessage(e.StackTrace + "\r\n" + e.Message, "CGate Error Set Identify Sequence Error");
			}
			finally
			{
				this.Log.Trace("Exited DaliLineViewModel.ExecuteIdentifyDevice");
			}
		}

		#endregion
	}
}
