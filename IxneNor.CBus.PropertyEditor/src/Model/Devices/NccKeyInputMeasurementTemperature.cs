/*
 * Models a device's temperature-measurement subsection as a property-editor object with two
 * integer settings, each chosen from a fixed list of standard values. The constructor fills both
 * lists once. InitialiseFromAttributes passes a filtered copy of the pp attributes to the base
 * class and then reads the two values from it; SerialiseAllAttributes writes them back as
 * hexadecimal strings after the base class has filled the output dictionaries. Modification is
 * reported on the parent device, not on this object.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    public class NccKeyInputMeasurementTemperature : BasePropertyEditorObject
    {
        #region private attributes

        /// <summary>
        /// Owning object; SetIsModified raises IsModified on it, so it must be non-null even though
        /// the constructor does not check it.
        /// </summary>
        private readonly BasePropertyEditorObject parentDevice;
        /// <summary>
        /// Standard values for TemperatureBroadcastInterval. They are filled once in the
        /// constructor and returned as the same instance by GetStandardValuesForProperty.
        /// </summary>
        private readonly DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> broadcastIntervals = new DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair>();
        /// <summary>
        /// Standard values for TemperatureBroadcastOnChangeThreshold, with 256 entries covering
        /// stored values 0 to 255.
        /// </summary>
        private readonly DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> temperatureBroadcastOnChangeThresholds = new DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair>();
        private int temperatureBroadcastInterval;
        private int temperatureBroadcastOnChangeThreshold;

        /// <summary>
        /// The pp attribute keys this subsection owns. They are used to filter the incoming
        /// dictionary before it reaches the base class.
        /// </summary>
        private readonly List<string> subsectionPpAttributesName;

        #endregion private attributes

        public NccKeyInputMeasurementTemperature(BasePropertyEditorObject parentPEObject)
        {
            parentDevice = parentPEObject;
            // These keys must match the property names and the keys read and written in
            // InitialiseFromAttributes and SerialiseAllAttributes.
            subsectionPpAttributesName = ["TemperatureBroadcastInterval", "TemperatureBroadcastOnChangeThreshold"];

            InitializeStandardValues();
        }

        #region public attribute properties

        [Display(Name = "Measurement_BroadcastInterval", Description = "Measurement_BroadcastInterval", GroupName = "Measurement_TemperatureNestedInMeasurement", ResourceType = (typeof(PropertyEditor)), Order = 5)]
        [Browsable(true)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int TemperatureBroadcastInterval
        {
            get => temperatureBroadcastInterval;
            set => this.SetPropertyIfChanged(ref temperatureBroadcastInterval, value);
        }

        [Display(Name = "Measurement_BroadcastOnChangeThreshold", Description = "Measurement_BroadcastOnChangeThreshold", GroupName = "Measurement_TemperatureNestedInMeasurement", ResourceType = (typeof(PropertyEditor)), Order = 5)]
        [Browsable(true)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int TemperatureBroadcastOnChangeThreshold
        {
            get => temperatureBroadcastOnChangeThreshold;
            set => this.SetPropertyIfChanged(ref temperatureBroadcastOnChangeThreshold, value);
        }

        #endregion


        #region Methods

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // The db attributes are narrowed by GetOidEntryFromDbAttribute before being handed to
            // the base class.
            IDictionary<AttribueDetail, IDictionary<string, string>> oidEntryFromDbAttribute = GetOidEntryFromDbAttribute(attributes);

            // Keeps only this subsection's two keys. For example, a dictionary holding
            // TemperatureBroadcastInterval plus unrelated keys becomes a one-entry copy.
            var filteredPpAttributes = new Dictionary<string, string>(ppattributes.Where(d => subsectionPpAttributesName.Contains(d.Key)));

            base.InitialiseFromAttributes(oidEntryFromDbAttribute, filteredPpAttributes, customattributes, daliattributes, isInitializing, isCancel);

            // The flags are set only after the base call. The finally block clears both to false
            // whatever the arguments were.
            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try
            {
                if (ppattributes != null)
                {
                    // The key is tested on ppattributes but read from filteredPpAttributes. This
                    // works because each tested key is in the filter list, so it is present in
                    // both dictionaries.
                    if (ppattributes.ContainsKey("TemperatureBroadcastInterval"))
                    {
                        // The second argument 16 pairs with the ConvertToHexaDecimal call in
                        // SerialiseAllAttributes, so a value read here is written back in the same
                        // textual form.
                        TemperatureBroadcastInterval = DataHelper.ConvertToInteger(filteredPpAttributes["TemperatureBroadcastInterval"], 16);
                    }
                    if (ppattributes.ContainsKey("TemperatureBroadcastOnChangeThreshold"))
                    {
                        TemperatureBroadcastOnChangeThreshold = DataHelper.ConvertToInteger(filteredPpAttributes["TemperatureBroadcastOnChangeThreshold"], 16);
                    }
                }
            }
            finally
            {
                // Runs even if a conversion throws, so the object never stays marked as
                // initialising or cancelling.
                IsInitialising = false;
                IsCancel = false;
            }
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);
            // Overwrites any entry the base call produced under the same key. A later
            // serialisation therefore always carries the current property values.
            ppattributes["TemperatureBroadcastInterval"] = DataHelper.ConvertToHexaDecimal(TemperatureBroadcastInterval);
            ppattributes["TemperatureBroadcastOnChangeThreshold"] = DataHelper.ConvertToHexaDecimal(TemperatureBroadcastOnChangeThreshold);
        }


        /// <summary>
        /// Returning true makes both settings offer a fixed list of choices. Any other name is
        /// deferred to the base class.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {

                case "TemperatureBroadcastInterval":
                case "TemperatureBroadcastOnChangeThreshold":
                    return true;
            }
            return base.GetPropertyHasStandardValues(propertyname);
        }

        /// <summary>
        /// Returns the field collections themselves, so every caller sees the same instances that
        /// InitializeStandardValues filled.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case "TemperatureBroadcastInterval":
                    return broadcastIntervals;
                case "TemperatureBroadcastOnChangeThreshold":
                    return temperatureBroadcastOnChangeThresholds;
            }
            return base.GetStandardValuesForProperty(propertyname);
        }
        #endregion

        /// <summary>
        /// Returns an empty string, so any text display of this object shows nothing.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Raises IsModified on the parent device instead of this object, so changes in this
        /// subsection show up as changes of the device.
        /// </summary>
        protected override void SetIsModified()
        {
            parentDevice.RaisePropertyChanged(nameof(IsModified));
        }

        // Initialize the standard values for the properties.
        private void InitializeStandardValues()
        {

            // BroadcastInterval list initialisation
            UpdateBroadcastIntervals();

            // TemperatureBroadcastOnChangeThreshold list initialisation
            UpdateTemperatureBroadcastOnChangeInterval();
        }

        /// <summary>
        /// Clear comes first, so calling this again rebuilds the list instead of appending
        /// duplicates.
        /// </summary>
        private void UpdateBroadcastIntervals()
        {
            broadcastIntervals.Clear();
            // Stored value 0 means no periodic broadcast.
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = PropertyEditor.DoNotBroadcast });
            // Stored values count 10-second steps, as the labels show. For example, 6 is 60 secs,
            // 12 is 2 mins (120 s), 30 is 5 mins, and 240 is 40 mins (2400 s).
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "10 " + PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "20 " + PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = "30 " + PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = "40 " + PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 5, DisplayValue = "50 " + PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 6, DisplayValue = "60 " + PropertyEditor.secs });
            // Values between those listed, such as 7, 8 or 10, have no entry, so only these 15
            // choices are offered.
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 9, DisplayValue = "90 " + PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 12, DisplayValue = "2 " + PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 30, DisplayValue = "5 " + PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 60, DisplayValue = "10 " + PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 90, DisplayValue = "15 " + PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 120, DisplayValue = "20 " + PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 180, DisplayValue = "30 " + PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 240, DisplayValue = "40 " + PropertyEditor.mins });
        }

        private void UpdateTemperatureBroadcastOnChangeInterval()
        {
            // Clear comes first, so repeated calls do not duplicate entries.
            temperatureBroadcastOnChangeThresholds.Clear();
            // Stored value 0 disables broadcasting on change.
            temperatureBroadcastOnChangeThresholds.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = PropertyEditor.Disabled });

            // Each step is a tenth of a degree. For example, i = 25 gives "2.5 ℃", and the last
            // entry, i = 255, gives "25.5 ℃".
            for (int i = 1; i <= 255; i++)
            {
                // The "N1" format follows the current culture, so the decimal separator in the
                // label can vary. The stored SelectedValue stays the integer i.
                temperatureBroadcastOnChangeThresholds.Add(new KeyValueSelectionPair { SelectedValue = i, DisplayValue = (i * 0.1).ToString("N1") + " ℃" });
            }
        }

    }
}
