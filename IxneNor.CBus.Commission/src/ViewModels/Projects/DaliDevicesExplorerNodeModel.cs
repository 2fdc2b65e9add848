/*
 * Groups the DALI lines of one network under a node that stays hidden until at least one line
 * exists. Live DALI networks that have this node's network address become
 * DaliLineExplorerNodeModel children, kept sorted by name in Items. Each change in the child count
 * recomputes visibility.
 */
using DynamicData.Binding;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    public class DaliDevicesExplorerNodeModel : BaseExplorerNodeModel
    {
        public DaliDevicesExplorerNodeModel(BaseExplorerNodeModel parent, int networkaddress, ISchedulerService schedulerservice, INetworkService networkservice,ILiveNetworkService liveNetworkService) : base(parent, schedulerservice)
        {
            Icon = DaliDeviceIcon;
            Name = Explorer.Explorer_DaliDevices;
            NetworkAddress = networkaddress;

            // these are showed only if there are some dali gateway & lines
            Items = new ObservableCollectionExtended<BaseExplorerNodeModel>();
            IsVisible = false;
            // When no live service is given, the null-conditional leaves Items empty. Each new
            // line node applies the tree's stored filter as it arrives; this works before binding
            // because the node's Parent is already set to this node.
            liveNetworkService?.LiveDaliNetworks.Connect()
                .Filter(x => x.NetworkAddress == networkaddress)
                    .Transform(daligateway => (BaseExplorerNodeModel)new DaliLineExplorerNodeModel(this, daligateway, schedulerservice, networkservice, liveNetworkService))
                    .ObserveOn(schedulerservice.Dispatcher)
                    .ForEachChange(app => app.Current.ApplyCurrentFilter())
                    .SortBy(x => x.Name)
                    .Bind(Items)
                    .Subscribe();

            Items.ToObservableChangeSet()
                .CountChanged()
                .Subscribe(_ => UpdateBaseNodeVisibility());
        }

        private void UpdateBaseNodeVisibility()
        {
            IsVisible = Items.Count > 0;
        }
        public int NetworkAddress { get; }

        /// <summary>
        /// The base call makes this node visible, so visibility is recomputed to hide it again when
        /// it has no lines.
        /// </summary>
        public override void ClearFilter()
        {
            base.ClearFilter();
            UpdateBaseNodeVisibility();

        }
    }
}
