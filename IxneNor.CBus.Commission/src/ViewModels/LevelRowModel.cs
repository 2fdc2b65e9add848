/*
 * Row for an existing level whose name is read live from the network service caches, one step
 * deeper than the group row: network, application, group, then level. Each Switch drops the watch
 * on a replaced parent, so the name always comes from the current chain.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    using System;
    using System.Linq;
    using System.Reactive.Linq;
    using DynamicData;
    using ReactiveUI;
    using Splat;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Services;

    public class LevelRowModel : BaseLevelRowModel
    {
        private readonly IxneNor.CBus.Services.ISchedulerService schedulerservice;

        #pragma warning disable 0169, 0414 // The service stored from constructor
        private readonly IxneNor.CBus.Services.INetworkService networkservice;
        #pragma warning restore 0169, 0414

        private readonly int networkaddress;
        private readonly int applicationaddress;
        private readonly int groupaddress;
        private readonly ReactiveUI.ObservableAsPropertyHelper<string> namepropertyhelper;

        public LevelRowModel(int networkaddr, int applicationaddr, int groupaddr, int leveladdr,
            IxneNor.CBus.Services.ISchedulerService schedulersvc,
            IxneNor.CBus.Services.INetworkService networksvc)
        {
            this.networkaddress = networkaddr;
            this.applicationaddress = applicationaddr;
            this.groupaddress = groupaddr;

            // Null services fall back to the Splat locator before the name chain reads the network
            // service.
            this.schedulerservice = schedulersvc ?? Locator.Current.GetService<IxneNor.CBus.Services.ISchedulerService>();
            this.networkservice = networksvc ?? Locator.Current.GetService<IxneNor.CBus.Services.INetworkService>();

            this.Address = leveladdr;

            IObservable<Level> nameobservable =
                this.networkservice.ObservableNetworksCache
                    .WatchValue(networkaddr)
                    .Select(n => n.ObservableApplicationsCache.WatchValue(applicationaddr)).Switch()
                    .Select(a => a.ObservableGroupsCache.WatchValue(groupaddr)).Switch()
                    .Select(g => g.ObservableLevelsCache.WatchValue(leveladdr)).Switch();

            // Until the level first emits, Name is null; each later Level emission updates it and
            // raises a change.
            this.namepropertyhelper = nameobservable.Select(g => g.Name).ToProperty(this, o => o.Name);
        }

        public override string Name
        {
            get { return this.namepropertyhelper.Value; }
            // Assignments are ignored because the name is owned by the cache.
            set { }
        }
    }
}
