/*
 * Maintains an editable object list of network items for one network address and group number, and
 * saves changes through the command gateway service. The constructor wires the DynamicData
 * pipelines in order. The network combobox drives the application list. The selected application
 * decides which candidate grid is filled: groups, device channels for applications 206 and 228, or
 * sub-channels for 238. Each candidate grid hides items already in the object list and applies a
 * throttled search text and a user-selectable sort. Existing entries load asynchronously in
 * batches into a source cache that feeds ObjectListItems. Assign adds checked candidates, Remove
 * moves checked entries out, and Save sends deletions and additions on a thread-pool scheduler
 * before invoking the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// Checkbox state, select-all flags and the four busy flags are kept consistent by property setters
/// and AutoRefresh subscriptions. The three commands stay disabled while any busy flag is set.
/// </summary>
public class ObjectListManagerViewModel : ValidatableViewModel
{
	/// <summary>
	/// Signature of the counter behind GroupsCheckedItemsCount. It is re-pointed at whichever
	/// candidate grid matches the current application.
	/// </summary>
	private delegate int GetGroupsCount();

	/// <summary>
	/// Matches a path of the form Project/Network[n]/Unit[m]/NACObjectList/rest, capturing
	/// networkindex, unitindex and the trailing propertyname.
	/// </summary>
	private static readonly System.Text.RegularExpressions.Regex RegexObjectListPath = new System.Text.RegularExpressions.Regex("^Project/Network[[](?<networkindex>\\d+)[]]/Unit[[](?<unitindex>\\d+)[]]/NACObjectList/(?<propertyname>.*)$", System.Text.RegularExpressions.RegexOptions.Compiled);

	/// <summary>
	/// Matches a "!" followed by an OID segment, then a word segment with a bracketed object id,
	/// then the rest of the path, capturing nacoid, objectid and propertyname.
	/// </summary>
	private static readonly System.Text.RegularExpressions.Regex RegexObjectPath = new System.Text.RegularExpressions.Regex("!(?<nacoid>[^/]+)/(\\w+)\\[(?<objectid>[^\\]]+)\\]/(?<propertyname>.+)$", System.Text.RegularExpressions.RegexOptions.Compiled);

	/// <summary>
	/// Network passed to the constructor. It is used to find reachable networks, to start the first
	/// cache preload, to pick the initially selected network and, with groupnumber, to resolve the
	/// object-list OID.
	/// </summary>
	private int networkaddress;

	/// <summary>
	/// Used only together with networkaddress when InitializeObjectLists resolves nacobjectlistoid.
	/// </summary>
	private int groupnumber;

	private string devicename;

	/// <summary>
	/// Network addresses reachable from networkaddress. A null or empty sequence makes
	/// FilterReachableNetworks accept every network.
	/// </summary>
	private IEnumerable<int> reachablenetworks;

	private ISchedulerService schedulerservice;

	private IProjectService projectservice;

	private INetworkService networkservice;

	private IDeviceService deviceservice;

	private ICGateService cgateservice;

	private IDialogService dialogservice;

	private bool selectallobjectitems;

	private string networkname;

	private Models.Application selectedapplication;

	private GridItemModel selectedgroup;

	private bool selectallgroups;

	/// <summary>
	/// Backing store for GroupLists, filled by the groups pipeline sorted by the chosen comparer.
	/// </summary>
	private ObservableCollectionExtended<GridItemModel> groupsobservablecollection = new ObservableCollectionExtended<GridItemModel>();

	/// <summary>
	/// Backing store for DeviceLists. It holds one row per device and channel pair, for
	/// applications 206 and 228 only.
	/// </summary>
	private ObservableCollectionExtended<ObjectListDeviceChannelModel> deviceobservablecollection = new ObservableCollectionExtended<ObjectListDeviceChannelModel>();

	/// <summary>
	/// Backing store for EELDeviceLists. It holds one row per device, channel and sub-channel, for
	/// application 238 only.
	/// </summary>
	private ObservableCollectionExtended<ObjectListDeviceChannelSubChannelModel> eeldeviceobservablecollection = new ObservableCollectionExtended<ObjectListDeviceChannelSubChannelModel>();

	private string groupsearchtext;

	private ComboboxItemIntModel selectednetwork;

	private bool selectalldevices;

	private bool selectalleeldevices;

	/// <summary>
	/// OID of the object list being edited. InitializeObjectLists assigns it before MapToObjectList
	/// reads it, and saving passes it when adding entries.
	/// </summary>
	private string nacobjectlistoid;

	private int sysdeviceaddress;

	/// <summary>
	/// Entries last loaded from the helper, keyed by the helper's string key. MapToObjectList
	/// replaces the whole dictionary on every load.
	/// </summary>
	private Dictionary<string, ObjectListItemModel> initialobjectlists = new Dictionary<string, ObjectListItemModel>();

	/// <summary>
	/// Entries to delete on save. These are entries dropped while loading because a lookup failed,
	/// plus removed entries that already carried an OID. ExecuteSaveObjectLists sends one delete
	/// command per item here.
	/// </summary>
	private List<ObjectListItemModel> deletedobjects = new List<ObjectListItemModel>();

	private bool dialogresult;

	/// <summary>
	/// Callback supplied by the constructor's caller, invoked at the end of the background save
	/// work.
	/// </summary>
	private Action savecompletedhandler;

	private ObjectListItemModel selectedobjectitem;

	private string objectsearchtext;

	private bool isgroupgridbusy;

	private bool isdevicegridbusy;

	private bool iseeldevicegridbusy;

	private ObjectListDeviceChannelModel selecteddevice;

	private ObjectListDeviceChannelSubChannelModel selectedeeldevice;

	/// <summary>
	/// Source of truth for the object list. ObjectListItems is only a filtered, sorted view of it,
	/// so additions and removals must go through this cache. Items are keyed by their own hash
	/// code.
	/// </summary>
	private readonly SourceCache<ObjectListItemModel, int> objectlistitemsourcecache = new SourceCache<ObjectListItemModel, int>((ObjectListItemModel x) => x.GetHashCode());

	/// <summary>
	/// Remains null until the first count subscription in the constructor fires. While it is null,
	/// GroupsCheckedItemsCount reports 0, so AssignApplication stays disabled.
	/// </summary>
	private GetGroupsCount GetGroupsCountHandler;

	/// <summary>
	/// FilterErrorDevices sets this field directly, without a change notification. The
	/// SelectedApplication setter clears it and then raises the property.
	/// </summary>
	private bool errordevicetooltipvisible;

	/// <summary>
	/// Applications of the selected network, excluding address 255, bound on the dispatcher
	/// scheduler.
	/// </summary>
	public IObservableCollection<Models.Application> ApplicationLists { get; private set; } = new ObservableCollectionExtended<Models.Application>();


	/// <summary>
	/// Filtered and sorted view of objectlistitemsourcecache. Selection handlers, the assigned-item
	/// filters and the remove command read it directly.
	/// </summary>
	public IObservableCollection<ObjectListItemModel> ObjectListItems { get; private set; } = new ObservableCollectionExtended<ObjectListItemModel>();


	/// <summary>
	/// Enabled only while no busy flag is set and at least one object-list entry is checked.
	/// </summary>
	public ReactiveCommand<Unit, Unit> RemoveAssignedApplication { get; private set; }

	/// <summary>
	/// Enabled only while no busy flag is set and the active candidate grid has at least one
	/// checked row.
	/// </summary>
	public ReactiveCommand<Unit, Unit> AssignApplication { get; private set; }

	/// <summary>
	/// Enabled whenever no busy flag is set, even when nothing has changed.
	/// </summary>
	public ReactiveCommand<Unit, Unit> SaveObjectLists { get; private set; }

	public string NetworkName
	{
		get
		{
			return networkname;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref networkname, value, "NetworkName");
		}
	}

	public string DeviceName
	{
		get
		{
			return devicename;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref devicename, value, "DeviceName");
		}
	}

	public bool SelectAllObjectItems
	{
		get
		{
			return selectallobjectitems;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref selectallobjectitems, value, "SelectAllObjectItems");
			// The bulk update is started without being awaited, so the setter returns before the
			// rows change. UpdateSelectAllObjectItemState writes the backing field directly rather
			// than through this setter, which keeps the two from re-triggering each other.
			new Action(async delegate
			{
				await UpdateSelectionStateOfObjectItems(value);
			})();
		}
	}

	public ObjectListItemModel SelectedObjectItem
	{
		get
		{
			return selectedobjectitem;
		}
		set
		{
			// Runs before the field changes, so the handler can still read the previous
			// selectedobjectitem as the anchor for a Shift range.
			HandleExtendedSelectionForObjectItems(value);
			this.RaiseAndSetIfChanged(ref selectedobjectitem, value, "SelectedObjectItem");
			// Recomputes the select-all checkbox after the click may have changed several check
			// states.
			UpdateSelectAllObjectItemState();
		}
	}

	public int ObjectListItemsCount => ObjectListItems?.Count ?? 0;

	/// <summary>
	/// Counted on every read. Bindings and canremove learn about changes only when
	/// UpdateSelectAllObjectItemState raises this property.
	/// </summary>
	public int ObjectListCheckedItemsCount => ObjectListItems?.Count((ObjectListItemModel x) => x.IsChecked) ?? 0;

	/// <summary>
	/// Delegates to whichever counter the count subscriptions last installed, so its meaning
	/// follows the selected application.
	/// </summary>
	public int GroupsCheckedItemsCount => GetGroupsCountHandler?.Invoke() ?? 0;

	public int NetworkCount => NetworkLists?.Count() ?? 0;

	public int ApplicationCount => ApplicationLists?.Count() ?? 0;

	public int GroupsCount => GroupLists?.Count() ?? 0;

	public int DevicesCount => DeviceLists?.Count() ?? 0;

	public int EELDevicesCount => EELDeviceLists?.Count() ?? 0;

	public IObservableCollection<ComboboxItemIntModel> NetworkLists { get; private set; } = new ObservableCollectionExtended<ComboboxItemIntModel>();


	/// <summary>
	/// Every non-null value starts a cache preload for that network and switches the application
	/// list to that network's applications.
	/// </summary>
	public ComboboxItemIntModel SelectedNetwork
	{
		get
		{
			return selectednetwork;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref selectednetwork, value, "SelectedNetwork");
		}
	}

	public Models.Application SelectedApplication
	{
		get
		{
			return selectedapplication;
		}
		set
		{
			// Cleared first so each newly selected application starts with the tooltip hidden.
			// FilterErrorDevices may turn it on again while the device pipeline filters that
			// application's devices.
			errordevicetooltipvisible = false;
			this.RaiseAndSetIfChanged(ref selectedapplication, value, "SelectedApplication");
			// Raised explicitly because the field was written directly, bypassing
			// RaiseAndSetIfChanged.
			this.RaisePropertyChanged("ErrorDeviceTooltipVisible");
		}
	}

	public IObservableCollection<GridItemModel> GroupLists => groupsobservablecollection;

	public IObservableCollection<ObjectListDeviceChannelModel> DeviceLists => deviceobservablecollection;

	public IObservableCollection<ObjectListDeviceChannelSubChannelModel> EELDeviceLists => eeldeviceobservablecollection;

	public GridItemModel SelectedGroup
	{
		get
		{
			return selectedgroup;
		}
		set
		{
			// Same ordering as SelectedObjectItem: the handler runs while selectedgroup still
			// holds the previous row, which it uses as the Shift-range anchor.
			HandleExtendedSelectionForGroups(value);
			this.RaiseAndSetIfChanged(ref selectedgroup, value, "SelectedGroup");
			UpdateGroupsSelectAllState();
		}
	}

	public bool SelectAllGroups
	{
		get
		{
			return selectallgroups;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref selectallgroups, value, "SelectAllGroups");
			// Fire-and-forget bulk update. UpdateGroupsSelectAllState writes selectallgroups
			// directly, so this setter does not run again when the state is recomputed.
			new Action(async delegate
			{
				await UpdateSelectionStateOfGroups(value);
			})();
		}
	}

	public ObjectListDeviceChannelModel SelectedDevice
	{
		get
		{
			return selecteddevice;
		}
		set
		{
			// Runs before selecteddevice is replaced, so the previous device row can anchor a
			// Shift range.
			HandleExtendedSelectionForDevices(value);
			this.RaiseAndSetIfChanged(ref selecteddevice, value, "SelectedDevice");
			UpdateDevicesSelectAllState();
		}
	}

	public bool SelectAllDevices
	{
		get
		{
			return selectalldevices;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref selectalldevices, value, "SelectAllDevices");
			// Fire-and-forget bulk update of every device row, guarded by IsDeviceGridBusy inside
			// UpdateSelectionStateOfDevices.
			new Action(async delegate
			{
				await UpdateSelectionStateOfDevices(value);
			})();
		}
	}

	public ObjectListDeviceChannelSubChannelModel SelectedEELDevice
	{
		get
		{
			return selectedeeldevice;
		}
		set
		{
			// Runs before selectedeeldevice is replaced, so the previous sub-channel row can
			// anchor a Shift range.
			HandleExtendedSelectionForEELDevices(value);
			this.RaiseAndSetIfChanged(ref selectedeeldevice, value, "SelectedEELDevice");
			UpdateEELDevicesSelectAllState();
		}
	}

	public bool SelectAllEELDevices
	{
		get
		{
			return selectalleeldevices;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref selectalleeldevices, value, "SelectAllEELDevices");
			// Fire-and-forget bulk update of every sub-channel row, guarded by
			// IsEELDeviceGridBusy.
			new Action(async delegate
			{
				await UpdateSelectionStateOfEELDevices(value);
			})();
		}
	}

	/// <summary>
	/// One search text serves all three candidate grids. Each pipeline throttles it by 250 ms
	/// before rebuilding its predicate.
	/// </summary>
	public string GroupSearchText
	{
		get
		{
			return groupsearchtext;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref groupsearchtext, value, "GroupSearchText");
		}
	}

	/// <summary>
	/// Filters the object-list view after a 250 ms throttle, through ObjectSearchFilter.
	/// </summary>
	public string ObjectSearchText
	{
		get
		{
			return objectsearchtext;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref objectsearchtext, value, "ObjectSearchText");
		}
	}

	/// <summary>
	/// Set to true by ExecuteSaveObjectLists as soon as the save work has been scheduled.
	/// </summary>
	public bool DialogResult
	{
		get
		{
			return dialogresult;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref dialogresult, value, "DialogResult");
		}
	}

	/// <summary>
	/// True while group check states are changed in bulk or by a click. Like the other busy flags,
	/// it disables all three commands.
	/// </summary>
	public bool IsGroupGridBusy
	{
		get
		{
			return isgroupgridbusy;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref isgroupgridbusy, value, "IsGroupGridBusy");
		}
	}

	public bool IsDeviceGridBusy
	{
		get
		{
			return isdevicegridbusy;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref isdevicegridbusy, value, "IsDeviceGridBusy");
		}
	}

	public bool IsEELDeviceGridBusy
	{
		get
		{
			return iseeldevicegridbusy;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref iseeldevicegridbusy, value, "IsEELDeviceGridBusy");
		}
	}

	public bool ErrorDeviceTooltipVisible
	{
		get
		{
			return errordevicetooltipvisible;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref errordevicetooltipvisible, value, "ErrorDeviceTooltipVisible");
		}
	}

	/// <summary>
	/// Computed on each read by UpdateGroupsHeader. The count subscriptions raise it when the
	/// relevant grid's size or the application changes.
	/// </summary>
	public string GroupsHeader => UpdateGroupsHeader();

	/// <summary>
	/// Holds the four group sort options. Its SelectedItem supplies the comparer used by the groups
	/// pipeline.
	/// </summary>
	public SortParameterData<GridItemModel> GroupsSortParameters { get; private set; }

	public SortContainer<GridItemModel> GroupAddressAscending { get; private set; }

	public SortContainer<GridItemModel> GroupAddressDescending { get; private set; }

	public SortContainer<GridItemModel> GroupNameAscending { get; private set; }

	public SortContainer<GridItemModel> GroupNameDescending { get; private set; }

	/// <summary>
	/// Holds the six object-list sort options. Its SelectedItem supplies the comparer for
	/// ObjectListItems.
	/// </summary>
	public SortParameterData<ObjectListItemModel> ObjectSortParameters { get; private set; }

	public SortContainer<ObjectListItemModel> ObjectNetworkAscending { get; private set; }

	public SortContainer<ObjectListItemModel> ObjectNetworkDescending { get; private set; }

	public SortContainer<ObjectListItemModel> ObjectApplicationAscending { get; private set; }

	public SortContainer<ObjectListItemModel> ObjectApplicationDescending { get; private set; }

	public SortContainer<ObjectListItemModel> ObjectNameAscending { get; private set; }

	public SortContainer<ObjectListItemModel> ObjectNameDescending { get; private set; }

	/// <summary>
	/// Holds the eight device and channel sort options that feed the device pipeline's comparer.
	/// </summary>
	public SortParameterData<ObjectListDeviceChannelModel> DeviceSortParameters { get; private set; }

	public SortContainer<ObjectListDeviceChannelModel> DeviceIDAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelModel> DeviceIDDescending { get; private set; }

	public SortContainer<ObjectListDeviceChannelModel> DeviceNameAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelModel> DeviceNameDescending { get; private set; }

	public SortContainer<ObjectListDeviceChannelModel> ChannelIDAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelModel> ChannelIDDescending { get; private set; }

	public SortContainer<ObjectListDeviceChannelModel> ChannelNameAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelModel> ChannelNameDescending { get; private set; }

	/// <summary>
	/// Holds the ten sub-channel sort options that feed the sub-channel pipeline's comparer.
	/// </summary>
	public SortParameterData<ObjectListDeviceChannelSubChannelModel> EELDeviceSortParameters { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELDeviceNameAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELDeviceNameDescending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELChannelNameAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELChannelNameDescending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELSubChannelIDAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELSubChannelIDDescending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELSubChannelNameAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELSubChannelNameDescending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELTestGroupNameAscending { get; private set; }

	public SortContainer<ObjectListDeviceChannelSubChannelModel> EELTestGroupNameDescending { get; private set; }

	public ObjectListManagerViewModel(int networkAddress, int groupNumber, string deviceName, Action savecompleted)
	{
		networkaddress = networkAddress;
		groupnumber = groupNumber;
		// Assigned through the property so the change notification is raised.
		DeviceName = deviceName;
		savecompletedhandler = savecompleted;
		// Services are resolved from the Splat locator. networkservice is used in the next lines,
		// so it has to be registered before construction.
		schedulerservice = Locator.Current.GetService<ISchedulerService>(null);
		projectservice = Locator.Current.GetService<IProjectService>(null);
		networkservice = Locator.Current.GetService<INetworkService>(null);
		deviceservice = Locator.Current.GetService<IDeviceService>(null);
		cgateservice = Locator.Current.GetService<ICGateService>(null);
		dialogservice = Locator.Current.GetService<IDialogService>(null);
		// The out value from GetReachableNetworks is discarded; only the address sequence is kept.
		reachablenetworks = networkservice.GetReachableNetworks(networkAddress, out var _);
		// Preload is started without awaiting, so the constructor does not wait for the network
		// cache.
		networkservice.PreLoadCacheForNetworkAsync(networkaddress);
		// Re-evaluates which networks are selectable each time the object-list count changes,
		// including once at subscription.
		this.WhenValueChanged((ObjectListManagerViewModel x) => x.ObjectListItemsCount, notifyOnInitialValue: true).Subscribe(delegate(int count)
		{
			UpdateNetworkLists(count);
		});
		// Network pipeline: drops address 255 and unreachable networks, wraps each as a combobox
		// item, and binds on the dispatcher. Change sets larger than 25 items are applied as a
		// reset.
		networkservice.ObservableNetworksCache.Connect()
			.Filter((Network app) => app.Address != 255)
			.Filter((Network net) => FilterReachableNetworks(net))
			.Transform((Network x) => ToComboboxItem(x?.TagName, x.Address))
			.ObserveOn(schedulerservice.Dispatcher)
			.Bind(NetworkLists, 25)
			.Subscribe(delegate
			{
				// After every change to the network list, the selection is set back to the item
				// whose value equals the constructor's network address, or null if it is absent.
				SelectedNetwork = NetworkLists?.FirstOrDefault((ComboboxItemIntModel d) => d.Value == networkaddress);
				this.RaisePropertyChanged("NetworkCount");
			});
		// Warms the cache for each network the user picks, without awaiting.
		this.WhenAnyValue((Expression<Func<ObjectListManagerViewModel, ComboboxItemIntModel>>)((ObjectListManagerViewModel x) => x.SelectedNetwork)).WhereNotNull().Subscribe(delegate(ComboboxItemIntModel x)
		{
			networkservice.PreLoadCacheForNetworkAsync(x.Value);
		});
		// The inner Switch follows the latest Network object emitted for the selected address and
		// connects to its application cache. The outer Switch drops the previous network's stream
		// when the selection changes, so only one network's applications reach ApplicationLists.
		this.WhenAnyValue((Expression<Func<ObjectListManagerViewModel, ComboboxItemIntModel>>)((ObjectListManagerViewModel x) => x.SelectedNetwork)).WhereNotNull().Select((ComboboxItemIntModel x) => networkservice.ObservableNetworksCache.WatchValue(x.Value)
				.Select((Network n) => n.ObservableApplicationsCache.Connect()).Switch())
			.Switch()
			.Filter((Models.Application app) => app.Address != 255)
			.ObserveOn(schedulerservice.Dispatcher)
			.Bind(ApplicationLists, 25)
			.Subscribe(delegate
			{
				// After each application list change, application 56 becomes the selection, or
				// null when the network has none.
				SelectedApplication = ApplicationLists?.FirstOrDefault((Models.Application b) => b.Address == 56);
				this.RaisePropertyChanged("ApplicationCount");
			});
		GroupsSortParameters = new SortParameterData<GridItemModel>();
		// Must run before groupscomparer is built. It sets SelectedItem to address ascending, so
		// the pipeline starts with a comparer.
		ConfigureGroupSortParameters();
		// Search predicate stream for groups. Typing is throttled by 250 ms on the dispatcher,
		// then turned into a predicate by BuildFilter.
		IObservable<Func<Group, bool>> groupsearchfilter = this.WhenValueChanged((ObjectListManagerViewModel x) => x.GroupSearchText, notifyOnInitialValue: true)
			.Throttle(TimeSpan.FromMilliseconds(250.0), schedulerservice.Dispatcher)
			.Select(BuildFilter);
		// Rebuilt whenever ObjectListItemsCount changes, so groups already in the list drop out of
		// the grid and removed ones come back.
		IObservable<Func<Group, bool>> assignedgroupsfilter = this.WhenValueChanged((ObjectListManagerViewModel x) => x.ObjectListItemsCount, notifyOnInitialValue: true)
			.Select(FilterAssignedGroups);
		IObservable<IComparer<GridItemModel>> groupscomparer = GroupsSortParameters.WhenAnyValue((SortParameterData<GridItemModel> x) => x.SelectedItem)
			.Select((SortContainer<GridItemModel> o) => o.Comparer);
		// Groups pipeline for the selected application: excludes address 255, already assigned
		// groups and search mismatches, then converts each to a GridItemModel. It sorts with the
		// selected comparer, falling back to a reset above 100 changes.
		this.WhenAnyValue((ObjectListManagerViewModel x) => x.SelectedApplication)
			.WhereNotNull()
			.Select((Models.Application g) => g.ObservableGroupsCache)
			.Switch()
			.Filter((Group app) => app.Address != 255)
			.Filter(assignedgroupsfilter)
			.Filter(groupsearchfilter)
			.Transform((Group t) => new GridItemModel(t.Address, t.Name))
			.ObserveOn(schedulerservice.Dispatcher)
			.Sort(groupscomparer, SortOptimisations.None, 100)
			.Bind(GroupLists)
			.Subscribe();
		// AutoRefresh re-evaluates rows when one of their properties changes, so checking a group
		// updates the select-all checkbox and the checked count.
		GroupLists.ToObservableChangeSet<IObservableCollection<GridItemModel>, GridItemModel>().AutoRefresh().Filter((GridItemModel x) => x.IsChecked)
			.Subscribe(delegate
			{
				UpdateGroupsSelectAllState();
			});
		DeviceSortParameters = new SortParameterData<ObjectListDeviceChannelModel>();
		ConfigureDeviceSortParameters();
		// Hides device channels already assigned for the selected network and application. It is
		// rebuilt on each object-list count change.
		IObservable<Func<ObjectListDeviceChannelModel, bool>> assigneddevicesfilter = this.WhenValueChanged((ObjectListManagerViewModel x) => x.ObjectListItemsCount, notifyOnInitialValue: true)
			.Select(FilterAssignedDevices);
		// Device search reuses GroupSearchText with the same 250 ms throttle, matched by
		// BuildDeviceFilter.
		IObservable<Func<ObjectListDeviceChannelModel, bool>> devicesearchfilter = this.WhenValueChanged((ObjectListManagerViewModel x) => x.GroupSearchText, notifyOnInitialValue: true)
			.Throttle(TimeSpan.FromMilliseconds(250.0), schedulerservice.Dispatcher)
			.Select(BuildDeviceFilter);
		IObservable<IComparer<ObjectListDeviceChannelModel>> devicescomparer = DeviceSortParameters.WhenAnyValue((SortParameterData<ObjectListDeviceChannelModel> x) => x.SelectedItem)
			.Select((SortContainer<ObjectListDeviceChannelModel> o) => o.Comparer);
		EELDeviceSortParameters = new SortParameterData<ObjectListDeviceChannelSubChannelModel>();
		ConfigureEELDeviceSortParameters();
		// Hides sub-channels already assigned, rebuilt on each object-list count change.
		IObservable<Func<ObjectListDeviceChannelSubChannelModel, bool>> assignedeeldevicesfilter = this.WhenValueChanged((ObjectListManagerViewModel x) => x.ObjectListItemsCount, notifyOnInitialValue: true)
			.Select(FilterAssignedEELDevices);
		IObservable<Func<ObjectListDeviceChannelSubChannelModel, bool>> eeldevicesearchfilter = this.WhenValueChanged((ObjectListManagerViewModel x) => x.GroupSearchText, notifyOnInitialValue: true)
			.Throttle(TimeSpan.FromMilliseconds(250.0), schedulerservice.Dispatcher)
			.Select(BuildDeviceEELFilter);
		IObservable<IComparer<ObjectListDeviceChannelSubChannelModel>> eeldevicescomparer = EELDeviceSortParameters.WhenAnyValue((SortParameterData<ObjectListDeviceChannelSubChannelModel> x) => x.SelectedItem)
			.Select((SortContainer<ObjectListDeviceChannelSubChannelModel> o) => o.Comparer);
		// Device pipeline, fed only when the application is 206 or 228. Devices are screened by
		// FilterErrorDevices. Each device expands into one row per channel it has when added or
		// updated, keyed by (DeviceID, ChannelID).
		this.WhenAnyValue((ObjectListManagerViewModel x) => x.SelectedApplication)
			.WhereNotNull()
			.Where((Models.Application x) => x.Address != 255)
			.Where((Models.Application x) => x.Address == 206 || x.Address == 228)
			.Select((Models.Application g) => g.ObservableDeviceChannelsCache)
			.Switch()
			.Filter((DeviceChannel devicechannel) => devicechannel.Address != 255 && FilterErrorDevices(devicechannel))
			.TransformMany((DeviceChannel device) => device.ObservableChannelsCache.Items.Select((Channel channel) => new ObjectListDeviceChannelModel
			{
				DeviceID = device.Address,
				DeviceName = device.Name,
				ChannelID = channel.Address,
				ChannelName = channel.Name
			}), (ObjectListDeviceChannelModel x) => (x.DeviceID, x.ChannelID))
			.Filter(assigneddevicesfilter)
			.Filter(devicesearchfilter)
			.ObserveOn(schedulerservice.Dispatcher)
			.Sort(devicescomparer, SortOptimisations.None, 100)
			.Bind(DeviceLists)
			.Subscribe();
		// Sub-channel pipeline, fed only for application 238. It flattens device, channel and
		// sub-channel into rows built by TranformEELObjectList, keyed by the three addresses.
		this.WhenAnyValue((ObjectListManagerViewModel x) => x.SelectedApplication)
			.WhereNotNull()
			.Where((Models.Application x) => x.Address != 255)
			.Where((Models.Application x) => x.Address == 238)
			.Select((Models.Application g) => g.ObservableDeviceChannelsCache)
			.Switch()
			.Filter((DeviceChannel app) => app.Address != 255)
			.TransformMany((DeviceChannel device) => device.ObservableChannelsCache.Items.SelectMany((Channel channel) => channel.ObservableSubChannelsCache.Items.Select((SubChannel subchannel) => TranformEELObjectList(device, channel, subchannel))), (ObjectListDeviceChannelSubChannelModel x) => (x.DeviceID, x.ChannelID, x.SubChannelID))
			.Filter(assignedeeldevicesfilter)
			.Filter(eeldevicesearchfilter)
			.ObserveOn(schedulerservice.Dispatcher)
			.Sort(eeldevicescomparer, SortOptimisations.None, 100)
			.Bind(EELDeviceLists)
			.Subscribe();
		// Keeps the device select-all checkbox in step with individual row changes.
		DeviceLists.ToObservableChangeSet<IObservableCollection<ObjectListDeviceChannelModel>, ObjectListDeviceChannelModel>().AutoRefresh().Filter((ObjectListDeviceChannelModel x) => x.IsChecked)
			.Subscribe(delegate
			{
				UpdateDevicesSelectAllState();
			});
		// For applications outside APPLICATIONS_DEVICE_CHANNEL_STRUCTURES, the header shows the
		// group count and the checked counter points at GroupLists.
		this.WhenAnyValue((ObjectListManagerViewModel x) => x.GroupLists.Count, (ObjectListManagerViewModel x) => x.SelectedApplication)
			.Where(x => x.Item2 != null && !CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(x.Item2.Address))
			.Subscribe(delegate
			{
				this.RaisePropertyChanged("GroupsHeader");
				GetGroupsCountHandler = () => GroupLists.Count((GridItemModel a) => a.IsChecked);
				UpdateGroupsSelectAllState();
			});
		// For applications 206 and 228, the header and the checked counter switch to DeviceLists.
		this.WhenAnyValue((ObjectListManagerViewModel x) => x.DeviceLists.Count, (ObjectListManagerViewModel x) => x.SelectedApplication)
			.Where(x => x.Item2 != null && (x.Item2.Address == 206 || x.Item2.Address == 228))
			.Subscribe(delegate
			{
				this.RaisePropertyChanged("GroupsHeader");
				GetGroupsCountHandler = () => DeviceLists.Count((ObjectListDeviceChannelModel a) => a.IsChecked);
				UpdateDevicesSelectAllState();
			});
		EELDeviceLists.ToObservableChangeSet<IObservableCollection<ObjectListDeviceChannelSubChannelModel>, ObjectListDeviceChannelSubChannelModel>().AutoRefresh().Filter((ObjectListDeviceChannelSubChannelModel x) => x.IsChecked)
			.Subscribe(delegate
			{
				UpdateEELDevicesSelectAllState();
			});
		// For application 238, the header and the checked counter switch to EELDeviceLists.
		this.WhenAnyValue((ObjectListManagerViewModel x) => x.EELDeviceLists.Count, (ObjectListManagerViewModel x) => x.SelectedApplication)
			.Where(x => x.Item2 != null && x.Item2.Address == 238)
			.Subscribe(delegate
			{
				this.RaisePropertyChanged("GroupsHeader");
				GetGroupsCountHandler = () => EELDeviceLists.Count((ObjectListDeviceChannelSubChannelModel a) => a.IsChecked);
				UpdateEELDevicesSelectAllState();
			});
		// Save is allowed whenever none of the four busy flags is set.
		IObservable<bool> cansave = this.WhenAnyValue<ObjectListManagerViewModel, bool, bool, bool, bool, bool>((Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsGroupGridBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsDeviceGridBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsEELDeviceGridBusy), (bool isbusy, bool isgroupgridbusy, bool isdevicegridbusy, bool iseeldevicegridbusy) => !isbusy && !isgroupgridbusy && !isdevicegridbusy && !iseeldevicegridbusy);
		// ObjectListCheckedItemsCount is computed, so this condition updates only when
		// UpdateSelectAllObjectItemState raises that property.
		IObservable<bool> canremove = this.WhenAnyValue<ObjectListManagerViewModel, bool, bool, bool, bool, bool, int>((Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsGroupGridBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsDeviceGridBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsEELDeviceGridBusy), (Expression<Func<ObjectListManagerViewModel, int>>)((ObjectListManagerViewModel x) => x.ObjectListCheckedItemsCount), (bool isbusy, bool isgroupgridbusy, bool isdevicegridbusy, bool iseeldevicegridbusy, int count) => !isbusy && !isgroupgridbusy && !isdevicegridbusy && !iseeldevicegridbusy && count > 0);
		// GroupsCheckedItemsCount is raised by each Update*SelectAllState method, which keeps
		// assign enablement current for whichever grid is active.
		IObservable<bool> canassign = this.WhenAnyValue<ObjectListManagerViewModel, bool, bool, bool, bool, bool, int>((Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsGroupGridBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsDeviceGridBusy), (Expression<Func<ObjectListManagerViewModel, bool>>)((ObjectListManagerViewModel x) => x.IsEELDeviceGridBusy), (Expression<Func<ObjectListManagerViewModel, int>>)((ObjectListManagerViewModel x) => x.GroupsCheckedItemsCount), (bool isbusy, bool isgroupgridbusy, bool isdevicegridbusy, bool iseeldevicegridbusy, int count) => !isbusy && !isgroupgridbusy && !isdevicegridbusy && !iseeldevicegridbusy && count > 0);
		RemoveAssignedApplication = ReactiveCommand.CreateFromTask(ExecuteRemoveAssignedApplication, canremove);
		AssignApplication = ReactiveCommand.CreateFromTask(ExecuteAssignApplication, canassign);
		SaveObjectLists = ReactiveCommand.CreateFromTask(ExecuteSaveObjectLists, cansave);
		ObjectSortParameters = new SortParameterData<ObjectListItemModel>();
		// Sets network ascending as the default object-list order before the comparer stream is
		// read.
		ConfigureObjectSortParameters();
		IObservable<IComparer<ObjectListItemModel>> objectscomparer = ObjectSortParameters.WhenAnyValue((SortParameterData<ObjectListItemModel> x) => x.SelectedItem)
			.Select((SortContainer<ObjectListItemModel> o) => o.Comparer);
		IObservable<Func<ObjectListItemModel, bool>> objectsearchfilter = this.WhenValueChanged((ObjectListManagerViewModel x) => x.ObjectSearchText, notifyOnInitialValue: true)
			.Throttle(TimeSpan.FromMilliseconds(250.0), schedulerservice.Dispatcher)
			.Select(ObjectSearchFilter);
		// Object-list view pipeline: search filter, then dispatcher, then sort, then bind. After
		// every change, ObjectListItemsCount is raised, which rebuilds the assigned-item filters
		// and network enabling.
		objectlistitemsourcecache.AsObservableCache().Connect()
			.Filter(objectsearchfilter)
			.ObserveOn(schedulerservice.Dispatcher)
			.Sort(objectscomparer, SortOptimisations.None, 100)
			.Bind(ObjectListItems)
			.Subscribe(delegate
			{
				this.RaisePropertyChanged("ObjectListItemsCount");
			});
		// Checking or unchecking an entry re-evaluates the object-list select-all state and the
		// checked count that gates removal.
		ObjectListItems.ToObservableChangeSet<IObservableCollection<ObjectListItemModel>, ObjectListItemModel>().AutoRefresh().Filter((ObjectListItemModel x) => x.IsChecked)
			.Subscribe(delegate
			{
				UpdateSelectAllObjectItemState();
			});
		// A change in list size, such as after a load, removal or assignment, also recomputes the
		// select-all state.
		this.WhenAnyValue<ObjectListManagerViewModel, int>((Expression<Func<ObjectListManagerViewModel, int>>)((ObjectListManagerViewModel x) => x.ObjectListItemsCount)).ObserveOn(schedulerservice.Dispatcher).Subscribe(delegate
		{
			UpdateSelectAllObjectItemState();
		});
		// Loading starts last, once every pipeline is subscribed, so loaded entries flow through
		// them. It is not awaited.
		new Action(async delegate
		{
			await InitializeObjectLists();
		})();
	}

	/// <summary>
	/// Only for application 206: hides devices that have no custom properties or have no non-empty
	/// ErrorDeviceType property, and raises the tooltip flag when hiding for the latter. Every
	/// other application, and a null device, passes.
	/// </summary>
	private bool FilterErrorDevices(DeviceChannel errordevice)
	{
		if (SelectedApplication != null && SelectedApplication.Address == 206 && errordevice != null)
		{
			if (errordevice.CustomProperties == null)
			{
				return false;
			}
			CustomProperty errordevicetype = errordevice.CustomProperties.ObservableCustomPropertiesCache.Items.FirstOrDefault((CustomProperty x) => x.Name.Equals("ErrorDeviceType"));
			if (errordevicetype == null || string.IsNullOrEmpty(errordevicetype.Value))
			{
				// Set without notification. The SelectedApplication setter raises
				// ErrorDeviceTooltipVisible after this filter runs.
				errordevicetooltipvisible = true;
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Builds one sub-channel row. The TestGroupAddress property decides the test group: when
	/// absent, the address is 255 with the unassigned label; when empty, the address is 255.
	/// Otherwise the value is parsed and the name is taken from the selected application's group,
	/// defaulting to the unassigned label. For example, "12" with group 12 named "Stairs" gives 12
	/// and "Stairs", while "12" with no group 12 gives 12 and the unassigned label.
	/// </summary>
	private ObjectListDeviceChannelSubChannelModel TranformEELObjectList(DeviceChannel device, Channel channel, SubChannel subchannel)
	{
		// SingleOrDefault expects at most one property named TestGroupAddress on the sub-channel.
		string value = subchannel.CustomProperties.ObservableCustomPropertiesCache.Items.SingleOrDefault((CustomProperty item) => item.Name == "TestGroupAddress")?.Value;
		int TestGroupAddress = 255;
		string groupName = Language.Networks.DaliDeviceWorkspace_Unassigned;
		if (value != null)
		{
			TestGroupAddress = (string.IsNullOrEmpty(value) ? 255 : int.Parse(value));
			Group testgroup = SelectedApplication.ObservableGroupsCache.Items.SingleOrDefault((Group group) => group.Address == TestGroupAddress);
			if (testgroup != null && testgroup.Address != 255)
			{
				groupName = testgroup.Name;
			}
		}
		return new ObjectListDeviceChannelSubChannelModel
		{
			DeviceID = device.Address,
			DeviceName = device.Name,
			ChannelID = channel.Address,
			ChannelName = channel.Name,
			SubChannelID = subchannel.Address,
			SubChannelName = subchannel.Name,
			TestGroupAddress = TestGroupAddress,
			TestGroupName = groupName
		};
	}

	/// <summary>
	/// An empty list leaves select-all unchecked. The field is written directly so the setter's
	/// bulk update is not triggered; both properties are raised manually instead.
	/// </summary>
	public void UpdateSelectAllObjectItemState()
	{
		selectallobjectitems = ObjectListItems.Count > 0 && ObjectListItems.All((ObjectListItemModel x) => x.IsChecked);
		this.RaisePropertyChanged("SelectAllObjectItems");
		this.RaisePropertyChanged("ObjectListCheckedItemsCount");
	}

	/// <summary>
	/// Same rule for groups. It also raises GroupsCheckedItemsCount so the assign command
	/// re-evaluates.
	/// </summary>
	public void UpdateGroupsSelectAllState()
	{
		selectallgroups = GroupLists.Count > 0 && GroupLists.All((GridItemModel x) => x.IsChecked);
		this.RaisePropertyChanged("SelectAllGroups");
		this.RaisePropertyChanged("GroupsCheckedItemsCount");
	}

	/// <summary>
	/// Device version. It raises the shared checked count that canassign observes.
	/// </summary>
	public void UpdateDevicesSelectAllState()
	{
		selectalldevices = DeviceLists.Count > 0 && DeviceLists.All((ObjectListDeviceChannelModel x) => x.IsChecked);
		this.RaisePropertyChanged("SelectAllDevices");
		this.RaisePropertyChanged("GroupsCheckedItemsCount");
	}

	/// <summary>
	/// Sub-channel version. It raises the same shared checked count as the group and device
	/// versions.
	/// </summary>
	public void UpdateEELDevicesSelectAllState()
	{
		selectalleeldevices = EELDeviceLists.Count > 0 && EELDeviceLists.All((ObjectListDeviceChannelSubChannelModel x) => x.IsChecked);
		this.RaisePropertyChanged("SelectAllEELDevices");
		this.RaisePropertyChanged("GroupsCheckedItemsCount");
	}

	/// <summary>
	/// Asks for confirmation only when there are unsaved modifications, with Yes as the default
	/// button. Saving happens only when the dialog returns Yes; otherwise nothing is sent.
	/// </summary>
	public async Task ConfirmAndSaveObjectList()
	{
		if (IsModified)
		{
			DialogResult result = dialogservice.ShowCustomDialog(Language.Common.Confirmation, Language.Networks.ObjectListManager_SaveConfirmationCaption, Language.Networks.ObjectListManager_SaveConfirmationMessage, new DialogButton[]
			{
				DialogButton.No,
				DialogButton.Yes
			}, DialogButton.Yes, DialogType.Confirmation);
			if (result.Reason == DialogReason.Yes)
			{
				await ExecuteSaveObjectLists();
			}
		}
	}

	/// <summary>
	/// Resolves the object-list OID before loading. IsBusy keeps the commands disabled during the
	/// load. Any exception is logged, and finally guarantees the busy flag is cleared.
	/// </summary>
	private async Task InitializeObjectLists()
	{
		try
		{
			nacobjectlistoid = await ObjectListHelper.Instance.GetNacObjectListOIDAsync(networkaddress, groupnumber, true);
			IsBusy = true;
			await MapToObjectList();
			IsBusy = false;
		}
		catch (Exception exception)
		{
			Log.Error(exception);
		}
		finally
		{
			IsBusy = false;
		}
	}

	/// <summary>
	/// Replaces the cache contents with the helper's list, treating a null result as empty. Items
	/// are resolved and pushed 500 at a time, so 1200 items go in as ranges 0..500, 500..1000 and
	/// 1000..1200, and the grid fills progressively.
	/// </summary>
	private async Task MapToObjectList()
	{
		initialobjectlists.Clear();
		initialobjectlists = await ObjectListHelper.Instance.GetObjectListsAsync(nacobjectlistoid);
		objectlistitemsourcecache.Clear();
		List<ObjectListItemModel> ItemsToLoad = initialobjectlists?.Values?.ToList() ?? new List<ObjectListItemModel>();
		int TotalItemProcessed = 0;
		while (TotalItemProcessed < ItemsToLoad.Count)
		{
			// The batch end is capped at the list size, so the final batch may be shorter than
			// 500.
			int batchend = ((TotalItemProcessed + 500 <= ItemsToLoad.Count) ? (TotalItemProcessed + 500) : ItemsToLoad.Count);
			IEnumerable<ObjectListItemModel> items = await UpdateLoadedObjectNames(ItemsToLoad.Take(TotalItemProcessed..batchend));
			UpdateObjectListsWithData(items);
			TotalItemProcessed = batchend;
		}
	}

	/// <summary>
	/// Edit wraps the whole batch in one change set, so the view re-sorts once per batch instead of
	/// once per item.
	/// </summary>
	private void UpdateObjectListsWithData(IEnumerable<ObjectListItemModel> objects)
	{
		objectlistitemsourcecache.Edit(delegate(ISourceUpdater<ObjectListItemModel, int> obj)
		{
			obj.AddOrUpdate(objects);
		});
	}

	/// <summary>
	/// Null entries are skipped. An entry whose network is unknown, or whose application, group,
	/// device, channel or sub-channel lookup fails, is moved to deletedobjects so saving deletes
	/// it. Only entries that resolve fully are returned.
	/// </summary>
	private async Task<IEnumerable<ObjectListItemModel>> UpdateLoadedObjectNames(IEnumerable<ObjectListItemModel> objects)
	{
		List<ObjectListItemModel> updatedobjects = new List<ObjectListItemModel>();
		foreach (ObjectListItemModel obj in objects)
		{
			if (obj != null)
			{
				if (networkservice.LookupNetwork(obj.NetworkAddress) == null)
				{
					deletedobjects.Add(obj);
					continue;
				}
				// The network cache is loaded before the lookups below, since they read that
				// cache.
				await networkservice.PreLoadCacheForNetworkAsync(obj.NetworkAddress);
				// The checks short-circuit in order, so names are filled only up to the first
				// lookup that fails.
				if (UpdateNetworkName(obj) && UpdateApplicationName(obj) && UpdateGroupName(obj) && UpdateDeviceName(obj))
				{
					updatedobjects.Add(obj);
				}
				else
				{
					deletedobjects.Add(obj);
				}
			}
		}
		return updatedobjects;
	}

	/// <summary>
	/// Device and channel names are resolved only when both ids are present. A sub-channel id uses
	/// DeviceId.Value and ChannelId.Value, so it requires both of those to be set. A missing
	/// device, channel or sub-channel makes the entry invalid.
	/// </summary>
	private bool UpdateDeviceName(ObjectListItemModel obj)
	{
		if (obj.DeviceId.HasValue && obj.ChannelId.HasValue)
		{
			DeviceChannel device = networkservice.LookupDevice(obj.NetworkAddress, obj.ApplicationAddress, obj.DeviceId.Value);
			if (device == null)
			{
				return false;
			}
			obj.DeviceName = device.Name;
			Channel channel = networkservice.LookupChannel(obj.NetworkAddress, obj.ApplicationAddress, obj.DeviceId.Value, obj.ChannelId.Value);
			if (channel == null)
			{
				return false;
			}
			obj.ChannelName = channel.Name;
		}
		if (obj.SubChannelId.HasValue)
		{
			SubChannel subchannel = networkservice.LookupSubChannel(obj.NetworkAddress, obj.ApplicationAddress, obj.DeviceId.Value, obj.ChannelId.Value, obj.SubChannelId.Value);
			if (subchannel == null)
			{
				return false;
			}
			obj.SubChannelName = subchannel.Name;
		}
		return true;
	}

	/// <summary>
	/// A group address is optional. Without one, the entry passes, and a group that cannot be found
	/// fails it.
	/// </summary>
	private bool UpdateGroupName(ObjectListItemModel obj)
	{
		if (obj.GroupAddress.HasValue)
		{
			Group group = networkservice.LookupGroup(obj.NetworkAddress, obj.ApplicationAddress, obj.GroupAddress.Value);
			if (group == null)
			{
				return false;
			}
			obj.GroupName = group.Name;
		}
		return true;
	}

	/// <summary>
	/// Every entry must name an application that exists on its network.
	/// </summary>
	private bool UpdateApplicationName(ObjectListItemModel obj)
	{
		Models.Application application = networkservice.LookupApplication(obj.NetworkAddress, obj.ApplicationAddress);
		if (application == null)
		{
			return false;
		}
		obj.ApplicationName = application.Name;
		return true;
	}

	/// <summary>
	/// The network's display name comes from its TagName.
	/// </summary>
	private bool UpdateNetworkName(ObjectListItemModel obj)
	{
		Network network = networkservice.LookupNetwork(obj.NetworkAddress);
		if (network == null)
		{
			return false;
		}
		obj.NetworkName = network.TagName;
		return true;
	}

	/// <summary>
	/// Each container is given GroupsSortParameters and then added to it. Selecting
	/// GroupAddressAscending sets the initial comparer for the groups pipeline.
	/// </summary>
	private void ConfigureGroupSortParameters()
	{
		GroupAddressAscending = new SortContainer<GridItemModel>(GroupsSortParameters, "Ascending", SortExpressionComparer<GridItemModel>.Ascending((GridItemModel m) => m.Address));
		GroupAddressDescending = new SortContainer<GridItemModel>(GroupsSortParameters, "Descending", SortExpressionComparer<GridItemModel>.Descending((GridItemModel m) => m.Address));
		GroupNameAscending = new SortContainer<GridItemModel>(GroupsSortParameters, "Ascending", SortExpressionComparer<GridItemModel>.Ascending((GridItemModel m) => m.Name));
		GroupNameDescending = new SortContainer<GridItemModel>(GroupsSortParameters, "Descending", SortExpressionComparer<GridItemModel>.Descending((GridItemModel m) => m.Name));
		GroupsSortParameters.Add(GroupAddressAscending);
		GroupsSortParameters.Add(GroupAddressDescending);
		GroupsSortParameters.Add(GroupNameAscending);
		GroupsSortParameters.Add(GroupNameDescending);
		GroupsSortParameters.SelectedItem = GroupAddressAscending;
	}

	/// <summary>
	/// Offers ascending and descending order by device id, device name, channel id and channel
	/// name, defaulting to device id ascending.
	/// </summary>
	private void ConfigureDeviceSortParameters()
	{
		DeviceIDAscending = new SortContainer<ObjectListDeviceChannelModel>(DeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelModel>.Ascending((ObjectListDeviceChannelModel m) => m.DeviceID));
		DeviceIDDescending = new SortContainer<ObjectListDeviceChannelModel>(DeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelModel>.Descending((ObjectListDeviceChannelModel m) => m.DeviceID));
		DeviceNameAscending = new SortContainer<ObjectListDeviceChannelModel>(DeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelModel>.Ascending((ObjectListDeviceChannelModel m) => m.DeviceName));
		DeviceNameDescending = new SortContainer<ObjectListDeviceChannelModel>(DeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelModel>.Descending((ObjectListDeviceChannelModel m) => m.DeviceName));
		ChannelIDAscending = new SortContainer<ObjectListDeviceChannelModel>(DeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelModel>.Ascending((ObjectListDeviceChannelModel m) => m.ChannelID));
		ChannelIDDescending = new SortContainer<ObjectListDeviceChannelModel>(DeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelModel>.Descending((ObjectListDeviceChannelModel m) => m.ChannelID));
		ChannelNameAscending = new SortContainer<ObjectListDeviceChannelModel>(DeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelModel>.Ascending((ObjectListDeviceChannelModel m) => m.ChannelName));
		ChannelNameDescending = new SortContainer<ObjectListDeviceChannelModel>(DeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelModel>.Descending((ObjectListDeviceChannelModel m) => m.ChannelName));
		DeviceSortParameters.Add(DeviceIDAscending);
		DeviceSortParameters.Add(DeviceIDDescending);
		DeviceSortParameters.Add(DeviceNameAscending);
		DeviceSortParameters.Add(DeviceNameDescending);
		DeviceSortParameters.Add(ChannelIDAscending);
		DeviceSortParameters.Add(ChannelIDDescending);
		DeviceSortParameters.Add(ChannelNameAscending);
		DeviceSortParameters.Add(ChannelNameDescending);
		DeviceSortParameters.SelectedItem = DeviceIDAscending;
	}

	/// <summary>
	/// Sub-channel rows can be sorted by device, channel, sub-channel id, sub-channel name or test
	/// group name, with device name ascending as the default.
	/// </summary>
	private void ConfigureEELDeviceSortParameters()
	{
		EELDeviceNameAscending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Ascending((ObjectListDeviceChannelSubChannelModel m) => m.DeviceName));
		EELDeviceNameDescending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Descending((ObjectListDeviceChannelSubChannelModel m) => m.DeviceName));
		EELChannelNameAscending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Ascending((ObjectListDeviceChannelSubChannelModel m) => m.ChannelName));
		EELChannelNameDescending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Descending((ObjectListDeviceChannelSubChannelModel m) => m.ChannelName));
		EELSubChannelIDAscending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Ascending((ObjectListDeviceChannelSubChannelModel m) => m.SubChannelID));
		EELSubChannelIDDescending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Descending((ObjectListDeviceChannelSubChannelModel m) => m.SubChannelID));
		EELSubChannelNameAscending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Ascending((ObjectListDeviceChannelSubChannelModel m) => m.SubChannelName));
		EELSubChannelNameDescending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Descending((ObjectListDeviceChannelSubChannelModel m) => m.SubChannelName));
		EELTestGroupNameAscending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Ascending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Ascending((ObjectListDeviceChannelSubChannelModel m) => m.TestGroupName));
		EELTestGroupNameDescending = new SortContainer<ObjectListDeviceChannelSubChannelModel>(EELDeviceSortParameters, "Descending", SortExpressionComparer<ObjectListDeviceChannelSubChannelModel>.Descending((ObjectListDeviceChannelSubChannelModel m) => m.TestGroupName));
		EELDeviceSortParameters.Add(EELDeviceNameAscending);
		EELDeviceSortParameters.Add(EELDeviceNameDescending);
		EELDeviceSortParameters.Add(EELChannelNameAscending);
		EELDeviceSortParameters.Add(EELChannelNameDescending);
		EELDeviceSortParameters.Add(EELSubChannelIDAscending);
		EELDeviceSortParameters.Add(EELSubChannelIDDescending);
		EELDeviceSortParameters.Add(EELSubChannelNameAscending);
		EELDeviceSortParameters.Add(EELSubChannelNameDescending);
		EELDeviceSortParameters.Add(EELTestGroupNameAscending);
		EELDeviceSortParameters.Add(EELTestGroupNameDescending);
		EELDeviceSortParameters.SelectedItem = EELDeviceNameAscending;
	}

	/// <summary>
	/// Object-list entries sort by display name, network name or application name, with network
	/// name ascending as the default.
	/// </summary>
	private void ConfigureObjectSortParameters()
	{
		ObjectNameAscending = new SortContainer<ObjectListItemModel>(ObjectSortParameters, "Ascending", SortExpressionComparer<ObjectListItemModel>.Ascending((ObjectListItemModel m) => m.DisplayName));
		ObjectNameDescending = new SortContainer<ObjectListItemModel>(ObjectSortParameters, "Descending", SortExpressionComparer<ObjectListItemModel>.Descending((ObjectListItemModel m) => m.DisplayName));
		ObjectNetworkAscending = new SortContainer<ObjectListItemModel>(ObjectSortParameters, "Ascending", SortExpressionComparer<ObjectListItemModel>.Ascending((ObjectListItemModel m) => m.NetworkName));
		ObjectNetworkDescending = new SortContainer<ObjectListItemModel>(ObjectSortParameters, "Descending", SortExpressionComparer<ObjectListItemModel>.Descending((ObjectListItemModel m) => m.NetworkName));
		ObjectApplicationAscending = new SortContainer<ObjectListItemModel>(ObjectSortParameters, "Ascending", SortExpressionComparer<ObjectListItemModel>.Ascending((ObjectListItemModel m) => m.ApplicationName));
		ObjectApplicationDescending = new SortContainer<ObjectListItemModel>(ObjectSortParameters, "Descending", SortExpressionComparer<ObjectListItemModel>.Descending((ObjectListItemModel m) => m.ApplicationName));
		ObjectSortParameters.Add(ObjectNameAscending);
		ObjectSortParameters.Add(ObjectNameDescending);
		ObjectSortParameters.Add(ObjectNetworkAscending);
		ObjectSortParameters.Add(ObjectNetworkDescending);
		ObjectSortParameters.Add(ObjectApplicationAscending);
		ObjectSortParameters.Add(ObjectApplicationDescending);
		ObjectSortParameters.SelectedItem = ObjectNetworkAscending;
	}

	/// <summary>
	/// Rows are changed on a thread-pool task while IsBusy disables the commands, then the
	/// select-all state is recomputed.
	/// </summary>
	private async Task UpdateSelectionStateOfObjectItems(bool state)
	{
		IsBusy = true;
		await Task.Run(delegate
		{
			foreach (ObjectListItemModel objectListItem in ObjectListItems)
			{
				objectListItem.UpdateIsChecked(state);
			}
		});
		IsBusy = false;
		UpdateSelectAllObjectItemState();
	}

	/// <summary>
	/// Same bulk pattern for groups, using IsGroupGridBusy so only group work blocks the commands.
	/// </summary>
	private async Task UpdateSelectionStateOfGroups(bool value)
	{
		IsGroupGridBusy = true;
		await Task.Run(delegate
		{
			foreach (GridItemModel group in GroupLists)
			{
				group.UpdateIsChecked(value);
			}
		});
		IsGroupGridBusy = false;
		UpdateGroupsSelectAllState();
	}

	/// <summary>
	/// Bulk check or uncheck of device rows, guarded by IsDeviceGridBusy.
	/// </summary>
	private async Task UpdateSelectionStateOfDevices(bool value)
	{
		IsDeviceGridBusy = true;
		await Task.Run(delegate
		{
			foreach (ObjectListDeviceChannelModel device in DeviceLists)
			{
				device.UpdateIsChecked(value);
			}
		});
		IsDeviceGridBusy = false;
		UpdateDevicesSelectAllState();
	}

	/// <summary>
	/// Bulk check or uncheck of sub-channel rows, guarded by IsEELDeviceGridBusy.
	/// </summary>
	private async Task UpdateSelectionStateOfEELDevices(bool value)
	{
		IsEELDeviceGridBusy = true;
		await Task.Run(delegate
		{
			foreach (ObjectListDeviceChannelSubChannelModel device in EELDeviceLists)
			{
				device.UpdateIsChecked(value);
			}
		});
		IsEELDeviceGridBusy = false;
		UpdateEELDevicesSelectAllState();
	}

	private Task ExecuteRemoveAssignedApplication()
	{
		if (ObjectListItems != null && ObjectListItems.Any((ObjectListItemModel x) => x.IsChecked))
		{
			// The checked rows are copied to an array first because removing them from the cache
			// changes ObjectListItems.
			ObjectListItemModel[] checkeditems = ObjectListItems.Where((ObjectListItemModel x) => x.IsChecked).ToArray();
			// Only saved entries, those with an OID, need a delete command. Entries added in this
			// session simply disappear.
			deletedobjects.AddRange(checkeditems.Where((ObjectListItemModel x) => !string.IsNullOrEmpty(x.OID)));
			// Removing from the source cache updates the view and its count, which rebuilds the
			// assigned filters so these items reappear as candidates.
			objectlistitemsourcecache.Remove((IEnumerable<ObjectListItemModel>)checkeditems);
			IsModified = true;
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// The branch depends on the application: 206 or 228 adds device channels, 238 adds
	/// sub-channels and their test groups, and any other adds groups. New entries carry no OID,
	/// which is how saving recognises additions. SelectedNetwork and SelectedApplication must both
	/// be set.
	/// </summary>
	private Task ExecuteAssignApplication()
	{
		if (SelectedApplication != null && (SelectedApplication.Address == 206 || SelectedApplication.Address == 228))
		{
			if (DeviceLists.Any((ObjectListDeviceChannelModel x) => x.IsChecked))
			{
				// Skips device channels already in the cache for the same network, application,
				// device and channel, so assigning twice adds nothing.
				objectlistitemsourcecache.AddOrUpdate(from x in DeviceLists
					where x.IsChecked && !objectlistitemsourcecache.Items.Any((ObjectListItemModel s) => s.NetworkAddress == SelectedNetwork.Value && s.ApplicationAddress == SelectedApplication.Address && s.DeviceId == x.DeviceID && s.ChannelId == x.ChannelID)
					select new ObjectListItemModel
					{
						NetworkAddress = SelectedNetwork.Value,
						NetworkName = SelectedNetwork.Name,
						ApplicationAddress = SelectedApplication.Address,
						ApplicationName = SelectedApplication.Name,
						DeviceId = x.DeviceID,
						DeviceName = x.DeviceName,
						ChannelId = x.ChannelID,
						ChannelName = x.ChannelName
					});
				IsModified = true;
			}
		}
		else if (SelectedApplication != null && SelectedApplication.Address == 238)
		{
			if (EELDeviceLists.Any((ObjectListDeviceChannelSubChannelModel x) => x.IsChecked))
			{
				objectlistitemsourcecache.AddOrUpdate(from x in EELDeviceLists
					where x.IsChecked && !objectlistitemsourcecache.Items.Any((ObjectListItemModel s) => s.NetworkAddress == SelectedNetwork.Value && s.ApplicationAddress == SelectedApplication.Address && s.DeviceId == x.DeviceID && s.ChannelId == x.ChannelID && s.SubChannelId == x.SubChannelID)
					select new ObjectListItemModel
					{
						NetworkAddress = SelectedNetwork.Value,
						NetworkName = SelectedNetwork.Name,
						ApplicationAddress = SelectedApplication.Address,
						ApplicationName = SelectedApplication.Name,
						DeviceId = x.DeviceID,
						DeviceName = x.DeviceName,
						ChannelId = x.ChannelID,
						ChannelName = x.ChannelName,
						SubChannelId = x.SubChannelID,
						SubChannelName = x.SubChannelName
					});
				// A second pass adds the test group of each checked sub-channel whose test group
				// address is not 255, unless that group is already in the list.
				objectlistitemsourcecache.AddOrUpdate(from x in EELDeviceLists
					where x.IsChecked && x.TestGroupAddress != 255 && !objectlistitemsourcecache.Items.Any((ObjectListItemModel s) => s.NetworkAddress == SelectedNetwork.Value && s.ApplicationAddress == SelectedApplication.Address && s.GroupAddress == x.TestGroupAddress)
					select new ObjectListItemModel
					{
						NetworkAddress = SelectedNetwork.Value,
						NetworkName = SelectedNetwork.Name,
						ApplicationAddress = SelectedApplication.Address,
						ApplicationName = SelectedApplication.Name,
						GroupAddress = x.TestGroupAddress,
						GroupName = x.TestGroupName
					});
				IsModified = true;
			}
		}
		else if (GroupLists.Any((GridItemModel x) => x.IsChecked))
		{
			objectlistitemsourcecache.AddOrUpdate(from x in GroupLists
				where x.IsChecked && !objectlistitemsourcecache.Items.Any((ObjectListItemModel s) => s.NetworkAddress == SelectedNetwork.Value && s.ApplicationAddress == SelectedApplication.Address && s.GroupAddress == x.Address)
				select new ObjectListItemModel
				{
					NetworkAddress = SelectedNetwork.Value,
					NetworkName = SelectedNetwork.Name,
					ApplicationAddress = SelectedApplication.Address,
					ApplicationName = SelectedApplication.Name,
					GroupAddress = x.Address,
					GroupName = x.Name
				});
			IsModified = true;
		}
		return Task.CompletedTask;
	}

	private Task ExecuteSaveObjectLists()
	{
		// The work runs on the thread-pool scheduler, and this method returns right away.
		// IsModified and DialogResult are set before the deletes and adds finish;
		// savecompletedhandler signals when they are done.
		System.Reactive.Concurrency.Scheduler.Schedule(schedulerservice.ThreadPool, (Action)async delegate
		{
			string projectname = projectservice.CurrentProject.Name;
			bool saverequired = false;
			if (deletedobjects.Count > 0)
			{
				foreach (ObjectListItemModel item in deletedobjects)
				{
					// The delete target is "//", then the project name, then "/!", then the
					// entry's OID. For example, project "Site" and OID "a1" give "//Site/!a1".
					await cgateservice.SendDBDeleteCommandAsync("//" + projectname + "/!" + item.OID);
					saverequired = true;
				}
			}
			// Entries without an OID are the additions made since loading. Each is written through
			// the helper under nacobjectlistoid.
			foreach (ObjectListItemModel newitem in objectlistitemsourcecache.Items.Where((ObjectListItemModel x) => string.IsNullOrEmpty(x.OID)))
			{
				await ObjectListHelper.Instance.AddOrUpdateObjectList(nacobjectlistoid, newitem);
				saverequired = true;
			}
			// The project is saved only when at least one delete or add was sent.
			if (saverequired)
			{
				await cgateservice.SendProjectSaveAsync(projectname);
			}
			savecompletedhandler();
		});
		IsModified = false;
		DialogResult = true;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Null or whitespace text matches every group. Otherwise matching is case-insensitive on the
	/// name or on the decimal address as text, so "2" matches addresses 2, 12 and 20.
	/// </summary>
	private static Func<Group, bool> BuildFilter(string searchfor)
	{
		if (string.IsNullOrWhiteSpace(searchfor) || string.IsNullOrEmpty(searchfor))
		{
			return (Group p) => true;
		}
		Predicate<string> textexists = (string text) => !string.IsNullOrEmpty(text) && text.Contains(searchfor, StringComparison.OrdinalIgnoreCase);
		Predicate<int> integerexists = (int integer) => integer.ToString().Contains(searchfor, StringComparison.OrdinalIgnoreCase);
		return (Group p) => textexists(p.Name) || integerexists(p.Address);
	}

	/// <summary>
	/// Matches on device name, device id, channel name or channel id, with the same empty-text and
	/// substring rules as BuildFilter.
	/// </summary>
	private Func<ObjectListDeviceChannelModel, bool> BuildDeviceFilter(string searchfor)
	{
		if (string.IsNullOrWhiteSpace(searchfor) || string.IsNullOrEmpty(searchfor))
		{
			return (ObjectListDeviceChannelModel p) => true;
		}
		Predicate<string> textexists = (string text) => !string.IsNullOrEmpty(text) && text.Contains(searchfor, StringComparison.OrdinalIgnoreCase);
		Predicate<int> integerexists = (int integer) => integer.ToString().Contains(searchfor, StringComparison.OrdinalIgnoreCase);
		return (ObjectListDeviceChannelModel p) => textexists(p.DeviceName) || integerexists(p.DeviceID) || textexists(p.ChannelName) || integerexists(p.ChannelID);
	}

	/// <summary>
	/// Matches on device, channel, sub-channel and test group names and on the sub-channel id.
	/// Device and channel ids are not searched.
	/// </summary>
	private Func<ObjectListDeviceChannelSubChannelModel, bool> BuildDeviceEELFilter(string searchfor)
	{
		if (string.IsNullOrWhiteSpace(searchfor) || string.IsNullOrEmpty(searchfor))
		{
			return (ObjectListDeviceChannelSubChannelModel p) => true;
		}
		Predicate<string> textexists = (string text) => !string.IsNullOrEmpty(text) && text.Contains(searchfor, StringComparison.OrdinalIgnoreCase);
		Predicate<int> integerexists = (int integer) => integer.ToString().Contains(searchfor, StringComparison.OrdinalIgnoreCase);
		return (ObjectListDeviceChannelSubChannelModel p) => textexists(p.DeviceName) || textexists(p.ChannelName) || textexists(p.SubChannelName) || integerexists(p.SubChannelID) || textexists(p.TestGroupName);
	}

	/// <summary>
	/// Matches on display name, network name or application name. Addresses are not searched.
	/// </summary>
	private static Func<ObjectListItemModel, bool> ObjectSearchFilter(string searchfor)
	{
		if (string.IsNullOrWhiteSpace(searchfor) || string.IsNullOrEmpty(searchfor))
		{
			return (ObjectListItemModel p) => true;
		}
		Predicate<string> textexists = (string text) => !string.IsNullOrEmpty(text) && text.Contains(searchfor, StringComparison.OrdinalIgnoreCase);
		return (ObjectListItemModel p) => textexists(p.DisplayName) || textexists(p.NetworkName) || textexists(p.ApplicationName);
	}

	/// <summary>
	/// With an empty list or no selection, every group passes. Otherwise a group is hidden when the
	/// list already holds it for the selected network and application, and those selections are
	/// read when the predicate runs, not when it is built.
	/// </summary>
	private Func<Group, bool> FilterAssignedGroups(int objitemcount)
	{
		if (objitemcount > 0 && ObjectListItems != null && SelectedNetwork != null && SelectedApplication != null)
		{
			return (Group p) => !ObjectListItems.Any((ObjectListItemModel x) => x.NetworkAddress == SelectedNetwork?.Value && x.ApplicationAddress == SelectedApplication?.Address && x.GroupAddress == p.Address);
		}
		return (Group p) => true;
	}

	/// <summary>
	/// Hides device channels whose network, application, device id and channel id already appear in
	/// the object list.
	/// </summary>
	private Func<ObjectListDeviceChannelModel, bool> FilterAssignedDevices(int objitemcount)
	{
		if (objitemcount > 0 && ObjectListItems != null && SelectedNetwork != null && SelectedApplication != null)
		{
			return (ObjectListDeviceChannelModel p) => !ObjectListItems.Any((ObjectListItemModel x) => x.NetworkAddress == SelectedNetwork?.Value && x.ApplicationAddress == SelectedApplication?.Address && x.DeviceId == p.DeviceID && x.ChannelId == p.ChannelID);
		}
		return (ObjectListDeviceChannelModel p) => true;
	}

	/// <summary>
	/// Hides sub-channels already present, matching network, application, device, channel and
	/// sub-channel ids.
	/// </summary>
	private Func<ObjectListDeviceChannelSubChannelModel, bool> FilterAssignedEELDevices(int objitemcount)
	{
		if (objitemcount > 0 && ObjectListItems != null && SelectedNetwork != null && SelectedApplication != null)
		{
			return (ObjectListDeviceChannelSubChannelModel p) => !ObjectListItems.Any((ObjectListItemModel x) => x.NetworkAddress == SelectedNetwork?.Value && x.ApplicationAddress == SelectedApplication?.Address && x.DeviceId == p.DeviceID && x.ChannelId == p.ChannelID && x.SubChannelId == p.SubChannelID);
		}
		return (ObjectListDeviceChannelSubChannelModel p) => true;
	}

	/// <summary>
	/// While the list spans fewer than 20 distinct networks, every network stays selectable. At 20
	/// or more, only networks already used by entries remain enabled.
	/// </summary>
	private void UpdateNetworkLists(int count)
	{
		IEnumerable<int> networkAddresses = ObjectListItems.Select((ObjectListItemModel x) => x.NetworkAddress).Distinct();
		foreach (ComboboxItemIntModel networkitem in NetworkLists)
		{
			networkitem.IsEnabled = networkAddresses.Count() < 20 || networkAddresses.Any((int n) => n == networkitem.Value);
		}
	}

	/// <summary>
	/// Falls back to accepting every network when no reachable set was found.
	/// </summary>
	private bool FilterReachableNetworks(Network net)
	{
		if (reachablenetworks != null && reachablenetworks.Any())
		{
			return reachablenetworks.Any((int x) => net.Address == x);
		}
		return true;
	}

	/// <summary>
	/// Chooses the header label and count from the selected application address, treated as 255
	/// when nothing is selected. Addresses 206 and 228 count devices, 238 counts sub-channel rows,
	/// and all others count groups.
	/// </summary>
	private string UpdateGroupsHeader()
	{
		return (SelectedApplication?.Address ?? 255) switch
		{
			202 => $"{Language.Networks.Application_TriggerGroupName} ({GroupsCount})", 
			203 => $"{Language.Networks.Application_EnableGroupName} ({GroupsCount})", 
			206 => $"{Language.PropertyEditor.CategoryChannel} ({DevicesCount})", 
			228 => $"{Language.PropertyEditor.CategoryChannel} ({DevicesCount})", 
			238 => $"{Language.Networks.EmergencyWorskpace_DeviceTitle} ({EELDevicesCount})", 
			_ => $"{Language.Networks.Application_GroupName} ({GroupsCount})", 
		};
	}

	/// <summary>
	/// Ctrl and Ctrl+Shift leave check states to the grid. Shift checks the inclusive range between
	/// the previous and the clicked row and unchecks the rest; if the previous row is absent,
	/// IndexOf gives -1 and the range starts at the first row. Otherwise, if anything is checked,
	/// only the clicked row stays checked; if nothing is checked, the previous row is unchecked and
	/// the clicked row toggles.
	/// </summary>
	private void HandleExtendedSelectionForObjectItems(ObjectListItemModel value)
	{
		if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
		{
			return;
		}
		if (Keyboard.Modifiers == ModifierKeys.Shift)
		{
			IsBusy = true;
			int i = ObjectListItems.IndexOf(selectedobjectitem);
			int j = ObjectListItems.IndexOf(value);
			// With the previous row at index 5 and the clicked row at index 2, rows 2 through 5
			// end up checked.
			int rangestart = Math.Min(i, j);
			int rangeend = Math.Max(i, j);
			if (rangestart >= ObjectListItems.Count || rangeend >= ObjectListItems.Count)
			{
				return;
			}
			for (int k = 0; k < ObjectListItems.Count; k++)
			{
				if (k >= rangestart && k <= rangeend)
				{
					ObjectListItems[k].UpdateIsChecked(true);
					continue;
				}
				ObjectListItems[k].UpdateIsChecked(false);
			}
			IsBusy = false;
		}
		else if (ObjectListItems.Count((ObjectListItemModel x) => x.IsChecked) > 0)
		{
			IsBusy = true;
			foreach (ObjectListItemModel objectListItem in ObjectListItems)
			{
				objectListItem.UpdateIsChecked(false);
			}
			value?.UpdateIsChecked(true);
			IsBusy = false;
		}
		else
		{
			IsBusy = true;
			selectedobjectitem?.UpdateIsChecked(false);
			value?.UpdateIsChecked(!value.IsChecked);
			IsBusy = false;
		}
	}

	/// <summary>
	/// Same rules as the object-list handler, but IsGroupGridBusy is raised around the whole
	/// method, including the Ctrl case.
	/// </summary>
	private void HandleExtendedSelectionForGroups(GridItemModel value)
	{
		IsGroupGridBusy = true;
		if (Keyboard.Modifiers != ModifierKeys.Control && Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
		{
			if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				int j = GroupLists.IndexOf(selectedgroup);
				int k = GroupLists.IndexOf(value);
				int rangestart = Math.Min(j, k);
				int rangeend = Math.Max(j, k);
				if (rangestart < GroupLists.Count && rangeend < GroupLists.Count)
				{
					for (int l = 0; l < GroupLists.Count; l++)
					{
						if (l >= rangestart && l <= rangeend)
						{
							GroupLists[l].UpdateIsChecked(true);
							continue;
						}
						GroupLists[l].UpdateIsChecked(false);
					}
				}
			}
			else if (GroupLists.Count((GridItemModel x) => x.IsChecked) > 0)
			{
				foreach (GridItemModel groupList in GroupLists)
				{
					groupList.UpdateIsChecked(false);
				}
				value?.UpdateIsChecked(true);
			}
			else
			{
				selectedgroup?.UpdateIsChecked(false);
				value?.UpdateIsChecked(!value.IsChecked);
			}
		}
		IsGroupGridBusy = false;
	}

	/// <summary>
	/// Device-grid version of the click rules, using selecteddevice as the Shift anchor and
	/// IsDeviceGridBusy.
	/// </summary>
	private void HandleExtendedSelectionForDevices(ObjectListDeviceChannelModel value)
	{
		IsDeviceGridBusy = true;
		if (Keyboard.Modifiers != ModifierKeys.Control && Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
		{
			if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				int j = DeviceLists.IndexOf(selecteddevice);
				int k = DeviceLists.IndexOf(value);
				int rangestart = Math.Min(j, k);
				int rangeend = Math.Max(j, k);
				if (rangestart < DeviceLists.Count && rangeend < DeviceLists.Count)
				{
					for (int l = 0; l < DeviceLists.Count; l++)
					{
						if (l >= rangestart && l <= rangeend)
						{
							DeviceLists[l].UpdateIsChecked(true);
							continue;
						}
						DeviceLists[l].UpdateIsChecked(false);
					}
				}
			}
			else if (DeviceLists.Count((ObjectListDeviceChannelModel x) => x.IsChecked) > 0)
			{
				foreach (ObjectListDeviceChannelModel deviceList in DeviceLists)
				{
					deviceList.UpdateIsChecked(false);
				}
				value?.UpdateIsChecked(true);
			}
			else
			{
				selecteddevice?.UpdateIsChecked(false);
				value?.UpdateIsChecked(!value.IsChecked);
			}
		}
		IsDeviceGridBusy = false;
	}

	/// <summary>
	/// Sub-channel version of the click rules, using selectedeeldevice as the Shift anchor and
	/// IsEELDeviceGridBusy.
	/// </summary>
	private void HandleExtendedSelectionForEELDevices(ObjectListDeviceChannelSubChannelModel value)
	{
		IsEELDeviceGridBusy = true;
		if (Keyboard.Modifiers != ModifierKeys.Control && Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
		{
			if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				int j = EELDeviceLists.IndexOf(selectedeeldevice);
				int k = EELDeviceLists.IndexOf(value);
				int rangestart = Math.Min(j, k);
				int rangeend = Math.Max(j, k);
				if (rangestart < EELDeviceLists.Count && rangeend < EELDeviceLists.Count)
				{
					for (int l = 0; l < EELDeviceLists.Count; l++)
					{
						if (l >= rangestart && l <= rangeend)
						{
							EELDeviceLists[l].UpdateIsChecked(true);
							continue;
						}
						EELDeviceLists[l].UpdateIsChecked(false);
					}
				}
			}
			else if (EELDeviceLists.Count((ObjectListDeviceChannelSubChannelModel x) => x.IsChecked) > 0)
			{
				foreach (ObjectListDeviceChannelSubChannelModel deviceList in EELDeviceLists)
				{
					deviceList.UpdateIsChecked(false);
				}
				value?.UpdateIsChecked(true);
			}
			else
			{
				selectedeeldevice?.UpdateIsChecked(false);
				value?.UpdateIsChecked(!value.IsChecked);
			}
		}
		IsEELDeviceGridBusy = false;
	}

	/// <summary>
	/// Value 255 gets the localized unassigned label in place of the supplied name.
	/// </summary>
	private static ComboboxItemIntModel ToComboboxItem(string name, int value)
	{
		return (value == 255) ? new ComboboxItemIntModel(Language.Networks.DaliDeviceWorkspace_Unassigned, value) : new ComboboxItemIntModel(name, value);
	}
}
