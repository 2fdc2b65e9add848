/*
 * Builds the child nodes of one network's applications folder and keeps them sorted by name. It
 * watches the network service's cache for the given network address, turns each application except
 * address 255 into an ApplicationExplorerNodeModel, and binds the result into Items on the
 * dispatcher. Sorting is re-run whenever a child's Name changes, because each child gets its name
 * from its own observable after it has been added.
 */
#nullable enable
namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ActiproSoftware.Windows.Controls.Docking.Serialization;
    using DynamicData;
    using DynamicData.Binding;
    using Newtonsoft.Json;
    using ReactiveUI;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.PropertyEditor.Classes;
    using IxneNor.CBus.Services;
    using Language = IxneNor.CBus.Language.Explorer;

    /// <summary>
    /// The applications explorer node view model class.
    /// </summary>
    public class ApplicationsExplorerNodeModel : BaseExplorerNodeModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationsExplorerNodeModel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="schedulerservice">The scheduler service.</param>
        /// <param name="networkservice">The network service.</param>
        public ApplicationsExplorerNodeModel(BaseExplorerNodeModel? parent, int networkaddress, ISchedulerService schedulerservice, INetworkService networkservice)
            : base(parent, schedulerservice)
        {
            this.Icon = ApplicationIcon;
            this.Name = Language.Explorer_Applications;
            this.NetworkAddress = networkaddress;

            // Items has to exist before the two pipelines below are built, because one watches its
            // members and the other binds into it.
            this.Items = new ObservableCollectionExtended<BaseExplorerNodeModel>();
            // Emits a Unit on the dispatcher each time any child's Name changes. The Sort below
            // uses it as a resort trigger, so a child that was placed while its name was still
            // empty moves into place once the name arrives.
            var applicationsnamechange = this.Items.ToObservableChangeSet()
                .WhenPropertyChanged(p => p.Name)
                .ObserveOn(schedulerservice.Dispatcher)
                .Select(_ => Unit.Default);

            // Orders by Name, ascending. Two children with the same name keep whatever relative
            // order the sort gives them.
            var comparer = SortExpressionComparer<BaseExplorerNodeModel>.Ascending(p => p.Name);
            // WatchValue emits the network again each time its cache entry changes, and Switch
            // drops the previous network's application stream so that only the current one feeds
            // the tree. ApplyCurrentFilter runs for each change on the dispatcher, before sorting,
            // so new children start with the current filter applied.
            var applicationsbind = networkservice.ObservableNetworksCache
                .WatchValue(networkaddress)
                .Select(network => network.ObservableApplicationsCache.Connect())
                .Switch()
                .Filter(app => app.Address != 255)
                .Transform(application => (BaseExplorerNodeModel)new ApplicationExplorerNodeModel(this, networkaddress, application.Address, schedulerservice, networkservice))
                .ObserveOn(schedulerservice.Dispatcher)
                .ForEachChange(app => app.Current.ApplyCurrentFilter())
                .Sort(comparer, applicationsnamechange)
                .WhereNotNull()
                .DynamicSortBindCollection(Items)
                .Subscribe();
        }

        /// <summary>
        /// Gets the network address.
        /// </summary>
        /// <value>
        /// The network address.
        /// </value>
        public int NetworkAddress { get; }
    }
}
