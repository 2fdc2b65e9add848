/*
 * Represents one device row in a commissioning tree as a ReactiveUI view model. Discovery data
 * from a DeviceSummary is copied into change-notifying properties, application addresses are
 * turned into names through the network service, and the description is looked up lazily in the
 * device catalogue. The services constructor resolves the scheduler and property editor services,
 * then InitBaseStates wires three pipelines: match status to the ExistsOnNetwork text, child
 * IsChecked changes to ChildrenCheckedCount, and match status to the IsMatchedProjectDevice flag
 * of the property editor's device object. Rows nest through Children to form the tree.
 */
using static Splat.DependencyResolverMixins;
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.PropertyEditor;

using DynamicData;
using DynamicData.Binding;

using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.ViewModels
{
	public class CBusDeviceRowModel : ValidatableViewModel, ICheckableItemModel
	{
		private string name;
		private int? address;
		private string unittype;
		private string catalogue;
		private string serial;
		private string firmware;
		private CBusDeviceMatchStatus matchstatus;

		/// <summary>
		/// Created with deferSubscription false, so ExistsOnNetwork holds a value as soon as
		/// InitBaseStates returns.
		/// </summary>
		private ObservableAsPropertyHelper<string> existsonnetworkhelper;

		/// <summary>
		/// Assigned only by the discovery constructor or a derived class; rows built with just the
		/// services constructor leave it null, and Description then reads as an empty string.
		/// </summary>
		public ObservableAsPropertyHelper<string> descriptionpropertyhelper;

		private string application1;
		private string application2;
		private string application3;
		private string application4;
		private string voltage;

		private bool isexpanded;
		private bool ischeckable;
		private bool isloading;
		private IObservableCollection<CBusDeviceRowModel> children;

		public CBusDeviceRowModel(ISchedulerService scsvc = null, IPropertyEditorService pesvc = null)
		{
			// The field is readonly and set only here, and every constructor chains to this one,
			// so every row, group rows included, reports MultiDevice.
			deviceType = CBusProjectDeviceType.MultiDevice;

			// Both services must be assigned before InitBaseStates, because that method subscribes
			// on schedulerService.Dispatcher and reads propertyEditorService.DataObjects.
			schedulerService = scsvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
			propertyEditorService = pesvc ?? Splat.Locator.Current.GetService<IPropertyEditorService>();
			Children = new ObservableCollectionExtended<CBusDeviceRowModel>();
			InitBaseStates();
		}

		/// <summary>
		/// Constructor initialises the row based on discovery response.
		/// </summary>
		/// <param name="deviceSummary">Device Summary received from network discovery.</param>
		public CBusDeviceRowModel(DeviceSummary deviceSummary, int networkAddress, INetworkService networkservice, ICatalogService catalogservice, ISchedulerService scsvc, IPropertyEditorService pesvc) : this(scsvc, pesvc)
		{
			if (networkservice is null)
			{
				throw new ArgumentNullException(nameof(networkservice));
			}

			if (catalogservice is null)
			{
				throw new ArgumentNullException(nameof(catalogservice));
			}

			Address = deviceSummary.Address;
			Name = deviceSummary.DeviceName;
			UnitType = deviceSummary.UnitType;
			Catalogue = deviceSummary.CatalogNumber;
			Serial = deviceSummary.SerialNumber;
			// A null or empty group id leaves DeviceGroupId null; a non-numeric one makes
			// int.Parse throw.
			if(!string.IsNullOrEmpty(deviceSummary.DeviceGroupId)) DeviceGroupId = int.Parse(deviceSummary.DeviceGroupId);
			Firmware = deviceSummary.FirmwareVersion;
			Application1 = GetApplicationName(networkAddress, deviceSummary.ApplicationAddress1, networkservice);
			Application2 = GetApplicationName(networkAddress, deviceSummary.ApplicationAddress2, networkservice);
			Application3 = GetApplicationName(networkAddress, deviceSummary.ApplicationAddress3, networkservice);
			Application4 = GetApplicationName(networkAddress, deviceSummary.ApplicationAddress4, networkservice);
			Voltage = "";

			// For this unit type the application names come from the DALI lighting applications
			// instead, overwriting the four names set above; the returned collection must have at
			// least four entries or indexing throws.
			if ("SYS_DAL2".Equals(deviceSummary.UnitType))
			{
				var dalApplications = networkservice.TryGetDaliProjectDeviceLightingApplications(networkAddress, deviceSummary.Address);
				Application1 = GetApplicationName(networkAddress, dalApplications[0], networkservice);
				Application2 = GetApplicationName(networkAddress, dalApplications[1], networkservice);
				Application3 = GetApplicationName(networkAddress, dalApplications[2], networkservice);
				Application4 = GetApplicationName(networkAddress, dalApplications[3], networkservice);
			}

			// Deferred, so the catalogue lookup first runs when Description is read, and again
			// whenever UnitType changes.
			descriptionpropertyhelper = this.WhenAnyValue(x => x.UnitType)
						.Select(unittype =>
						{ 
							// Takes the first catalogue entry whose UnitType equals the row's; a
							// null cache, no match or a null description all give an empty string.
							var name = catalogservice.ObservableDeviceCatalogCache?.Items.FirstOrDefault(d => d.UnitType?.Equals(unittype) ?? false)?.Description;
							return name ?? "";
						})
						.ToProperty(this, x => x.Description, deferSubscription: true);
		}

		/// <summary>
		/// Returns an empty string when the network service finds no application or finds one whose
		/// Address is 255; otherwise the application's Name.
		/// </summary>
		private string GetApplicationName(int networkAddress, int applicationAddress, INetworkService networkservice)
		{
			var application = networkservice.LookupApplication(networkAddress, applicationAddress);

			if (application is null || application.Address == 255)
			{
				return string.Empty;
			}

			return application.Name;
		}

		private string selectedDeviceName = string.Empty;

		private void InitBaseStates(ObservableCollectionExtended<CBusDeviceRowModel> initChildren = null)
		{
			existsonnetworkhelper =
				this.WhenAnyValue(x => x.MatchStatus)
					.Select(status => CBusNetworkDeviceRowModel.MatchStatusString(status))
					.ToProperty(this, x => x.ExistsOnNetwork, deferSubscription: false);

			// The IsChecked subscription below is bound to this collection; assigning a different
			// collection to Children afterwards is not observed by it.
			var children = initChildren ?? new ObservableCollectionExtended<CBusDeviceRowModel>();
			Children = children;
			IsChecked = false;
			IsCheckable = true;
			IsExpanded = true;
			IsLoading = false;
			// MergeMany follows rows as they are added or removed, so every IsChecked change on
			// any current child recounts ChildrenCheckedCount.
			var childrenObservable = children.ToObservableChangeSet();
			childrenObservable.MergeMany(row => row.WhenAnyValue(r => r.IsChecked))
				.Subscribe(_ => OnCheckedChildrenChanged());

			// Runs on the dispatcher. Only the first property editor object of type CBusDevice is
			// examined, and only when its UnitAddress equals this row's Address; it is then marked
			// matched for FULL or PARTIAL status and unmatched for any other status.
			this.WhenAnyValue(x => x.MatchStatus).ObserveOn(schedulerService.Dispatcher).Subscribe(
				(CBusDeviceMatchStatus status) =>
				{
					if (propertyEditorService.DataObjects.Items.Any())
					{
						var dataObjectFromDevice = propertyEditorService.DataObjects.Items.FirstOrDefault(x => x.ObjectType.Equals(PropertyEditorObjectType.CBusDevice));
						if (dataObjectFromDevice != null)
						{
							// Rows without an address never touch the property editor object.
							if (!Address.HasValue)
								return;
							if (((CBusDevice)dataObjectFromDevice).UnitAddress.Equals(Address.Value))
							{
								((CBusDevice)dataObjectFromDevice).IsMatchedProjectDevice
									= status.Equals(CBusDeviceMatchStatus.FULL) || status.Equals(CBusDeviceMatchStatus.PARTIAL);
							}
						}
					}
				});
		}

		private async void OnCheckedChildrenChanged()
		{
			// Counts by walking the whole Children collection, so the result stays correct however
			// many children changed at once.
			ChildrenCheckedCount = Children.Count(x => x.IsChecked);
		}

		public string Name
		{
			get => name;
			set => this.RaiseAndSetIfChanged(ref name, value);
		}

		public int? Address
		{
			get => address;
			set => this.RaiseAndSetIfChanged(ref address, value);
		}

		private int childrenchecked;
		private ISchedulerService schedulerService;
		private IPropertyEditorService propertyEditorService;

		public int ChildrenCheckedCount
		{
			get => childrenchecked;
			set => this.RaiseAndSetIfChanged(ref childrenchecked, value);
		}

		public string UnitType
		{
			get => unittype;
			set => this.RaiseAndSetIfChanged(ref unittype, value);
		}

		public string Catalogue
		{
			get => catalogue;
			set => this.RaiseAndSetIfChanged(ref catalogue, value);
		}

		public string SelectedDeviceName
        {
			get => selectedDeviceName;
			set => this.RaiseAndSetIfChanged(ref selectedDeviceName, value);
        }
		
		/// <summary>
		/// Empty when no description helper exists; otherwise the helper's latest catalogue
		/// description.
		/// </summary>
		public string Description => descriptionpropertyhelper?.Value ?? string.Empty;

		public string Serial
		{
			get => serial;
			set => this.RaiseAndSetIfChanged(ref serial, value);
		}

		/// <summary>
		/// Depth of the row in the device tree; rows loaded straight from the project are at 0.
		/// </summary>
		public int Topologylevel { get; set; }

		/// <summary>
		/// Builds the row for a device the device service reports; the network and catalogue services
		/// come from the Splat locator. The name and device service arguments are not needed for that.
		/// </summary>
		public static CBusDeviceRowModel FromDeviceModel(DeviceSummary device, string name, int networkaddress, IDeviceService deviceservice)
			=> new CBusDeviceRowModel(device, networkaddress, Splat.Locator.Current.GetService<INetworkService>(), Splat.Locator.Current.GetService<ICatalogService>(), null, null);

		public string Firmware
		{
			get => firmware;
			set => this.RaiseAndSetIfChanged(ref firmware, value);
		}

		public CBusDeviceMatchStatus MatchStatus
		{
			get => matchstatus;
			set => this.RaiseAndSetIfChanged(ref matchstatus, value);
		}

		/// <summary>
		/// The text comes from CBusNetworkDeviceRowModel.MatchStatusString for the current
		/// MatchStatus.
		/// </summary>
		public string ExistsOnNetwork => existsonnetworkhelper.Value;

		public string Application1
		{
			get => application1;
			set => this.RaiseAndSetIfChanged(ref application1, value);
		}

		public string Application2
		{
			get => application2;
			set => this.RaiseAndSetIfChanged(ref application2, value);
		}

		public string Application3
		{
			get => application3;
			set => this.RaiseAndSetIfChanged(ref application3, value);
		}
		public string Application4
		{
			get => application4;
			set => this.RaiseAndSetIfChanged(ref application4, value);
		}

		public string Voltage
		{
			get => voltage;
			set => this.RaiseAndSetIfChanged(ref voltage, value);
		}

		public virtual bool IsEditable => false;

		public bool IsExpanded
		{
			get => isexpanded;
			set => this.RaiseAndSetIfChanged(ref isexpanded, value);
		}

		public bool IsLoading
		{
			get => isloading;
			set => this.RaiseAndSetIfChanged(ref isloading, value);
		}

		public bool IsChecked
		{
			get => ischecked;
			set => this.RaiseAndSetIfChanged(ref ischecked, value);
		}

		public bool IsCheckable
		{
			get => ischeckable;
			set => this.RaiseAndSetIfChanged(ref ischeckable, value);
		}

		public IObservableCollection<CBusDeviceRowModel> Children
		{
			get => children;
			set => this.RaiseAndSetIfChanged(ref children, value);
		}

		private bool ischecked;
		private int? groupnumber;
		private readonly CBusProjectDeviceType deviceType;

		public int? DeviceGroupId
		{
			get => groupnumber;
			set => this.RaiseAndSetIfChanged(ref groupnumber, value);
		}

		public CBusProjectDeviceType DeviceType => deviceType;
	}
}
