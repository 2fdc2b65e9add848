/*
 * Base view model for nodes of a project explorer tree. Each node keeps its parent, an optional
 * child collection and observable visibility, expansion and selection flags, plus display text and
 * icon properties that subclasses fill. Filtering starts at the node it is called on and walks
 * down through its children, hiding nodes that do not match while forcing every ancestor of a
 * match to be visible and expanded. Only a root node stores the predicate, so nodes added later
 * can find it by walking up through Parent and apply it to themselves.
 */
using System;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    public abstract class BaseExplorerNodeModel : BaseViewModel
    {
        #region constants

        /// <summary>
        /// Icon keys returned through Icon; several names share one key, such as CBusDeviceIcon and
        /// DaliDeviceIcon, or LightingIcon and AppIconLighting.
        /// </summary>
        public const string ApplicationLogIcon = "page";
        public const string ApplicationIcon = "segment_packaging";
        public const string CBusDeviceIcon = "device_custom";
        public const string DaliDeviceIcon = "device_custom";
        public const string EnableControlIcon = "electricity_switch";
        public const string LightingIcon = "lighting";
        public const string NetworkIcon = "connection_ethernet";
        public const string ProjectIcon = "project";
        public const string TriggerControlIcon = "gesture_pointing";

        public const string AppIconAirconditioning = "airconditioning";

        public const string AppIconAlarmClock = "alarm_clock";

        public const string AppIconDoorOpen = "door_open";

        public const string AppIconOnOffStandby = "onoff_standby";

        public const string AppIconReportBug = "report_bug";

        public const string AppIconAirconditionerHotHeating = "airconditioner_hot_heating";

        public const string AppIconBuildingSprinkler = "building_sprinkler";

        public const string AppIconLighting = "lighting";
        public const string AppIconNonPreIntegrated = "non_pre_integrated";

        public const string AppIconActionRuler = "action_ruler";

        public const string AppIconMedia = "media";

        public const string AppIconMediaLive = "media_live";

        public const string AppIconBuildingSwimmingpool = "building_swimmingpool";

        public const string AppIconSecurity = "security";

        public const string AppIconPhone = "phone";

        public const string AppIconTimerProgrammable = "timer_programmable";

        #endregion

        /// <summary>
        /// Scheduler passed in by the creator; subclasses use its Dispatcher with ObserveOn to
        /// deliver observable updates.
        /// </summary>
        protected readonly ISchedulerService schedulerservice;

        private readonly BaseExplorerNodeModel parent;
        private bool isnodeselected;

        /// <summary>
        /// Set only on the root by Filter(predicate) and cleared by ClearFilter; ApplyCurrentFilter
        /// finds it by walking up from descendants.
        /// </summary>
        private Predicate<BaseExplorerNodeModel> CurrentFilter;
        private bool isvisible = true;
        private bool isexpanded = false;

        /// <summary>
        /// Stays Unconfigured unless a subclass sets or overrides it.
        /// </summary>
        public virtual NetworkInterfaceState NetworkState { get; protected set; } = NetworkInterfaceState.Unconfigured;

        /// <summary>
        /// parent is null for a root node; Filter relies on that to tell the root apart, and
        /// ApplyCurrentFilter to end its upward walk.
        /// </summary>
        public BaseExplorerNodeModel(BaseExplorerNodeModel parent, ISchedulerService schedulersvc)
        {
            this.parent = parent;
            schedulerservice = schedulersvc;
        }

        public virtual string Name { get; protected set; }
        public virtual string Extra { get; protected set; }

        public virtual string ToolTip { get; protected set; }
        public virtual string Icon { get; protected set; }
        public virtual string NetworkSupplyStatusIcon { get; protected set; }

        public virtual string NetworkSupplyTooltipMessage { get; protected set; }

        public virtual bool CanAdd { get; protected set; }
        public virtual bool CanDelete { get; protected set; }

        public virtual string Label => Name;

        public BaseExplorerNodeModel Parent => parent;

        /// <summary>
        /// When a new node is inserted or deleted within, the filter is not applied and must be refreshed manually.<br/>
        /// This can be done by calling <see cref="ApplyCurrentFilter"></see> on a new node after register the <b>CollectionChanged</b> event on the <b>Items</b> - <see cref="ObservableCollectionExtended{T}"></see> collection.<br/>
        /// This is useful when many nodes are created asynchronously and applying a filter on them on every CollectionChange would be a performance drain
        /// </summary>
        public ObservableCollectionExtended<BaseExplorerNodeModel> Items { get; protected set; }

        public bool IsVisible
        {
            get => isvisible;
            set => this.RaiseAndSetIfChanged(ref isvisible, value);
        }

        public virtual bool IsNodeExpanded
        {
            get => isexpanded;
            set
            {
                this.RaiseAndSetIfChanged(ref isexpanded, value);
            }
        }

        public virtual bool IsNodeSelected
        {
            get => isnodeselected;
            set
            {
                this.RaiseAndSetIfChanged(ref isnodeselected, value);
            }
        }

        /// <summary>
        /// Null, empty or whitespace text clears filtering on this subtree and reports a match.
        /// Otherwise the test is a case-insensitive substring search, so "lig" matches a node named
        /// "Lighting", and nodes with a blank Name always pass.
        /// </summary>
        public bool Filter(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                // clear filter
                ClearFilter();
                return true;
            }
            else
            {
                Predicate<BaseExplorerNodeModel> filterFunction = explorernode => string.IsNullOrWhiteSpace(filter) || string.IsNullOrWhiteSpace(explorernode?.Name) || explorernode.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
                return Filter(filterFunction);
            }
        }

        /// <summary>
        /// Returns whether this node itself matches; a match found only among its descendants is
        /// not reflected in the result.
        /// </summary>
        public bool Filter(Predicate<BaseExplorerNodeModel> predicate)
        {
            bool isroot = Parent == null;

            if (isroot)
            {
                CurrentFilter = predicate;
            }

            // this node passed the filter
            bool isfound = predicate(this);

            // always show root nodes, hide others if filter doesn't match
            IsVisible = isroot || isfound;

            // This node's visibility is set before its children are visited, so a child that
            // matches later can turn it back on. In the reverse order, a parent that does not
            // match would hide a matching child after the child had been shown.
            if (isfound)
            {
                // expand parent node
                for (BaseExplorerNodeModel node = Parent; node != null; node = node.Parent)
                {
                    // Ancestors are shown and expanded even when their own test failed, so the
                    // matching node stays reachable in the tree.
                    node.IsVisible = true;
                    node.IsNodeExpanded = true;
                }
            }

            // A node with no children collapses and ends the walk here.
            if (Items == null || Items.Count == 0)
            {
                IsNodeExpanded = false;
                return isfound;
            }

            foreach (BaseExplorerNodeModel item in Items)
            {
                item.Filter(predicate);
            }

            return isfound;
        }

        /// <summary>
        /// Walks up from this node to the nearest node holding a stored filter, normally the root,
        /// then runs that filter over this node's subtree only. If no node up the chain holds a
        /// filter, nothing happens.
        /// </summary>
        public void ApplyCurrentFilter()
        {
            BaseExplorerNodeModel node = this;
            while (node is not null && node.CurrentFilter is null)
            {
                node = node.Parent;
            }

            if (node?.CurrentFilter is not null)
                Filter(node.CurrentFilter);
        }

        /// <summary>
        /// Clears the stored filter and makes every node in this subtree visible; expansion is left
        /// as the last filter set it. Subclasses override this to restore their own visibility
        /// rules afterwards.
        /// </summary>
        public virtual void ClearFilter()
        {
            CurrentFilter = null;
            IsVisible = true;
            if (Items != null)
            {
                foreach (BaseExplorerNodeModel item in Items)
                {
                    item.ClearFilter();
                }
            }
        }
    }
}
