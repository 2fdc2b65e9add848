/*
 * Backs a filter panel for the application log with three pick lists: application, group and
 * device. Each list holds "All", then the codes 000 to 255, then "Unknown". Each list lives in a
 * SourceList bound to an observable collection for the view. Application entries get a label
 * appended each time the application cache of the watched network changes; the label comes from
 * the cache or from the fixed-address dictionary. The apply command copies the three selections
 * into SelectedFilters and closes the panel.
 */
using static Splat.DependencyResolverMixins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
  public class ApplicationLogFilterViewModel : BaseViewModel
  {

    // Data fields
    private readonly INetworkService networkService;
    private readonly IDeviceService deviceService;
    private readonly int networkAddress;
    private bool isFilterOpen;
    private string selectedApplication;
    private string selectedGroup;
    private string selectedDevice;
    /// <summary>
    /// The source of truth for application entries; edits made here reach ApplicationCollection
    /// through the binding set up in the constructor.
    /// </summary>
    private SourceList<string> applicationList = new SourceList<string>();
    private SourceList<string> groupList = new SourceList<string>();
    private SourceList<string> deviceList = new SourceList<string>();
    /// <summary>
    /// Labels by application address, used only when that address is absent from the network's
    /// application cache.
    /// </summary>
    private IDictionary<int, string> dictAppWithFixedAddress;
    private List<string> selectedFilters = new List<string>();

    // Properties
    public ObservableCollectionExtended<string> ApplicationCollection { get; private set; } = new ObservableCollectionExtended<string>();
    public ObservableCollectionExtended<string> GroupCollection { get; private set; } = new ObservableCollectionExtended<string>();
    public ObservableCollectionExtended<string> DeviceCollection { get; private set; } = new ObservableCollectionExtended<string>();


    // Constructors, Initializers and Destructors
    public ApplicationLogFilterViewModel(int networkAddr, IDictionary<int, string> dictAppFxdAddr, INetworkService nsvc, IDeviceService dvsc)
    {
      this.networkService = nsvc ?? Splat.Locator.Current.GetService<INetworkService>();
      this.deviceService = dvsc ?? Splat.Locator.Current.GetService<IDeviceService>();
      this.networkAddress = networkAddr;
      this.dictAppWithFixedAddress = dictAppFxdAddr;
      this.ApplyCommand = ReactiveCommand.Create(ExecuteApplyCommand);
      // The lists are filled before Connect, so each binding receives the full initial contents as
      // its first change set.
      this.GenerateList();
      this.SetDefaultSelection();

      this.applicationList.Connect()
                          .Bind(this.ApplicationCollection)
                          .Subscribe();

      this.groupList.Connect()
                    .Bind(this.GroupCollection)
                    .Subscribe();

      this.deviceList.Connect()
                     .Bind(this.DeviceCollection)
                     .Subscribe();

      // WatchValue emits the cache entry for this network address, and Select plus Switch drop the
      // previous network's application subscription whenever that entry is replaced. Only the
      // current network's application changes then drive UpdateApplicationList.
      this.networkService.ObservableNetworksCache
                          .WatchValue(networkAddress) // for the same network address always observe data once display list first generate
                          .Select(n => n.ObservableApplicationsCache.Connect())
                          .Switch()
                          .Subscribe(this.UpdateApplicationList);
    }

    public bool IsFilterOpen
    {
      get => this.isFilterOpen;
      set => this.RaiseAndSetIfChanged(ref this.isFilterOpen, value);
    }

    public List<string> SelectedFilters
    {
      get => this.selectedFilters;
      set => this.RaiseAndSetIfChanged(ref this.selectedFilters, value);
    }

    public string SelectedApplication
    {
      get => this.selectedApplication;
      set => this.RaiseAndSetIfChanged(ref this.selectedApplication, value);
    }

    public string SelectedGroup
    {
      get => this.selectedGroup;
      set => this.RaiseAndSetIfChanged(ref this.selectedGroup, value);
    }

    public string SelectedDevice
    {
      get => this.selectedDevice;
      set => this.RaiseAndSetIfChanged(ref this.selectedDevice, value);
    }

    public ReactiveCommand<Unit, Unit> ApplyCommand { get; }

    // Methods
    private void GenerateList()
    {
      // The layout is fixed: index 0 is "All", indices 1 to 256 are codes and the last index is
      // "Unknown". The update loops rely on this to skip the first and last entries.
      this.applicationList.Add("All");
      this.groupList.Add("All");
      this.deviceList.Add("All");

      // items between 0 - 255
      for (int i = 0; i <= 255; i++)
      {
        if (i < 255)
        {
          // Codes are zero-padded to three digits, for example 7 becomes "007".
          this.applicationList.Add(i.ToString().PadLeft(3, '0'));
        }
        else // for 255
        {
          // Stored as "255 Unused"; the first token still parses as 255 when labels are refreshed.
          this.applicationList.Add(i.ToString() + ' ' + "Unused"); //last item 
        }

        this.groupList.Add(i.ToString().PadLeft(3, '0'));
        this.deviceList.Add(i.ToString().PadLeft(3, '0'));
      }

      this.applicationList.Add("Unknown"); //last item 
      this.groupList.Add("Unknown");
      this.deviceList.Add("Unknown");
    }

    /// <summary>
    /// Writes the fields directly, so no change notification is raised for these defaults.
    /// </summary>
    private void SetDefaultSelection()
    {
      this.selectedApplication = "All";
      this.selectedGroup = "All";
      this.selectedDevice = "All";
    }

    private void UpdateApplicationList(IChangeSet<Models.Application, int> changeSet)
    {
      if (changeSet == null) return;

      // The change set's content is not examined; every change rescans all 256 code entries. For
      // example, "007" with a cached application at address 7 named Lighting becomes "007
      // Lighting". Address 56, if absent from the cache but in the dictionary, gets the dictionary
      // label. Any other entry is reduced to its bare code, which drops an earlier label.
      for (int i = 1; i < this.applicationList.Count - 1; i++)
      {
        string selectedItemFromList = this.applicationList.Items.ElementAt(i);

        var itemSplit = selectedItemFromList.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var appAddress = Convert.ToInt32(itemSplit[0]);
        var lbl = itemSplit.Length > 1 ? itemSplit[1] : string.Empty;
        var network = this.networkService.LookupNetwork(this.networkAddress);

        // When the network is not found, the entry keeps its current text.
        if (network == null) continue;

        var app = network.ObservableApplicationsCache.Items.FirstOrDefault(x => x.Address.Equals(appAddress));

        if (app == null) //for pre-defined app which not exists in cache
        {
          if (this.dictAppWithFixedAddress.ContainsKey(appAddress))
          {
            this.applicationList.ReplaceAt(i, string.Format("{0} {1}", itemSplit[0], this.dictAppWithFixedAddress[appAddress]));
          }
          else // to cater to input number which is not in the cache and pre-defined
          {
            this.applicationList.ReplaceAt(i, itemSplit[0]);
          }
        }
        else //found in cache
        {
          this.applicationList.ReplaceAt(i, string.Format("{0} {1}", itemSplit[0], app.Name));
        }
      }
    }

    /// <summary>
    /// Runs on a new thread and blocks on each part-name task's Result. It appends the part name to
    /// a device entry only when the name is non-empty and differs from the entry's current second
    /// token.
    /// </summary>
    private void UpdateDeviceList()
    {
      ThreadStart threadStart = new(() =>
      {
        for (int i = 1; i < this.deviceList.Count - 1; i++)
        {
          string selectedItemFromList = this.deviceList.Items.ElementAt(i);

          var itemSplit = selectedItemFromList.Split(' ', StringSplitOptions.RemoveEmptyEntries);
          var appAddress = Convert.ToInt32(itemSplit[0]);
          var lbl = itemSplit.Length > 1 ? itemSplit[1] : string.Empty;
          
          var devicePartNumber = this.deviceService.GetDevicePartName(Convert.ToInt32(this.networkAddress), Convert.ToInt32(appAddress));
          if (!string.IsNullOrEmpty(devicePartNumber.Result))
          {
            if(lbl.Trim() != devicePartNumber.Result.Trim())
            {
              this.deviceList.ReplaceAt(i, itemSplit[0] + " " +  devicePartNumber.Result);
            } 
          }
        }
      });

      Thread th = new(threadStart);
      th.Start();
    }

    /// <summary>
    /// The filters are ordered as application, group, device. Assigning a new list instance makes
    /// RaiseAndSetIfChanged raise a change for SelectedFilters, and the panel is closed afterwards.
    /// </summary>
    private void ExecuteApplyCommand()
    {
      List<string> listFilters = new();
      listFilters.Add(this.SelectedApplication);
      listFilters.Add(this.SelectedGroup);
      listFilters.Add(this.SelectedDevice);
      this.SelectedFilters = listFilters;
      this.IsFilterOpen = false;
    }

  }
}
