/*
 * Lets the user move a DALI project device to a free short address. The public constructor chains
 * to the private one, which resolves the CGate, dialog and device services and builds the
 * Readdress command, then stores the device details. When the view activates, the free addresses
 * 0–63 are worked out from the project devices and their children, and the lowest is preselected.
 * Running Readdress asks the device service to reassign the address, then sets DialogResult for
 * the dialog to close on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public class ReaddressDaliProjectDeviceShortAddressViewModel : ValidatableViewModel
{
	#region Fields

	private int? selectedaddress;
	private bool? dialogresult;
	private IEnumerable<int> availableaddresses;
	private readonly ICGateService cgateservice;
	private readonly IDialogService dialogservice;
	private readonly IDeviceService deviceservice;

	#endregion

	#region Properties

	public string ProjectName { get; set; }
	public int NetworkAddress { get; set; }
	public int DeviceAddress { get; set; }
	public IObservableCollection<DaliDeviceRowModel> ProjectDevices { get; set; }
	public int CurrentShortAddress { get; set; }
	/// <summary>
	/// -1 marks an unassigned device and shows the localized Unassigned text, while 5 shows as "5".
	/// </summary>
	public string DisplayCurrentShortAddress => CurrentShortAddress == -1 ? Language.Networks.DaliDeviceWorkspace_Unassigned : CurrentShortAddress.ToString();
	public int CurrentObjectId { get; set; }
	public int LineNumber { get; set; }
	public int DeviceIndex { get; set; }
	public int ChannelIndex { get; set; }
	public IEnumerable<int> AvailableAddresses
	{
		get => availableaddresses;
		set => this.RaiseAndSetIfChanged(ref availableaddresses, value);
	}

	public int? SelectedAddress
	{
		get => selectedaddress;
		set => this.RaiseAndSetIfChanged(ref selectedaddress, value);
	}

	public bool? DialogResult
	{
		get => dialogresult;
		set => this.RaiseAndSetIfChanged(ref dialogresult, value);
	}

	#endregion

	#region Commands

	public ReactiveCommand<Unit, Unit> Readdress { get; }

	#endregion

	#region Constructors

	private ReaddressDaliProjectDeviceShortAddressViewModel()
	{
		cgateservice = Locator.Current.GetService<ICGateService>();
		dialogservice = Locator.Current.GetService<IDialogService>();
		deviceservice = Locator.Current.GetService<IDeviceService>();

		// Readdress is only enabled while an address is selected, so it turns off when no address
		// is free.
		var canExecute = this.WhenAnyValue(x => x.SelectedAddress)
							 .Select(s => s.HasValue);

		Readdress = ReactiveCommand.CreateFromTask(ExecuteReaddress, canExecute);

		// Addresses are computed on activation rather than in the constructor, since
		// ProjectDevices is set only after this constructor returns.
		this.WhenActivated(ViewModelActivated);
	}

	public ReaddressDaliProjectDeviceShortAddressViewModel(string projectname, int networkaddress, int deviceaddress, IObservableCollection<DaliDeviceRowModel> projectDevices, int lineNumber, int currentShortAddress, int currentObjectId, int deviceIndex, int channelIndex) : this()
	{
		this.ProjectName = projectname;
		this.NetworkAddress = networkaddress;
		this.DeviceAddress = deviceaddress;
		this.ProjectDevices = projectDevices;
		this.LineNumber = lineNumber;
		this.CurrentShortAddress = currentShortAddress;
		CurrentObjectId = currentObjectId;
		DeviceIndex = deviceIndex;
		ChannelIndex = channelIndex;
	}

	#endregion

	private void ViewModelActivated(Action<IDisposable> disposables)
	{
		UpdateAvailableAddress();
	}

	private async Task ExecuteReaddress()
	{
		if (SelectedAddress != null)
		{
			var selectedAddressInt = (int) SelectedAddress;

			try
			{
				await deviceservice.ReassignProjectDeviceShortAddressToOidAsync(NetworkAddress, DeviceAddress, ProjectName, DeviceIndex, ChannelIndex, LineNumber, CurrentShortAddress, CurrentObjectId, selectedAddressInt, true);
			}
			catch (CommandException e)
			{
				Log.Error(e, "ReaddressDaliProjectDeviceShortAddressViewModel.ExecuteReaddress");

				await dialogservice.ShowErrorDialogAsync(Language.CGate.Error_Dali_ProjectDeviceReassignOne, e.Message);
			}

			// Set to true after a CommandException too, once the error dialog has been shown.
			DialogResult = true;
		}
		else
		{
			DialogResult = false;
			Log.Error("Cannot readdress the short address due to incorrect address provided");
		}
	}

	private void UpdateAvailableAddress()
	{
		var addresses = Enumerable.Range(0, 64);

		// Devices without a short address map to -1, which lies outside 0–63 and so removes
		// nothing.
		var usedAddresses = ProjectDevices?.Select(x => x?.ShortAddress ?? -1);
		var usedAddressesFromSelector = ProjectDevices?.SelectMany(x => x?.Children)
													   .Select(x => x?.ShortAddress ?? -1);
		// Example: devices at 0 and 2 with a child at 1 leave 3, 4, ... 63, and 3 is preselected.
		var availableAddresses = addresses.Except(usedAddresses)
										  .Except(usedAddressesFromSelector);

		AvailableAddresses = availableAddresses;
		// With no free address, FirstOrDefault over int? gives null rather than 0, which keeps
		// Readdress disabled.
		SelectedAddress = AvailableAddresses.Select(a => (int?) a).FirstOrDefault();
	}
}
