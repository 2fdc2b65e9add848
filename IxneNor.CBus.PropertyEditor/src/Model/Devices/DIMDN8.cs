/*
 * Models an eight-channel dimmer unit that takes its area and all channel groups from a single
 * C-Bus application. The constructor turns NetworkAddress and the one application slot into
 * network and application observables. The area selector and each of the eight DimmerChannel
 * objects share these, so they all follow the same application. InitialiseFromAttributes splits
 * space-separated attribute lists and gives each channel the token at its channel number, and
 * SerialiseAllAttributes writes the same keys back in channel order. When the application changes,
 * OnApplicationChange checks that the selected groups exist in the new application, then clears or
 * creates the missing ones depending on the user's answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using Range = System.Range;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

using PropertyEditor = global::IxneNor.CBus.Language.PropertyEditor;

public class DIMDN8 : CbusObservableApplicationSupport, IOutputDeviceEssentials
{
	#region Private variables
	/// <summary>
	/// The area group selector. Its modified state is forwarded to this device in the constructor.
	/// </summary>
	private CbusObservableGroup area;
	private const int supportedChannel = 8;
	/// <summary>
	/// There is one application slot; the serialised Application value appends an unused entry
	/// after it.
	/// </summary>
	private const int supportedApplications = 1;
	/// <summary>
	/// The list position equals the channel number, 0 to 7, which is the index used into the parsed
	/// attribute lists.
	/// </summary>
	private List<DimmerChannel> dimmerChannels;
	private ISchedulerService schedulerService;
	/// <summary>
	/// Used only when the previous application can no longer be looked up and missing groups have
	/// to be created.
	/// </summary>
	private DaliMissingHelper missingHelper;
	#endregion

	/// <summary>
	/// The area and the eight channel groups all come from the unit's one application. Services
	/// passed as null are resolved from the Splat locator.
	/// </summary>
	public DIMDN8(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null)
		: base(supportedApplications, nsvc, dgsvc, schsvc)
	{
		// A null argument falls back to the Splat locator. This must run before the paste handler
		// is built, because the handler needs the scheduler.
		schedulerService = schsvc ?? Splat.Locator.Current.GetService(typeof(ISchedulerService)) as ISchedulerService;
		PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);

		// Resolves each NetworkAddress to a network and drops failed lookups, so subscribers only
		// ever receive resolved networks.
		var networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
			.Select(networkService.LookupNetwork)
			.WhereNotNull();
		// The one application slot decides where the groups come from.
		var applicationObservable = Applications.ToObservableChangeSet()
			.AutoRefresh(x => x.SelectedApplicationAddress)
			.ToCollection()
			.Select(apps => apps.FirstOrDefault()?.SelectedApplicationAddress ?? (int)Addresses.UnusedApplication)
			.CombineLatest(this.WhenAnyValue(x => x.NetworkAddress), (applicationAddress, networkAddress) => networkService.LookupApplication(networkAddress, applicationAddress))
			.WhereNotNull();
		// Services bundle passed to the area group only; each channel receives the services one by
		// one.
		var groupServices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);

		// The application observable yields the first slot's address, or UnusedApplication when
		// there is no slot, looked up on the current network. Lookups that return null are
		// filtered out.
		area = new CbusObservableGroup(networkObservable, applicationObservable, null,
			new CbusObservableGroup.GroupConfig { Sort = CbusObservableGroup.GroupConfig.SortNameAsc }, groupServices);
		// Any edit to the area selection marks the whole device as modified.
		area.BindIsModifiedTo(this);

		dimmerChannels = new List<DimmerChannel>();
		for (int i = 0; i < supportedChannel; i++)
		{
			// Every channel gets its index as its channel number and shares the same network and
			// application streams as the area.
			dimmerChannels.Add(new DimmerChannel(this, i, networkObservable, applicationObservable, networkService, dialogService, schedulerService));
		}

		// Keyed on the network and unit addresses, so group creation targets this unit's current
		// location.
		missingHelper = new DaliMissingHelper(this.WhenAnyValue(x => x.NetworkAddress), this.WhenAnyValue(x => x.UnitAddress));

		// DistinctUntilChanged on Address means that re-emitting the same application, for example
		// after a network address update, does not add another group-cache subscription.
		applicationObservable.DistinctUntilChanged(x => x.Address).Subscribe(UpdateAvailableAddresses);
		// Converts the zero-based slot index to a one-based index; with one slot this is always 1.
		ForEachApplicationAddressChanged((previousAddress, newAddress, appIndex) => OnApplicationChange(previousAddress, newAddress, appIndex + 1));
	}

	#region Properties

	#region Area
	/// <summary>
	/// Uses a custom editor for observable groups instead of the grid's default editor.
	/// </summary>
	[Browsable(true)]
	[Display(Name = "Area", Description = "Area", GroupName = "CategoryGlobal", ResourceType = typeof(PropertyEditor), Order = 1)]
	[Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(global::ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
	public CbusObservableGroup Area
	{
		get { return area; }
		set { this.SetPropertyIfChanged(ref area, value); }
	}
	#endregion

	#region Channels
	/// <summary>
	/// Shown under CategoryChannel with the PromoteItems attribute applied.
	/// </summary>
	[Browsable(true)]
	[Display(Name = "CategoryChannel", Description = "CategoryChannel", GroupName = "CategoryChannel", ResourceType = typeof(PropertyEditor), Order = 1)]
	[PromoteItems]
	public List<DimmerChannel> Channels
	{
		get { return dimmerChannels; }
		set { this.SetPropertyIfChanged(ref dimmerChannels, value); }
	}
	#endregion
	#endregion

	#region Paste
	/// <summary>
	/// DIMDN8 Paste handler
	/// </summary>
	[Browsable(false)]
	public PEPasteHandler PasteHandler { get; private set; }

	#endregion


	/// <summary>
	/// Calls the base first, then holds IsInitialising and IsCancel for the duration of parsing;
	/// the finally block resets both to false even if an exception is thrown. ppattributes is
	/// null-checked only for the Application and AreaGroupAddress keys. GroupAddress,
	/// MinDimmingLevel and MaxDimmingLevel are required, and each must contain at least eight
	/// tokens.
	/// </summary>
	public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
		IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes,
		IDictionary<int, IDictionary<string, string>> daliattributes,
		bool isInitializing = true, bool isCancel = false)
	{

		base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
		IsInitialising = isInitializing;
		IsCancel = isCancel;
		try
		{
			if (ppattributes != null)
			{
				if (ppattributes.ContainsKey("Application"))
				{
					InitializeApplications(ppattributes["Application"]);
				}

				if (ppattributes.ContainsKey("AreaGroupAddress"))
				{
					List<string> areaaddress = (ppattributes["AreaGroupAddress"].Split(' ', StringSplitOptions.RemoveEmptyEntries)).Select((s) => s.Trim()).ToList();
					// Only the first token is used, and it is read as base 16.
					Area.SelectedGroupAddress = DataHelper.ConvertToInteger(areaaddress[0], 16);
				}
			}

			// A saved GroupAddress list has 16 tokens because GetGroupValues pads it, but only the
			// first eight are read, one per channel.
			List<string> dimminggroupaddress = (ppattributes["GroupAddress"].
				Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToList();
			dimminggroupaddress = (from s in dimminggroupaddress select s.Trim()).ToList();
			List<string> mindimminglevel = (ppattributes["MinDimmingLevel"].
				Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToList();
			mindimminglevel = (from s in mindimminglevel select s.Trim()).ToList();
			List<string> maxdimminglevel = (ppattributes["MaxDimmingLevel"].
				Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToList();
			maxdimminglevel = (from s in maxdimminglevel select s.Trim()).ToList();

			foreach (var channel in Channels)
			{
				IDictionary<string, string> customdimensions = new Dictionary<string, string>();
				IDictionary<string, string> dimcustom = new Dictionary<string, string>();
				// Each channel gets fresh dictionaries. The parent's OID, placed under
				// BaseDbAttribute, is the only value shared with the channel.
				IDictionary<AttribueDetail, IDictionary<string, string>> dbattributesdimmer = new Dictionary<AttribueDetail, IDictionary<string, string>> { { AttribueDetail.BaseDbAttribute, new Dictionary<string,string> { { "OID", OID } } } };
				IDictionary<int, IDictionary<string, string>> daliattdimmer = new Dictionary<int, IDictionary<string, string>>();
				// Tokens are picked by ChannelNumber: channel 3 takes the fourth token of each
				// list. They are passed on as raw strings and parsed by the channel itself.
				dimcustom.Add("MinDimmingLevel", mindimminglevel[channel.ChannelNumber]);
				dimcustom.Add("MaxDimmingLevel",maxdimminglevel[channel.ChannelNumber]);
				dimcustom.Add("GroupAddress",dimminggroupaddress[channel.ChannelNumber]);
				// The per-channel values are passed in the ppattributes position, and the custom
				// attributes passed are empty.
				channel.InitialiseFromAttributes(dbattributesdimmer,dimcustom,customdimensions , daliattdimmer, isInitializing, isCancel);
			}
		}
		finally
		{
			// Runs on both success and failure, so the flags never stay set after parsing.
			IsInitialising = false;
			IsCancel = false;
		}
	}

	/// <summary>
	/// Lets the base fill all four dictionaries, then overwrites the keys that
	/// InitialiseFromAttributes reads, each written as hex in channel order.
	/// </summary>
	public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
	{
		base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes,out daliattributes);
		
		// The single application slot's values followed by an unused application entry.
		ppattributes["Application"] = SerailizeApplicationForDIMDN8();
		ppattributes["AreaGroupAddress"] = DataHelper.ConvertToHexaDecimal(Area.SelectedGroupAddress);

		// Group addresses go through GetGroupValues so the list is padded to 16 tokens.
		Func<DimmerChannel, string> funcToGetGroupValue = d => DataHelper.ConvertToHexaDecimal(d.Group.SelectedGroupAddress);
		ppattributes["GroupAddress"] = GetGroupValues(funcToGetGroupValue);

		// Dimming limits are stored as percentages in the model; they are converted to levels and
		// then to hex for saving.
		Func<DimmerChannel, string> funcToGetMinDimLevel = d => DataHelper.ConvertToHexaDecimal(DataHelper.PercentageToLevel(d.Advanced.MinLevelPercent));
		ppattributes["MinDimmingLevel"] = GetValuesofAttributeInList(funcToGetMinDimLevel);

		Func<DimmerChannel, string> funcToGetMaxDimLevel = d => DataHelper.ConvertToHexaDecimal(DataHelper.PercentageToLevel(d.Advanced.MaxLevelPercent));
		ppattributes["MaxDimmingLevel"] = GetValuesofAttributeInList(funcToGetMaxDimLevel);
	}

	/// <summary>
	/// Produces the eight channel values followed by 16 − 8 = 8 copies of the unused address,
	/// formatted as lowercase hex with a 0x prefix, all separated by single spaces.
	/// </summary>
	private string GetGroupValues(Func<DimmerChannel, string> getgroupvalue)
	{
		var targetResults = 16;
		string UnusedGroupValue = string.Format("0x{0:x}", CBusDataFactory.UnusedAddress);
		string groupvaluesoftwochannels = GetValuesofAttributeInList(getgroupvalue);
		string unusedvalues = string.Join(" ", Enumerable.Repeat(UnusedGroupValue, targetResults - supportedChannel));
		return groupvaluesoftwochannels + " " + unusedvalues;
	}

	/// <summary>
	/// The order follows Channels, so position n holds channel n's value, which matches the
	/// indexing used when loading.
	/// </summary>
	private string GetValuesofAttributeInList(Func<DimmerChannel, string> getattributevalue)
	{
		return string.Join(" ", Channels.Select(getattributevalue));
	}

	/// <summary>
	/// Refreshes the area and channel group selections when groups are added to or updated in the application
	/// </summary>
	private void UpdateAvailableAddresses(Application app)
	{
		// ObserveOn moves the notifications onto the dispatcher. Skip(1) ignores the first Add or
		// Update change set that passes the filter, which for a cache that already holds groups is
		// its initial contents.
		app.ObservableGroupsCache.Connect().WhereReasonsAre(ChangeReason.Add, ChangeReason.Update).ObserveOn(schedulerService.Dispatcher).Skip(1)
			.Subscribe(x =>
			{
				// notify the selected address to show if the group was crated/deleted
				this.RaisePropertyChanged(nameof(Area));
				// Each channel refreshes its own group selector after the area has been notified.
				foreach (var chan in Channels)
					chan.OnGroupSourceUpdated();
			});
	
	}

	/// <summary>
	/// The first application slot, the area and the channel group are always visible; any other
	/// property uses the base rule.
	/// </summary>
	public override bool GetPropertyVisibility(string propertyname)
	{
		switch (propertyname)
		{
			case "Application1":
			case nameof(Area):
			case "Group":
				return true;

			default:
				return base.GetPropertyVisibility(propertyname);
		}
	}

	#region OverrideMethods
	/// <summary>
	/// Application and Channel come first, followed by all categories the base class lists.
	/// </summary>
	public override IEnumerable<string> GetSortedCategoryList()
	{
		var result = new List<string>
		{
			PropertyEditor.ResourceManager.GetString("CategoryApplication"),
			PropertyEditor.ResourceManager.GetString("CategoryChannel")
		};
		result.AddRange(base.GetSortedCategoryList());
		return result;

	}
	/// <summary>
	/// Only Application and Channel start expanded; any other name gives false.
	/// </summary>
	public override bool GetIsExpandedDefaultForCategory(string categoryname)
	{
		return (categoryname == PropertyEditor.CategoryApplication || categoryname == PropertyEditor.CategoryChannel);
	}

	/// <summary>
	/// Does nothing when the new address is the unused application, and logs a warning and stops
	/// when the application is not in the network cache. Otherwise it loads groups if allowed and
	/// gathers the area and channel selections, dropping entries equal to 255 and duplicates. It
	/// then asks the network which of those groups exist. Because the method is async void, every
	/// failure is caught here, logged and shown as an error dialog.
	/// </summary>
	private async void OnApplicationChange(int? previousapplication, int applicationAddress, int applicationIndex)
	{


		var isApplicationSetToUnused = applicationAddress == (int)Addresses.UnusedApplication;
		if (isApplicationSetToUnused) return;

		var application = networkService.LookupApplication(NetworkAddress, applicationAddress);

		try
		{
			if (application == null && !isApplicationSetToUnused)
			{
				Log.Warn($"C-Bus application {applicationAddress} not found in cache");
				return;
			}

			if (CbusObservableHelper.CanLoadGroups(NetworkAddress, applicationAddress))
			{
				await networkService.LoadGroupsForApplicationAsync(NetworkAddress, applicationAddress).ConfigureAwait(true);
			}
			List<int> selectedGroups = new List<int>() { Area.SelectedGroupAddress };
			
			selectedGroups.AddRange(Channels.Select(x => x.Group.SelectedGroupAddress));
			selectedGroups.RemoveAll(x => x == 255);
			selectedGroups = selectedGroups.Distinct().ToList();
			
			if (selectedGroups.Any())
			{
				IEnumerable<Group> groupsInCurrentSelectedApplication =
					await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroups).ConfigureAwait(true);

				// A deferred query, so it is evaluated again at each Any or Contains against the
				// fetched groups.
				var missingGroups =
					selectedGroups.Where(
						x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x));
				if (missingGroups.Any())
				{
					// With no previous application, missing groups are left selected and the user
					// is not asked.
					if (previousapplication != null)
					{
						var usersChoice = await IsUserWillingToCreateGroup(application.Name);
						if (!usersChoice)
						{
							// When the user declines, the area and every channel whose group is
							// missing are reset to UnusedAddress.
							if (missingGroups.Contains(Area.SelectedGroupAddress))
							{
								Area.SelectedGroupAddress = CBusDataFactory.UnusedAddress;
								
							}
							foreach (DimmerChannel channel in Channels)
							{
								if (!missingGroups.Contains(channel.Group.SelectedGroupAddress))
									continue;
								channel.Group.SelectedGroupAddress = CBusDataFactory.UnusedAddress;

								
							}
						}
						else
						{
							

							// Looks up the previous application. If it is gone, the helper creates
							// the missing addresses in the new application. Otherwise those groups
							// are copied from the previous application and pasted into the new
							// one.
							var newApplication = networkService.LookupApplication(NetworkAddress, (int)previousapplication);
							// Create missing groups in the selected application
							if (newApplication == null)
							{
								await missingHelper.TryCreateGroups(new Dictionary<int, System.Collections.Generic.IEnumerable<int>>
								{
									[applicationAddress] = missingGroups
								});
							}
							else
							{
								var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(CurrentProjectName, NetworkAddress, Convert.ToInt32(previousapplication), missingGroups.ToList()));
								Range range = new Range(0, 254);
								await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, applicationAddress, range, pastedata).ConfigureAwait(true);
							}
							
							// Check the selected address still exists
							IEnumerable<Group> groupsInCurrentSelectedApplication2 = await
								networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroups).ConfigureAwait(true);

							// Queries again after the groups were created or pasted, and
							// materialises the result so later Contains calls reuse it.
							missingGroups =
								selectedGroups.Where(
									x => !groupsInCurrentSelectedApplication2.Select(g => g.Address).Contains(x)).ToArray();

							// If the area's group now exists, a change notification is raised so
							// the selector shows it.
							if (!missingGroups.Contains(Area.SelectedGroupAddress))
							{
							
								this.RaisePropertyChanged(nameof(Area.SelectedGroupAddress));

							}
							// Checks the application's own group cache and clears the area if its
							// group is not there, whatever the query returned.
							if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(Area.SelectedGroupAddress)))
							{
								Area.SelectedGroupAddress = CBusDataFactory.UnusedAddress;
								
							}

							foreach (DimmerChannel channel in Channels)
							{
								// Channels whose group now exists and is in use refresh their
								// group source; the same cache check below clears any channel that
								// still has no group.
								if (!missingGroups.Contains(channel.Group.SelectedGroupAddress) && channel.Group.SelectedGroupAddress != CBusDataFactory.UnusedAddress)
								{
									channel.OnGroupSourceUpdated();
									
								}
							
								if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(channel.Group.SelectedGroupAddress)))
								{
									channel.Group.SelectedGroupAddress = CBusDataFactory.UnusedAddress;
									
								}
							}

						}
					}
						
				}
			}
			
		}
		catch (Exception e)
		{
			Log.Error(e);
			await dialogService.ShowErrorDialogAsync(Common.Refresh,
				Networks.Error_LoadingApplciationData);
		}

	}
		
	#endregion

	#region IModelUISupport

	/// <summary>
	/// Only the name "Area" is supported, and it returns the first slot's application. Any other
	/// name throws ArgumentOutOfRangeException, and First() throws if Applications is empty.
	/// </summary>
	public int GetApplication(string propertyname)
	{
		switch (propertyname)
		{
			case "Area":
				return Applications.First().SelectedApplicationAddress;
			default:
				throw new ArgumentOutOfRangeException(nameof(propertyname));
		}
	}

	#endregion

	/// <summary>
	/// Two space-separated entries: the slot's serialised values, then the unused application
	/// address in hex.
	/// </summary>
	private string SerailizeApplicationForDIMDN8()
	{
		 return SerializeApplicationValues() + " " + DataHelper.ConvertToHexaDecimal((int)Addresses.UnusedApplication);
	}
}
