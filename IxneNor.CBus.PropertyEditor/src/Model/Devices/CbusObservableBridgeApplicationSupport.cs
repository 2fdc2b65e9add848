/*
 * Builds a fixed number of application selectors for a bridge device in a DynamicData source list
 * that is mirrored into a read-only collection for the property grid. Each selector lists the
 * network's applications for the current NetworkAddress, without an address range limit. It hides
 * addresses picked by the other slots, except 255, which stays available in every slot. Each item
 * is mapped to a copy whose name reads "All Applications" for 255 in the first slot, and the add
 * and edit buttons are hidden.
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
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using IxneNor.CBus.Models;
using Splat;
using Application = IxneNor.CBus.Models.Application;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

public class CbusObservableBridgeApplicationSupport : ApplicationSupportingDevices {

    [Browsable(true), Display(Name = "CbusApplication", Description = "ApplicationDescription", GroupName = "CategoryApplication",ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 1),
    Editor(typeof(ObservableApplicationCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor)),
    PromoteItems(UseExpandableObjectConverter = false)]
    public ReadOnlyObservableCollection<CbusObservableApplication> Applications { get => this.applicationsPropertyCollection; }

    private readonly SourceList<CbusObservableApplication> applicationsProperty;
    private readonly ReadOnlyObservableCollection<CbusObservableApplication> applicationsPropertyCollection;
    protected readonly IObservable<IChangeSet<CbusObservableApplication>> applicationsPropertyChangeSet;

    protected int AppCount { get; }

    public CbusObservableBridgeApplicationSupport(int supportedApplicationsCount, INetworkService nsvc, IDialogService dgsvc, ISchedulerService schsvc) : base(nsvc, dgsvc) {

        AppCount = supportedApplicationsCount;

        var svc = nsvc ?? Locator.Current.GetService<INetworkService>();
        var dgsvc0 = dgsvc ?? Locator.Current.GetService<IDialogService>();
        var schsvc0 = schsvc ?? Locator.Current.GetService<ISchedulerService>();

        var netObs = this.WhenAnyValue(x => x.NetworkAddress)
                         .Select(svc.LookupNetwork)
                         .WhereNotNull();


        this.applicationsProperty = new SourceList<CbusObservableApplication>();
        this.applicationsPropertyChangeSet = this.applicationsProperty.Connect();
        this.applicationsPropertyChangeSet
            .Bind(out this.applicationsPropertyCollection)
            .Subscribe();

        var appConfig = new CbusObservableApplication.ApplicationConfig {
            Sort = CbusObservableApplication.ApplicationConfig.SortNameAsc
        };

        var appsArr = new CbusObservableApplication[this.AppCount];
        for (var i = 0; i < this.AppCount; i++) {
            // Copied because the loop variable is shared by all iterations and the closures below
            // must keep this slot's index.
            var currentIndex = i;

            // Excluded addresses for this slot are those held by the other slots, minus 255. With
            // slots holding 56 and 255, slot 0 excludes nothing and slot 1 excludes 56.
            var excludedAppsObservable = this.applicationsPropertyChangeSet
                .AutoRefresh(x => x.SelectedApplicationAddress)
                .Transform(x => x.SelectedApplicationAddress, true)
                .QueryWhenChanged(apps => {
                    // Slots are added one per iteration, so this query can run while the list is
                    // shorter than this slot's index; it then excludes nothing.
                    if (currentIndex >= apps.Count) return Enumerable.Empty<int>();
                    var currentAddress = apps.ElementAt(currentIndex);
                    return apps.Where(a => a != currentAddress && a != 255);
                });

            var cappConfig = appConfig;

            // After filtering, each item is replaced by a new Application that carries only
            // Address and Name.
            cappConfig.Filter = o => o.Filter(excludedAppsObservable.Select(excludedApps => new Func<Application, bool>(a => !excludedApps.Any(x => x == a.Address))))
                                      .Transform(x => ToNetworkBridgeAllApplication(x, currentIndex));
            cappConfig.AddButtonIsVisible = false;
            cappConfig.EditButtonIsVisible = false;
            var appConfig0 = cappConfig;


            appsArr[i] = new CbusObservableApplication(netObs, null, appConfig0, new BaseApplicationVM.ApplicationServices(schsvc0, svc, dgsvc0));
            appsArr[i].BindIsModifiedTo(this);
            // Edit runs its action before returning, so appsArr[i] is read while i still refers to
            // this slot. Each add is a separate change set, and the exclusion queries re-run after
            // every add.
            this.applicationsProperty.Edit(apps => { apps.Add(appsArr[i]); });
        }
    }
    
    /// <summary>
    /// Index 0 with address 255 gives "All Applications"; index 1 with address 255, or any other
    /// address, keeps the original name.
    /// </summary>
    private static Application ToNetworkBridgeAllApplication(Application app, int index) {
        return new Application {
            Address = app.Address,
            Name = index == 0 && app.Address == 255 ? "All Applications" : app.Name
        };
    }

    protected override IList<string> GetSupportedApplicationNameFromTarget() {
        return null;
    }

    protected override IList<int> GetApplicationToExcludeFromTarget(string propertyName) {
        return null;
    }
}
