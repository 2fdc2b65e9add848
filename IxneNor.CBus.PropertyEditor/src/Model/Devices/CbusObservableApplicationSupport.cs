/*
 * Builds a fixed number of application selectors for a device and keeps them in a DynamicData
 * source list, which is mirrored into the read-only collection shown in the property grid. All
 * selectors draw their choices from the network that the service returns for the current
 * NetworkAddress. Each selector offers address 255 or 48–127 and hides addresses already chosen by
 * the other slots. Derived types use ForEachApplicationAddressChanged and
 * SelectedApplicationsObservable to react to selections, and InitializeApplications and
 * SerializeApplicationValues to read and write them as space-separated hex.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using IxneNor.CBus.Models;
using NLog;
using System.Collections.ObjectModel;
using FluentValidation.Results;
using Splat;


namespace IxneNor.CBus.PropertyEditor.Model.Devices;

public class CbusObservableApplicationSupport : ApplicationSupportingDevices {

    [Browsable(true), Display(Name = "CbusApplication", Description = "ApplicationDescription", GroupName = "CategoryApplication", ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 1),
    Editor(typeof(ObservableApplicationCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor)),
    PromoteItems(UseExpandableObjectConverter = false)]
    public ReadOnlyObservableCollection<CbusObservableApplication> Applications { get => this.applicationsPropertyCollection; }

    private readonly SourceList<CbusObservableApplication> applicationsProperty;
    private readonly ReadOnlyObservableCollection<CbusObservableApplication> applicationsPropertyCollection;
    protected readonly IObservable<IChangeSet<CbusObservableApplication>> applicationsPropertyChangeSet;

    protected int AppCount { get; }

    public CbusObservableApplicationSupport(int supportedApplicationsCount, INetworkService nsvc, IDialogService dgsvc, ISchedulerService schsvc) : base(nsvc,dgsvc) {

        AppCount = supportedApplicationsCount;

        var svc = nsvc ?? Locator.Current.GetService<INetworkService>();
        var dgsvc0 = dgsvc ?? Locator.Current.GetService<IDialogService>();
        var schsvc0 = schsvc ?? Locator.Current.GetService<ISchedulerService>();

        // Re-runs the lookup each time NetworkAddress changes and drops null results, so selectors
        // only ever see a resolved network; one stream is shared by every slot.
        var netObs = this.WhenAnyValue(x => x.NetworkAddress)
                         .Select(svc.LookupNetwork)
                         .WhereNotNull();

        this.applicationsProperty = new SourceList<CbusObservableApplication>();
        this.applicationsPropertyChangeSet = this.applicationsProperty.Connect();
        // From here on applicationsPropertyCollection mirrors every change made to the source
        // list.
        this.applicationsPropertyChangeSet
            .Bind(out this.applicationsPropertyCollection)
            .Subscribe();

        var appConfig = new CbusObservableApplication.ApplicationConfig { 
            Sort = CbusObservableApplication.ApplicationConfig.SortNameAsc 
        };

        var appsArr =  new CbusObservableApplication[this.AppCount]; 
        for (var i = 0; i < this.AppCount; i++) {
            // A C# for loop has one shared variable i, so each closure below captures its own
            // copy, or every slot would see the final value.
            var currentIndex = i; 

            // Recomputes one slot's excluded addresses whenever any slot's
            // SelectedApplicationAddress changes. With three slots holding 56, 57 and 255, slot 0
            // excludes 57 and 255, slot 1 excludes 56, and slot 2 excludes 56 and 57.
            var excludedAppsObservable = this.applicationsPropertyChangeSet
                .AutoRefresh(x => x.SelectedApplicationAddress)
                .Transform(x => x.SelectedApplicationAddress, true)
                .QueryWhenChanged(apps => {
                    // Before the final Edit fills the list, the count is zero, so nothing is
                    // excluded yet.
                    if (currentIndex >= apps.Count) return Enumerable.Empty<int>();
                    var currentAddress = apps.ElementAt(currentIndex);
                    // 255 is never excluded because another slot picked it, and a slot's own
                    // address is not excluded even if another slot holds the same value.
                    var baseExclusions = apps.Where(a => a != currentAddress && a != 255);
                    // Only the first slot has 255 excluded, so 255 can be picked in every slot
                    // except slot 0.
                    return currentIndex == 0
                        ? baseExclusions.Concat(new[] { 255 })
                        : baseExclusions;
                });

            var cappConfig = appConfig;

            // The static filter keeps 255 and 48–127; the dynamic filter then drops whatever the
            // exclusion stream for this slot currently lists.
            cappConfig.Filter = (o) => o.Filter(a => a.Address == 255 || (48 <= a.Address && a.Address <= 127)).Filter(excludedAppsObservable.Select(excludedApps => new Func<Application, bool>(a => !excludedApps.Any(x => x == a.Address))));
            cappConfig.OnlyLightingRangeApplication = true;
            var appConfig0 = cappConfig;


            appsArr[i] = new CbusObservableApplication(netObs, null, appConfig0, new BaseApplicationVM.ApplicationServices(schsvc0, svc, dgsvc0));
            appsArr[i].BindIsModifiedTo(this);
        }

        // Adding all slots in one Edit emits a single change set, so each exclusion query first
        // runs with the full list in place.
        this.applicationsProperty.Edit(apps => { apps.AddRange(appsArr); });
    }

    /// <summary>
    /// Calls action with (previous address, new address, slot index) when a slot's address changes.
    /// Transforming on refresh turns that change into a Replace, and other change kinds are
    /// ignored. The caller disposes the returned subscription to stop.
    /// </summary>
    protected IDisposable ForEachApplicationAddressChanged(Action<int?, int, int> action) {
        return this.applicationsPropertyChangeSet
                .AutoRefresh(x => x.SelectedApplicationAddress)
                .Transform(x => x.SelectedApplicationAddress, true)
                .ForEachItemChange(c => {
                    if (c.Reason == ListChangeReason.Replace) {
                        var i = c.CurrentIndex;
                        // Previous is optional, so the first value is passed as null.
                        int? prev = c.Previous.HasValue ? c.Previous.Value : null;
                        int current = c.Current;
                        try {
                            action(prev, current, i);
                        }
                        catch (Exception ex) {
                            // The error is logged rather than rethrown so the subscription keeps
                            // delivering later changes.
                            Log.Error(ex);
                        }
                    }
                })
                .Subscribe();
    }

    /// <summary>
    /// Emits the addresses of the first four slots whenever any selection changes, so it needs
    /// AppCount to be at least four.
    /// </summary>
    [Browsable(false)]
    public IObservable<(int, int, int, int)> SelectedApplicationsObservable {
        get {
            return this.applicationsPropertyChangeSet
                       .AutoRefresh(x => x.SelectedApplicationAddress)
                       .Transform(x => x.SelectedApplicationAddress, true)
                       .QueryWhenChanged(apps => {
                           // While the list is not yet full, for example before the constructor's
                           // Edit, all four values are 255.
                           if (apps.Count != this.AppCount) return (255, 255, 255, 255);
                               var a = apps.ElementAt(0);
                               var b = apps.ElementAt(1);
                               var c = apps.ElementAt(2);
                               var d = apps.ElementAt(3);
                               return (a, b, c, d);    
                           });
        }
    }

    /// <summary>
    /// Both overrides return null; the choices are built by the filters set up in the constructor.
    /// </summary>
    protected override IList<string> GetSupportedApplicationNameFromTarget() {
        return null;
    }

    protected override IList<int> GetApplicationToExcludeFromTarget(string propertyName) {
        return null;
    }

    /// <summary>
    /// Parses each space-separated token as base 16 into the slot with the same index. "38 FF 39
    /// 3A" sets slot 0 to 0x38 = 56 and slot 1 to 255. Tokens beyond AppCount are ignored, and
    /// fewer tokens than AppCount make the list indexer throw.
    /// </summary>
    protected void InitializeApplications(string values) {
        var applications = values.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Trim()).ToList();

        for (var i = 0; i < this.AppCount; i++) {

            var value = this.Applications[i];
            var appAddress = DataHelper.ConvertToInteger(applications[i], 16);
            value.SelectedApplicationAddress = appAddress;
        }
    }

    /// <summary>
    /// Writes each slot's address as hex in slot order, joined by single spaces, matching what
    /// InitializeApplications reads.
    /// </summary>
    protected string SerializeApplicationValues() {
        var applications = this.Applications.Select(x => x.SelectedApplicationAddress)
            .Select(DataHelper.ConvertToHexaDecimal);

        return string.Join(" ", applications);
    }
}
