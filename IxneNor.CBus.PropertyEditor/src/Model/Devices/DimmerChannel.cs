namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Services;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;

    /// <summary>
    /// Property-grid node for one dimmer channel. The expandable converter lets the grid open the
    /// Advanced section as a nested row.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DimmerChannel : BaseChannel
    {
        public DimmerChannel(IPropertyEditorObject parentPEObject, int chNumber, IObservable<Network> networkObservable, IObservable<Application> applicationobservable, INetworkService nsvc = null, IDialogService dsvc = null, ISchedulerService sdlsvc = null)
            : base(parentPEObject, chNumber, networkObservable, applicationobservable, nsvc, dsvc, sdlsvc)
        {
            // This registers the two dimming-level keys before any load. The ppattributes filter
            // in InitialiseFromAttributes keeps only registered names, so without it the Advanced
            // section would never see the levels.
            InitializePpAttributes();
            // ChannelNumber is zero-based here, so channel 0 is shown with the suffix 1, with no
            // space after the resource text.
            DisplayName = $"{PropertyEditor.Channel}{this.ChannelNumber + 1}";
            // BaseDimmerServices takes the scheduler first and then the network and dialog
            // services, which differs from this constructor's parameter order.
            advanced = new DimmerChannelAdvanced(parentPEObject, chNumber, new BaseDimmerChannelAdvancedSection.BaseDimmerServices(sdlsvc, nsvc, dsvc));
        }

        public override void InitializePpAttributes()
        {
            base.InitializePpAttributes();
            // These keys are not used at this level. They are listed so the filtered dictionary
            // handed to Advanced still carries them.
            channelPpAttributesName.Add("MinDimmingLevel");
            channelPpAttributesName.Add("MaxDimmingLevel");
        }

        private DimmerChannelAdvanced advanced;

        [Display(Name = "DimmerChannelAdvanced", Description = "DimmerChannelAdvanced" , ResourceType = typeof(PropertyEditor), Order = 4)]
        [Browsable(true)]
        public DimmerChannelAdvanced Advanced
        {
            get
            {
                return this.advanced;
            }
        }
        /// <summary>
        /// Initializes the attributes.
        /// </summary>
        /// <param name="isInitializing">The is initializing.</param>
        /// <param name="isCancel">The is cancel.</param>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var dbAttributes = this.GetOidEntryFromDbAttribute(attributes);
            var customAttributes = new Dictionary<string, string>();
            // Only keys in channelPpAttributesName reach the base and Advanced. ppattributes must
            // not be null, or Where throws ArgumentNullException.
            var ppAttributes = new Dictionary<string, string>(ppattributes.Where(d => channelPpAttributesName.Contains(d.Key)));
            // The Advanced section always receives an empty DALI map, and both levels always
            // receive an empty custom map.
            IDictionary<int, IDictionary<string, string>> setDaliOverideAttributes = new Dictionary<int, IDictionary<string, string>>();
            base.InitialiseFromAttributes(dbAttributes, ppAttributes, customAttributes, daliattributes, isInitializing, isCancel);
            // The flags are set again after the base load so they hold while Advanced loads. The
            // finally block clears them even if Advanced throws.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;

            try
            {
                this.Advanced.InitialiseFromAttributes(dbAttributes, ppAttributes, customAttributes, setDaliOverideAttributes, isInitializing, isCancel);
            }
            finally
            {
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);

            this.Advanced.SerialiseAllAttributes(out var advancedOidAttributes, out var advancedPpAttributes, out var advancedCustomAttributes, out var advancedDaliPriorityAttribues);
            
            // Advanced values only overwrite keys already produced by the base serialisation. A
            // key or AttribueDetail missing from the base output is dropped, not added.
            foreach (var eachAtt in advancedOidAttributes)
            {
                if (dbattributes.ContainsKey(eachAtt.Key))
                {
                    foreach (var ids in eachAtt.Value)
                    {
                        if (dbattributes[eachAtt.Key].ContainsKey(ids.Key))
                        {
                            dbattributes[eachAtt.Key][ids.Key] = ids.Value;
                        }
                    }
                }
            }

            // The same rule applies here: only pp keys already present are overwritten.
            foreach (var eachAtt in advancedPpAttributes)
            {
                if (ppattributes.ContainsKey(eachAtt.Key))
                    ppattributes[eachAtt.Key] = eachAtt.Value;
            }
        }

        /// <summary>
        /// The overridden method for help to enable the disable any particular property at initial stage.
        /// Now at this level initial requirement will be none.
        /// we have it here if required at any stage.
        /// </summary>
        /// <param name="propertyname">The property name.</param>
        /// <returns>return true/false</returns>
        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                // The Advanced node is always enabled, never read-only and never has a drop-down.
                // Every other name falls through to the base.
                case "Advanced":
                    return true;
                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        /// <summary>
        /// The overridden method for help to set the readonly any particular property at initial stage.
        /// Always take account of base class GetPropertyEnabled method while you have to set it.
        /// as the case might be when some value also change from base class 
        /// and if you do not call the base class in the default case value from base class will never take effect.
        /// Now at this level initial requirement will be none.
        /// we have it here if required at any stage.
        /// </summary>
        /// <param name="propertyname">The property name.</param>
        /// <returns>
        /// return true/false.
        /// </returns>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case "Advanced":
                    return false;
                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        /// <summary>
        /// The overridden method for settiong the drop down for property at initial stage.
        /// Always take account of base class GetPropertyEnabled method while you have to set it.
        /// as the case might be when some value also change from base class 
        /// and if you do not call the base class in the default case value from base class will never take effect. 
        /// if it will return true then Property Framework will call back the method GetStandardValuesForProperty
        /// to load the drop down .
        /// Now at this level initial requirement will be none.
        /// we have it here if required at any stage.
        /// </summary>
        /// <param name="propertyname">The property name.</param>
        /// <returns>return true/false</returns>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                case "Advanced":
                    return false;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <summary>
        /// The overridden method which gets the standard values for drop down e.g. for
        /// Network Unit in Basic Section. 
        /// Now at this level initial requirement will be none.
        /// we have it here if required at any stage.
        /// </summary>
        /// <param name="propertyname">The name of the property.</param>
        /// <returns>return the ienumerable list of standard values to populate the drop down.</returns>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }


    }
}
