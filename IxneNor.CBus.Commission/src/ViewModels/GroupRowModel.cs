/*
 * Row for an existing group whose name is read live from the network service's caches instead of
 * being stored. The constructor chains WatchValue lookups from network to application to group,
 * and each Switch keeps only the latest inner watch, so Name follows the group even when a parent
 * entry is replaced. CurrentLevel is set from outside and drives the formatted CurrentLevelText.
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

    public class GroupRowModel : BaseGroupRowModel
    {
        private readonly IxneNor.CBus.Services.ISchedulerService schedulerservice;

        #pragma warning disable 0169, 0414 // The service stored from constructor
        private readonly IxneNor.CBus.Services.INetworkService networkservice;
        #pragma warning restore 0169, 0414

        private readonly int networkaddress;
        private readonly int applicationaddress;
        private int currentlevel;
        private readonly ReactiveUI.ObservableAsPropertyHelper<string> namepropertyhelper;

        public GroupRowModel()
        {
        }

        public GroupRowModel(int networkaddr, int applicationaddr, int groupaddress,
            IxneNor.CBus.Services.ISchedulerService schedulersvc,
            IxneNor.CBus.Services.INetworkService networksvc)
        {
            this.networkaddress = networkaddr;
            this.applicationaddress = applicationaddr;

            // A null service argument falls back to the Splat locator; the network service has to
            // resolve, because the name chain below reads it straight away.
            this.schedulerservice = schedulersvc ?? Locator.Current.GetService<IxneNor.CBus.Services.ISchedulerService>();
            this.networkservice = networksvc ?? Locator.Current.GetService<IxneNor.CBus.Services.INetworkService>();

            this.Address = groupaddress;

            IObservable<Group> nameobservable =
                this.networkservice.ObservableNetworksCache
                    .WatchValue(networkaddr)
                    .Select(n => n.ObservableApplicationsCache.WatchValue(applicationaddr)).Switch()
                    .Select(a => a.ObservableGroupsCache.WatchValue(groupaddress)).Switch();

            // Name is null until the watched group first emits; each later emission raises a Name
            // property change.
            this.namepropertyhelper = nameobservable.Select(g => g.Name).ToProperty(this, o => o.Name);
        }

        public override bool IsEditable => false;

        public override string Name
        {
            get { return this.namepropertyhelper.Value; }
            // Assignments are ignored, since the name comes only from the cache.
            set { }
        }

        /// <summary>
        /// The group's level on the network, as the application view reads it while the C-Bus setting LiveLevels is on.
        /// </summary>
        public int CurrentLevel
        {
            get => this.currentlevel;
            set
            {
                this.RaiseAndSetIfChanged(ref this.currentlevel, value);
                // CurrentLevelText is computed from CurrentLevel, so its change has to be raised
                // by hand here.
                this.RaisePropertyChanged(nameof(CurrentLevelText));
            }
        }

        /// <summary>
        /// The current level named as a level at that address is by default ("Level 128").
        /// </summary>
        public string CurrentLevelText => IxneNor.CBus.Core.CBusConstants.GetFormattedLevelName(this.applicationaddress, this.CurrentLevel);
    }
}
