/*
 * Wraps a live device found on a C-Bus network as a checkable, expandable tree row for the
 * commissioning views. The second constructor binds each read-only column to the matching
 * LiveDevice property through ObservableAsPropertyHelper fields, delivering values on the
 * dispatcher scheduler. It also turns the unit type and the four application addresses into
 * display text through the catalog and network services. Further subscriptions derive
 * FirmwareUpgradeRequired from UnitType and Firmware, copy the power supply state into
 * InbuiltPowerSupplyEnableRequired, and fold both flags into DeviceStatus. MatchStatus is set from
 * outside the class and mapped to a localized ExistsInProject string.
 */
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
  /// <summary>
  /// Rows nest through Children, which holds rows of this same type, and IsEditable is virtual so a
  /// derived row can report false.
  /// </summary>
  public class CBusNetworkDeviceRowModel : ValidatableViewModel, ICheckableItemModel
  {
    private int address;
    /// <summary>
    /// Written from outside the class; the subscription in the parameterless constructor turns each
    /// change into the ExistsInProject text.
    /// </summary>
    private CBusDeviceMatchStatus matchstatus;

    public int Address { get => address; set => this.RaiseAndSetIfChanged(ref address, value); }
    /// <summary>
    /// These getters read helper fields that are assigned only in the second constructor, so they
    /// carry values only on rows built from a LiveDevice.
    /// </summary>
    public string UnitType => unittypepropertyhelper.Value;
    public string Catalogue => catalogpropertyhelper.Value;
    public string Serial => serialpropertyhelper.Value;
    public string PartName => partnamepropertyhelper.Value;
    public string Firmware => firmwarepropertyhelper.Value;
    public string Description => descriptionpropertyhelper.Value;
    public string Voltage => voltagepropertyhelper.Value;
    public bool InbuiltPowerSupplyEnabled => inbuiltpowersupplypropertyhelper.Value;
    public CBusDeviceMatchStatus MatchStatus { get => matchstatus; set => this.RaiseAndSetIfChanged(ref matchstatus, value); }
    public string ExistsInProject => existsinprojecthelper.Value;
    public string Application1 => application1propertyhelper.Value;
    public string Application2 => application2propertyhelper.Value;
    public string Application3 => application3propertyhelper.Value;
    public string Application4 => application4propertyhelper.Value;
    public bool IsDuplicateAddress => isduplicateaddresspropertyhelper.Value;
    public virtual bool IsEditable => true;

    /// <summary>
    /// Created in the parameterless constructor, which the other constructor chains to, so
    /// ExistsInProject follows MatchStatus on every row.
    /// </summary>
    private ObservableAsPropertyHelper<string> existsinprojecthelper;
    private bool isexpanded;
    private bool ischeckable;
    private bool isloading;
    private DynamicData.Binding.IObservableCollection<CBusNetworkDeviceRowModel> children;
    private bool ischecked;
    private ObservableAsPropertyHelper<string> unittypepropertyhelper;
    private ObservableAsPropertyHelper<string> catalogpropertyhelper;
    private ObservableAsPropertyHelper<string> serialpropertyhelper;
    private ObservableAsPropertyHelper<string> partnamepropertyhelper;
    private ObservableAsPropertyHelper<string> firmwarepropertyhelper;
    private ObservableAsPropertyHelper<string> descriptionpropertyhelper;
    private ObservableAsPropertyHelper<string> voltagepropertyhelper;
    private ObservableAsPropertyHelper<bool> inbuiltpowersupplypropertyhelper;
    private ObservableAsPropertyHelper<string> application1propertyhelper;
    private ObservableAsPropertyHelper<string> application2propertyhelper;
    private ObservableAsPropertyHelper<string> application3propertyhelper;
    private ObservableAsPropertyHelper<string> application4propertyhelper;
    private ObservableAsPropertyHelper<bool> isduplicateaddresspropertyhelper;
    private bool firmwareupgraderequired;
    private bool inbuiltpowersupplyenablerequired;
    /// <summary>
    /// Holds 1 when either FirmwareUpgradeRequired or InbuiltPowerSupplyEnableRequired is true and
    /// 0 otherwise, as written by the last two subscriptions in the second constructor.
    /// </summary>
    private int devicestatus;

    /// <summary>
    /// Gets if this device requires a firmware upgrade to be performed.
    /// </summary>
    public bool FirmwareUpgradeRequired
    {
      get => firmwareupgraderequired;
      private set => this.RaiseAndSetIfChanged(ref firmwareupgraderequired, value);
    }
    /// <summary>
    /// Gets if this device requires its inbuilt power supply to be enabled.
    /// </summary>
    public bool InbuiltPowerSupplyEnableRequired
    {
      get => inbuiltpowersupplyenablerequired;
      private set => this.RaiseAndSetIfChanged(ref inbuiltpowersupplyenablerequired, value);
    }
    /// <summary>
    /// Gets the device warning number bit field.
    /// </summary>
    public int DeviceStatus
    {
      get => devicestatus;
      private set => this.RaiseAndSetIfChanged(ref devicestatus, value);
    }

    public bool IsExpanded { get => isexpanded; set => this.RaiseAndSetIfChanged(ref isexpanded, value); }
    public bool IsLoading { get => isloading; set => this.RaiseAndSetIfChanged(ref isloading, value); }
    public bool IsChecked { get => ischecked; set => this.RaiseAndSetIfChanged(ref ischecked, value); }
    public bool IsCheckable { get => ischeckable; set => this.RaiseAndSetIfChanged(ref ischeckable, value); }
    public DynamicData.Binding.IObservableCollection<CBusNetworkDeviceRowModel> Children { get => children; set => this.RaiseAndSetIfChanged(ref children, value); }

    /// <summary>
    /// Empty Constructor
    /// </summary>
    public CBusNetworkDeviceRowModel()
    {
      // Defaults give an unchecked, checkable, expanded, not loading row with an empty child list.
      Children = new DynamicData.Binding.ObservableCollectionExtended<CBusNetworkDeviceRowModel>();
      IsChecked = false;
      IsCheckable = true;
      IsExpanded = true;
      IsLoading = false;

      // WhenAnyValue emits the current MatchStatus at once, so ExistsInProject has a value from
      // construction onward, starting with the text for the default enum value.
      existsinprojecthelper = this
        .WhenAnyValue(x => x.MatchStatus)
        .Select(status => MatchStatusString(status))
        .ToProperty(this, x => x.ExistsInProject);
    }

    /// <summary>
    /// networkAddress is captured by all four application lookups, so every application column is
    /// resolved against the same network.
    /// </summary>
    public CBusNetworkDeviceRowModel(LiveDevice livedevice, int networkAddress, INetworkService networkservice, ICatalogService catalogservice, ISchedulerService schedulerservice) : this()
    {
      if (networkservice is null) { throw new ArgumentNullException(nameof(networkservice)); }
      if (catalogservice is null) { throw new ArgumentNullException(nameof(catalogservice)); }
      if (schedulerservice is null) { throw new ArgumentNullException(nameof(schedulerservice)); }

      // Address is copied once here and does not follow later changes on the live device, unlike
      // the helper-backed columns below.
      Address = livedevice.Address;
      // Each helper pushes the live device value into this row on the dispatcher scheduler, so
      // bound views are notified on that scheduler wherever the live device changes.
      unittypepropertyhelper = livedevice.WhenAnyValue(x => x.UnitType).ToProperty(this, x => x.UnitType, scheduler: schedulerservice.Dispatcher);
      catalogpropertyhelper = livedevice.WhenAnyValue(x => x.CatalogNumber).ToProperty(this, x => x.Catalogue, scheduler: schedulerservice.Dispatcher); ;
      serialpropertyhelper = livedevice.WhenAnyValue(x => x.Serial).ToProperty(this, x => x.Serial, scheduler: schedulerservice.Dispatcher);
      partnamepropertyhelper = livedevice.WhenAnyValue(x => x.PartName).ToProperty(this, x => x.PartName, scheduler: schedulerservice.Dispatcher);
      firmwarepropertyhelper = livedevice.WhenAnyValue(x => x.FirmwareVersion).ToProperty(this, x => x.Firmware, scheduler: schedulerservice.Dispatcher);
      // Recomputed only when UnitType changes, not when the catalog cache itself changes later.
      descriptionpropertyhelper = livedevice
                                  .WhenAnyValue(x => x.UnitType)
                                  .Select(unittype =>
                                  {
                                    if (string.IsNullOrEmpty(unittype)) { return string.Empty; }
                                    // Takes the first cached catalog entry whose UnitType equals
                                    // the live one using ordinal, case-sensitive string Equals;
                                    // entries with a null UnitType never match.
                                    var catalogdevice = catalogservice.ObservableDeviceCatalogCache.Items.FirstOrDefault(d => d.UnitType?.Equals(unittype) ?? false);
                                    return catalogdevice?.Description ?? "";
                                  })
                                  .ToProperty(this, x => x.Description, scheduler: schedulerservice.Dispatcher);
      voltagepropertyhelper = livedevice.WhenAnyValue(x => x.NetVoltage).ToProperty(this, x => x.Voltage, scheduler: schedulerservice.Dispatcher);
      // Each application address is turned into a name by GetApplicationName, so the column shows
      // an empty string for unassigned or failing lookups.
      application1propertyhelper = livedevice.WhenAnyValue(x => x.ApplicationAddress1).Select(address => GetApplicationName(networkAddress, address, networkservice))
                                                                                      .ToProperty(this, x => x.Application1, scheduler: schedulerservice.Dispatcher);
      application2propertyhelper = livedevice.WhenAnyValue(x => x.ApplicationAddress2).Select(address => GetApplicationName(networkAddress, address, networkservice))
                                                                                      .ToProperty(this, x => x.Application2, scheduler: schedulerservice.Dispatcher);
      application3propertyhelper = livedevice.WhenAnyValue(x => x.ApplicationAddress3).Select(address => GetApplicationName(networkAddress, address, networkservice))
                                                                                      .ToProperty(this, x => x.Application3, scheduler: schedulerservice.Dispatcher);
      application4propertyhelper = livedevice.WhenAnyValue(x => x.ApplicationAddress4).Select(address => GetApplicationName(networkAddress, address, networkservice))
                                                                                      .ToProperty(this, x => x.Application4, scheduler: schedulerservice.Dispatcher);
      isduplicateaddresspropertyhelper = livedevice.WhenAnyValue(x => x.IsDuplicateAddress).ToProperty(this, x => x.IsDuplicateAddress, scheduler: schedulerservice.Dispatcher);
      inbuiltpowersupplypropertyhelper = livedevice.WhenAnyValue(x => x.InbuiltPowerSupplyEnabled).ToProperty(this, x => x.InbuiltPowerSupplyEnabled, scheduler: schedulerservice.Dispatcher);

      Children = new DynamicData.Binding.ObservableCollectionExtended<CBusNetworkDeviceRowModel>(children);
      IsChecked = false;
      IsCheckable = true;
      IsExpanded = true;
      IsLoading = false;

      // Reruns the version check whenever UnitType or Firmware changes, including the values
      // present when the subscription starts.
      _ = this
        .WhenAnyValue(x => x.UnitType, x => x.Firmware)
        .WhereNotNull()
        .ObserveOn(schedulerservice.Dispatcher)
        .Subscribe(_ =>
        {
          FirmwareUpgradeRequired = IsFirmwareUpgradeRequired();
        });

      // This subscription and the one for InbuiltPowerSupplyEnableRequired both write
      // DeviceStatus. Each takes both flags into account, so a false on one flag keeps a
      // 1 set by the other.
      _ = this
        .WhenAnyValue(x => x.FirmwareUpgradeRequired)
        .ObserveOn(schedulerservice.Dispatcher)
        .Subscribe(x => DeviceStatus = (x || InbuiltPowerSupplyEnableRequired) ? 1 : 0);

      _ = this.
         WhenAnyValue(x => x.InbuiltPowerSupplyEnabled)
         .WhereNotNull()
         .ObserveOn(schedulerservice.Dispatcher)
         .Subscribe(_ =>
         {
           // The required flag takes the current InbuiltPowerSupplyEnabled value, and the
           // subscription below then refreshes DeviceStatus from it.
           InbuiltPowerSupplyEnableRequired = inbuiltpowersupplypropertyhelper.Value;
         });

      _ = this.
         WhenAnyValue(x => x.InbuiltPowerSupplyEnableRequired)
         .ObserveOn(schedulerservice.Dispatcher)
         .Subscribe(x => DeviceStatus = (x || FirmwareUpgradeRequired) ? 1 : 0);
    }
    private bool IsFirmwareUpgradeRequired()
    {
      // A missing unit type or missing firmware string means no upgrade is flagged.
      if (string.IsNullOrEmpty(UnitType) || string.IsNullOrEmpty(Firmware)) { return false; }
      // Unit types absent from DeviceConstants.UnitsWithLatestVersions never flag an upgrade.
      if (!DeviceConstants.UnitsWithLatestVersions.ContainsKey(UnitType)) { return false; }

      var latestversion = DeviceConstants.UnitsWithLatestVersions[UnitType];
      // Flags an upgrade only when DataHelper.VersionComparison of the current firmware against
      // the listed version returns a positive number; zero or a negative result gives false.
      return DataHelper.VersionComparison(Firmware, latestversion) > 0;
    }
    /// <summary>
    /// Does the application look up
    /// </summary>
    /// <param name="networkAddress"></param>
    /// <param name="applicationAddress"></param>
    /// <param name="networkservice"></param>
    /// <returns></returns>
    private string GetApplicationName(int networkAddress, int applicationAddress, INetworkService networkservice)
    {
      try
      {
        var app = networkservice.LookupApplication(networkAddress, applicationAddress);
        // A lookup that finds no application, or one at address 0xFF, leaves the column empty.
        if (app is null || app.Address == 0xFF)
        {
          return string.Empty;
        }
        return app.Name;
      }
      catch (Exception err)
      {
        // Errors are logged at trace level and swallowed, so a failed lookup blanks the column
        // instead of throwing inside Select, which would end the observable feeding that column.
        this.Log.Trace(err);
        return string.Empty;
      }
    }
    /// <summary>
    /// Gets a string to display what the match status is.
    /// </summary>
    /// <param name="status">The device match status</param>
    /// <returns></returns>
    public static string MatchStatusString(CBusDeviceMatchStatus status) =>
        status switch
        {
          CBusDeviceMatchStatus.NONE => Networks.DeviceExists_No,
          CBusDeviceMatchStatus.PARTIAL => Networks.DeviceExists_UnitTypeOnly,
          CBusDeviceMatchStatus.FULL => Networks.DeviceExists_Yes,
          _ => string.Empty,
        };
  }
}
