/*
 * Row model for an existing test group on a network application. The address comes from the
 * supplied Group. The DTT is read from the group's "DTT" custom property. The name follows the
 * live group through nested cache watches and is read-only. After construction, each DTT change is
 * sent through the UpdateDTT command to the network service.
 */
using DynamicData;
using FluentValidation;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class TestGroupRowModel : BaseTestGroupRowModel
    {
        private readonly int networkaddress;

        private readonly int applicationaddress;

        private readonly ISchedulerService schedulerservice;

        private readonly INetworkService networkservice;

        private readonly IProjectService projectservice;

        private readonly ObservableAsPropertyHelper<string> namepropertyhelper;

        private int dtt = 240;

        public TestGroupRowModel()
        { }

        public TestGroupRowModel(int networkaddr, int applicationaddr, Group group, ISchedulerService schedulersvc, IProjectService projectsvc, INetworkService networksvc)
        {
            networkaddress = networkaddr;
            applicationaddress = applicationaddr;
            schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            this.networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            this.projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>();
            Address = group.Address;

            // Lookup returns an optional value, so a group without a DTT property falls back to
            // 240.
            var networkdttOptional = group.CustomProperties.ObservableCustomPropertiesCache.Lookup("DTT");

            if (networkdttOptional.HasValue==true)
            {
                // Only an integer within 90–1440 is kept. For example, "300" gives 300, while
                // "2000" or "abc" gives 240.
                var dtt = DataHelper.StringToNullableInt(networkdttOptional.Value.Value);
                if((dtt != null) && (dtt >= 90 && dtt <=1440))
                {
                    this.DTT = (int)dtt;
                }
                else
                {
                    this.DTT = 240;
                }  
            }
            else
            {
                this.DTT = 240;
            }
                
            

            // This observable is useful for watching for the Group being edited. Don't dispose it.
            var groupobservable =
                networkservice.ObservableNetworksCache.WatchValue(networkaddress)
                              .Select(n => n.ObservableApplicationsCache.WatchValue(applicationaddress)
                              .Select(a => a.ObservableGroupsCache.WatchValue(group.Address)).Switch()).Switch();

            // The two Switch calls re-point the watch when the network or application entry is
            // replaced, so Name keeps tracking the group at this address.
            namepropertyhelper = groupobservable.Select(g => g.Name).ToProperty(this, o => o.Name);
            

            UpdateDTT = ReactiveCommand.CreateFromTask<int>(UpdateDTTAsync);
            // Skip(1) drops the value WhenAnyValue emits at subscription, so the DTT loaded in the
            // constructor is not written back. Only later changes invoke UpdateDTT.
            this.WhenAnyValue(x => x.DTT)
            .ObserveOn(schedulerservice.Dispatcher)
            .Skip(1)
            .InvokeCommand(UpdateDTT);

        }

        // This prevents editing of TestGroupRowModel items in the WPF view.
        // The commission embedded catalog allows names to be edited which means we must allow the PropertyEditor to edit them.
        public override bool IsEditable
        {
            get { return false; }
        }

        public override string Name
        {
            get => namepropertyhelper.Value;
            // The setter is a no-op, because the name always comes from the group observable.
            set
            { }
        }

        public override int DTT
        {
            get => dtt;
            set => this.RaiseAndSetIfChanged(ref dtt, value);
        }



        /// <summary>
        /// Update the DTT setting recorded in the .cbz file (will only have an affect on live networks)
        /// </summary>
        public ReactiveCommand<int, System.Reactive.Unit> UpdateDTT
        {
            get; set;
        }

        /// <summary>
        /// Writes the DTT for the group at this row's Address on this network.
        /// </summary>
        public async Task UpdateDTTAsync(int newDTT)
        {
            await this.networkservice.SetTestGroupDTTAsync(networkaddress, Address, newDTT);
        }
    }
}
