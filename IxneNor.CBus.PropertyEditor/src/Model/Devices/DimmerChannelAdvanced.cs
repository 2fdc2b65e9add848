namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;

    /// <summary>
    /// Advanced settings for one dimmer channel, shown nested under DimmerChannel.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DimmerChannelAdvanced : BaseDimmerChannelAdvancedSection
    {
        public DimmerChannelAdvanced(IPropertyEditorObject parentPEObject, int chNumber, BaseDimmerChannelAdvancedSection.BaseDimmerServices svc) : base(parentPEObject, chNumber, svc)
        {
            InitializePpAttributes();
        }
        public override void InitializePpAttributes()
        {
            base.InitializePpAttributes();
        }
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var dbAttributes = this.GetOidEntryFromDbAttribute(attributes);

            // The base only sees keys in advancedPpAttributesName. The level reads below use the
            // unfiltered ppattributes, so they work whether or not those names are listed.
            var ppAttributes = new Dictionary<string, string>(ppattributes.Where(d => advancedPpAttributesName.Contains(d.Key)));
            
            // Custom attributes are passed as null to the base.
            base.InitialiseFromAttributes(dbAttributes, ppAttributes, null, daliattributes, isInitializing, isCancel);
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;

            try
            {
                if (ppattributes != null)
                {
                    if (ppattributes.ContainsKey("MaxDimmingLevel"))
                        this.MaxLevelPercent = DataHelper.LevelToPercentage(DataHelper.ConvertToInteger(ppattributes["MaxDimmingLevel"], 16));

                    if (ppattributes.ContainsKey("MinDimmingLevel"))
                        this.MinLevelPercent = DataHelper.LevelToPercentage(DataHelper.ConvertToInteger(ppattributes["MinDimmingLevel"], 16));

                }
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
            // A level is written back only if its key was present when loaded, so a device record
            // without that key never gains one.
            if (ppattributes != null && this.InitialPpAttributes != null)
            {
                if (this.InitialPpAttributes.ContainsKey("MaxDimmingLevel"))
                {
                    // Percent is converted back to a level and then to hex text, the reverse of
                    // the load path.
                    ppattributes["MaxDimmingLevel"] = DataHelper.ConvertToHexaDecimal(DataHelper.PercentageToLevel(this.MaxLevelPercent));
                }

                if (this.InitialPpAttributes.ContainsKey("MinDimmingLevel"))
                {
                    ppattributes["MinDimmingLevel"] = DataHelper.ConvertToHexaDecimal(DataHelper.PercentageToLevel(this.MinLevelPercent));
                }
            }

        }

        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                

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
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
               
                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <summary>
        /// Empty text keeps the collapsed Advanced row blank in the grid.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
