/*
 * Models one output channel of a device in the property grid. It holds the channel's group, name
 * and location, reports which of them can be edited, and carries the group address to and from the
 * pp attribute dictionary. The constructor takes any null service from Splat's locator, turns the
 * network observable into NetworkAddress, and builds a CbusObservableGroup with the same services.
 * InitialiseFromAttributes reads "GroupAddress" into Group.SelectedGroupAddress, and
 * SerialiseAllAttributes writes it back only when the initial pp attributes held that key.
 * Modification is reported to the parent device rather than to the channel.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using ReactiveUI;
    using Splat;
    using global::IxneNor.CBus.Core;
    using global::IxneNor.CBus.Language;
    using global::IxneNor.CBus.Models;
    using global::IxneNor.CBus.PropertyEditor.Editors;
    using global::IxneNor.CBus.PropertyEditor.Model;
    using global::IxneNor.CBus.PropertyEditor.Model.CBus;
    using global::IxneNor.CBus.Services;

    public class BaseChannel : BasePropertyEditorObject, IOutputDeviceEssentials
    {
        /// <summary>
        /// The group selector for this channel, created in the constructor; attribute loading and
        /// saving go through its SelectedGroupAddress.
        /// </summary>
        private CbusObservableGroup group;
        private string channelName;
        private string channelLocation;
        private INetworkService networkService;
        /// <summary>
        /// Holds the latest address taken from the network observable; ToProperty raises change
        /// notifications for NetworkAddress each time a new Network is pushed.
        /// </summary>
        private ObservableAsPropertyHelper<int> networkpropertyhelper;
         /// <summary>
         /// Set with an as cast, so it is null when the parent passed in is not a
         /// BasePropertyEditorObject; SetIsModified dereferences it.
         /// </summary>
         protected BasePropertyEditorObject parentDevice;

        private IDialogService dialogService;
        private ISchedulerService schedulerService;
        [Browsable(false)]
        internal int ChannelNumber { get; }

        public BaseChannel(
            IPropertyEditorObject parentPEObject,
            int chNumber,
            IObservable<Network> networkObservable,
            IObservable<Application> applicationobservable,
            INetworkService nsvc,
            IDialogService dsvc,
            ISchedulerService sdlsvc)
        {
         
            this.parentDevice = parentPEObject as BasePropertyEditorObject;
            // A service passed as null is resolved from Splat's Locator, so callers may pass null
            // for any of the three.
            this.networkService = nsvc ?? Splat.Locator.Current.GetService<INetworkService>();
            this.dialogService = dsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            this.schedulerService = sdlsvc ?? Splat.Locator.Current.GetService<ISchedulerService>();

            this.ChannelNumber = chNumber;
            // The subscription is made here, so NetworkAddress follows the observable from
            // construction on.
            this.networkpropertyhelper =
                        networkObservable.Select(_ => _.Address).ToProperty(this, x => x.NetworkAddress);

            // The group is sorted by name ascending and shares the channel's scheduler, network
            // and dialog services; the third argument is passed as null.
            this.group = new CbusObservableGroup(
                                      networkObservable, applicationobservable, null,
                                      new CbusObservableGroup.GroupConfig { Sort = CbusObservableGroup.GroupConfig.SortNameAsc },
                                      new BaseGroupVM.GroupServices(this.schedulerService, this.networkService, this.dialogService));
            this.group.BindIsModifiedTo(this);
        }
        /// <summary>
        /// Filled by InitializePpAttributes; as a field initializer it already exists before the
        /// constructor body runs.
        /// </summary>
        protected List<string> channelPpAttributesName = new List<string>();

        [Browsable(true)]
        [Display(Name = "Group",
           Description = "Group",
           ResourceType = typeof(Language.PropertyEditor),
           Order = 1)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableGroup Group
        {
            get { return this.group; }
            set { this.SetPropertyIfChanged(ref this.group, value); }
        }
        [Browsable(true)]
        [Display(Name = "ChannelName",
        Description = "ChannelName",
        ResourceType = typeof(Language.PropertyEditor),
        Order = 2)]
        public string ChannelName
        {
            get { return this.channelName; }
            set { this.SetPropertyIfChanged(ref this.channelName, value); }
        }

        [Browsable(true)]
        [Display(Name = "ChannelLocation",
       Description = "ChannelLocation",
       ResourceType = typeof(Language.PropertyEditor),
       Order = 3)]
        public string ChannelLocation
        {
            get { return this.channelLocation; }
            set { this.SetPropertyIfChanged(ref this.channelLocation, value); }
        }
            /// <summary>
            /// Each call appends again, so calling it twice lists "GroupAddress" twice; overrides
            /// that add their own names need to call this to keep it.
            /// </summary>
            public virtual void InitializePpAttributes()
                {
            this.channelPpAttributesName.Add("GroupAddress");
                }


        /// <summary>
        /// Initializes from attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="ppattributes">The pp attributes.</param>
        /// <param name="customAttributes">The device custom attributes.</param>  
        /// <param name="daliattributes">The DALI attributes.</param>
        /// <param name="isInitializing">Specify whether its a initialize or a refresh attribute call</param>
        /// <param name="isCancel">Specify whether the attributes are reintialized by the cancel command or something else</param> 
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            IDictionary<string, string> ppattributes,
            IDictionary<string, string> customAttributes,
            IDictionary<int, IDictionary<string, string>> daliattributes,
             bool isInitializing = true,
              bool isCancel = false)
        {
            // The base call runs first with the same flags; the flags are set again here and
            // cleared in finally, so both are false on exit even if the conversion below throws.
            base.InitialiseFromAttributes(attributes, ppattributes, customAttributes, daliattributes, isInitializing,
                isCancel);

            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;

            try
            {         
                // pp attributes
                if (ppattributes != null)
                {
                    // A null dictionary or a missing key leaves the current group selection
                    // unchanged.
                    if (ppattributes.ContainsKey("GroupAddress"))
                    {
                        // The stored text is converted by DataHelper.ConvertToInteger with the
                        // argument 16, matching the ConvertToHexaDecimal call used when saving.
                        this.Group.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes["GroupAddress"], 16);
                    }                    
                }
            }
            finally
            {
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }

        /// <summary>
        /// Serialises all attributes.
        /// </summary>
        /// <param name="dbattributes">The attributes.</param>
        /// <param name="ppattributes">The pp attributes.</param>  
        /// <param name="customattributes">The custom attributes.</param>
        /// <param name="daliattributes">The DALI attributes.</param>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes,
                                                    out IDictionary<string, string> ppattributes,
                                                    out IDictionary<string, string> customattributes,
                                                    out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base fills the out dictionaries; only "GroupAddress" is added or overwritten
            // here.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);

            // A channel loaded without "GroupAddress" in its initial pp attributes never gains
            // that key on save, even if a group was chosen.
            if (ppattributes != null && this.InitialPpAttributes != null)
            {
                    if (this.InitialPpAttributes.ContainsKey("GroupAddress"))
                    {
                        ppattributes["GroupAddress"] = DataHelper.ConvertToHexaDecimal(this.Group.SelectedGroupAddress);
                    }
                }
        }

        /// <summary>
        /// Only Group is enabled; ChannelName, ChannelLocation and any other name give false.
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                case "Group":
                    return true;
                case "ChannelName":
                case "ChannelLocation":
                    return false;   
                default:
                    return false;
            }
        }

        /// <summary>
        /// The inverse of GetPropertyEnabled: Group is the only writable property and every other
        /// name is read-only.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case "Group":
                    return false;
                case "ChannelName":
                case "ChannelLocation":
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Every name, listed or not, gives false.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                case "ChannelName":
                case "ChannelLocation":
                    return false;                    
                default:
                    return false;
            }
        }

        /// <summary>
        /// Anything that shows this object as text gets an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the default value for the IsExpanded property.
        /// </summary>
        /// <returns>true if the object should be expanded by default in the grid.</returns>
        protected override bool GetDefaultIsExpaned()
        {
            return true;
        }

        /// <summary>
        ///  Informs an attached UI tool that the model has changed
        /// </summary>
        protected override void SetIsModified()
        {
            // The notification goes to the parent device, so the channel's own IsModified is never
            // raised from here.
            this.parentDevice.RaisePropertyChanged("IsModified");
        }

        public void OnGroupSourceUpdated()
        {
            this.RaisePropertyChanged("Group");
            this.RaisePropertyChanged("Group");
        }

        /// <summary>
        /// A channel has one application: the one its group belongs to.
        /// </summary>
        public int GetApplication(string propertyname) => this.Group.ApplicationAddress;
    }
}
