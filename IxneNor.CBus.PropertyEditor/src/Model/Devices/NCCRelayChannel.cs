/*
 * Represents one relay output of the sixteen-channel unit, adding an advanced settings object and
 * channel-specific attribute names to the shared channel base class. The constructor derives two
 * page attribute names from the channel number. InitialiseFromAttributes uses them to pass the
 * base class only this channel's page entries, together with the database entries picked out by
 * GetOidEntryFromDbAttribute.
 */
using IxneNor.CBus.Services;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Interfaces;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NCCRelayChannel : BaseNCCChannel
    {
        #region Properties     
        /// <summary>
        /// Index supplied by the parent unit, 0 to 15, and embedded in this channel's attribute
        /// names.
        /// </summary>
        private int channelNumber;
        /// <summary>
        /// Attribute name used to save application index
        /// </summary>
        private string attributeApplicationIndex;

        /// <summary>
        /// Attribute name used to save group address
        /// </summary>
        private string attributeGroup;

        /// <summary>
        /// Holds exactly the two names built in InitializeDimmerAttributes. Page entries under any
        /// other key are filtered out on load.
        /// </summary>
        List<string> channelSectionPpAttributesName;

        /// <summary>
        /// Created once per channel in the constructor and exposed read-only through Advanced.
        /// </summary>
        private NCCAdvance advanced;

        private CbusObservableApplicationGroup groups;
        #endregion

        /// <summary>
        /// Relay channel <paramref name="channelNumber"/> of a relay unit.
        /// </summary>
        public NCCRelayChannel(IPropertyEditorObject parentPEObject, int channelNumber, int networkAddress, IObservable<DynamicData.IChangeSet<CbusObservableApplication>> applications, INetworkService nsvc, ISchedulerService schsvc)
            : base(parentPEObject, channelNumber, networkAddress, applications, nsvc, schsvc)
        {
            // channelNumber must be stored and the list created before InitializeDimmerAttributes
            // runs, because that method reads the number and appends to the list.
            this.channelNumber = channelNumber;
            this.groups = this.Group;
            this.channelSectionPpAttributesName = new List<string>();
            this.advanced = new NCCAdvance();
            this.InitializeDimmerAttributes();
        }

        /// <summary>
        /// Getter only, so the grid edits the nested settings without replacing the object.
        /// </summary>
        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.Advanced), Description = nameof(Language.PropertyEditor.Advanced), ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        public NCCAdvance Advanced { get => advanced; }

        /// <summary>
        /// Advanced is always enabled, whatever the base class decides for it.
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            return base.GetPropertyEnabled(propertyname) ||
                    propertyname == nameof(Advanced);
        }

        #region Initialise and Page Serialise

        /// <summary>
        /// Example: for channel 3 only ChannelPropChannel3AppIndexForGroupAddress and
        /// ChannelPropChannel3GroupAddress pass the filter. The base class therefore never sees
        /// other channels' entries or the unit-wide Application entry.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string,string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var relayattributes = GetOidEntryFromDbAttribute(attributes);

            // The filtered copy is a new dictionary, so the caller's ppattributes is left
            // unchanged.
            Dictionary<string, string> relaysectionppattributes = new Dictionary<string, string>(ppattributes.Where(d => channelSectionPpAttributesName.Contains(d.Key)));
            //Process attributes from the section and let the base class handle them along with controller specific
            base.InitialiseFromAttributes(relayattributes, relaysectionppattributes, customattributes, daliattributes, isInitializing, isCancel);

            // The flags are raised only after the base load, and they are always cleared in
            // finally.
            IsInitialising = isInitializing;
            IsCancel = isCancel;
            try
            {
                if (ppattributes != null)
                {
                }
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // Adds nothing to the base output. The parent unit merges the result into its own
            // dictionaries.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);
        }

        #endregion

        /// <summary>
        /// Advanced reports standard values, in addition to whatever the base class lists.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyName)
        {
            return base.GetPropertyHasStandardValues(propertyName) ||
                propertyName == nameof(Advanced);
        }
        /// <summary>
        /// Builds the two names once per channel. Example: channel 0 gives
        /// ChannelPropChannel0AppIndexForGroupAddress and ChannelPropChannel0GroupAddress.
        /// </summary>
        private void InitializeDimmerAttributes()
        {
            attributeApplicationIndex = $"ChannelPropChannel{channelNumber}AppIndexForGroupAddress";
            attributeGroup = $"ChannelPropChannel{channelNumber}GroupAddress";

            channelSectionPpAttributesName.AddRange(new string[] { attributeApplicationIndex, attributeGroup });
        }

        /// <summary>
        /// Convert from the hexadecimal string used by C-Bus to an integer.
        /// </summary>
        /// <param name="value">Input string e.g. 0x06</param>
        /// <returns>int (e.g. 6 in above case)</returns>
        private int HexaDecimalToInt32(string value)
        {
            return Convert.ToInt32(value, 16);
        }

        /// <summary>
        /// Converts an integer value to a hexadecimal string used by C-Bus.
        /// </summary>
        /// <param name="value">Integer to convert</param>
        /// <returns>Converted value of form 0x06</returns>
        private string IntToHexaDeciaml(int value)
        {
            var hexidecimal = $"{value:X}".ToLower();
            return $"0x{hexidecimal}" ?? "";
        }

        private int ConvertBitsToInt(string value)
        {
            string[] split = value.Split(Constants.CHAR_SPACE);

            int b0 = Convert.ToInt32(split[Constants.INT_0]);
            int b1 = Convert.ToInt32(split[Constants.INT_1]);

            if (b0.Equals(Constants.INT_0) && b1.Equals(Constants.INT_0))
                return Constants.INT_0;
            else if (b0.Equals(Constants.INT_1) && b1.Equals(Constants.INT_0))
                return Constants.INT_1;
            else if (b0.Equals(Constants.INT_0) && b1.Equals(Constants.INT_1))
                return Constants.INT_2;
            else if (b0.Equals(Constants.INT_1) && b1.Equals(Constants.INT_1))
                return Constants.INT_3;

            return Constants.INT_0;
        }

        private string ConvertIntToBits(int value)
        {
            if (value.Equals(Constants.INT_0))
                return $"{Constants.INT_0}{Constants.CHAR_SPACE}{Constants.INT_0}";
            else if (value.Equals(Constants.INT_1))
                return $"{Constants.INT_1}{Constants.CHAR_SPACE}{Constants.INT_0}";
            else if (value.Equals(Constants.INT_2))
                return $"{Constants.INT_0}{Constants.CHAR_SPACE}{Constants.INT_1}";
            else if (value.Equals(Constants.INT_3))
                return $"{Constants.INT_1}{Constants.CHAR_SPACE}{Constants.INT_1}";

            return $"{Constants.INT_0}{Constants.CHAR_SPACE}{Constants.INT_0}";
        }

        /// <summary>
        /// Empty text keeps collapsed channel rows free of a type-name summary.
        /// </summary>
        public override string ToString() => string.Empty;
    }
}
