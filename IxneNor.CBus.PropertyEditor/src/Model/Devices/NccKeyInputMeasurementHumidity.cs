/*
 * Exposes a key input device's humidity measurement settings, the broadcast interval and the
 * broadcast-on-change threshold, as two integer properties edited through combo boxes. The
 * constructor fills the fixed choice lists once. GetPropertyHasStandardValues and
 * GetStandardValuesForProperty then hand those lists to the editor by property name. Loading
 * passes only the two humidity attribute names to the base class and converts each value that is
 * present from its stored text. Saving writes both values back through the hexadecimal converter,
 * and changes are reported to the parent object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Editors;
using ActiproPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Nested under a parent property editor object, which receives this object's modification
    /// notices.
    /// </summary>
    public class NccKeyInputMeasurementHumidity : BasePropertyEditorObject
    {
        #region Fields

        private readonly BasePropertyEditorObject parentDevice;

        /// <summary>
        /// Holds a SelectedValue from broadcastIntervals, such as 3 for 30 seconds; it is 0 before
        /// loading.
        /// </summary>
        private int humidityBroadcastInterval;
        /// <summary>
        /// Threshold in tenths of a percent, with 0 meaning disabled.
        /// </summary>
        private int humidityBroadcastOnChangeThreshold;

        /// <summary>
        /// Readonly, so the same collection instance is kept; it is cleared and refilled rather
        /// than replaced.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> broadcastIntervals = new ObservableCollectionExtended<KeyValueSelectionPair>();

        private readonly ObservableCollectionExtended<KeyValueSelectionPair> humidityBroadcastOnChangeThresholds = new ObservableCollectionExtended<KeyValueSelectionPair>();
        /// <summary>
        /// Names of the attributes this subsection takes from the shared dictionary.
        /// </summary>
        private readonly List<string> subsectionPpAttributesName;
        
        #endregion

        #region Ctor

        public NccKeyInputMeasurementHumidity(BasePropertyEditorObject parentPEObject)
        {
            parentDevice = parentPEObject;
            subsectionPpAttributesName = new List<string> {"HumidityBroadcastInterval", "HumidityBroadcastOnChangeThreshold"};
            // Runs in the constructor so the lists exist before the grid asks for standard values.
            InitializeStandardValues();
        }

        #endregion

        #region Humidity

        [Browsable(true)]
        [Display(Name = "Measurement_BroadcastInterval", Description = "Measurement_BroadcastInterval", GroupName = "Measurement_HumidityNestedInMeasurement", ResourceType = typeof(Language.PropertyEditor), Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
        public int HumidityBroadcastInterval
        {
            get => humidityBroadcastInterval;

            set
            {
                this.SetPropertyIfChanged(ref humidityBroadcastInterval, value);
            }
        }

        [Browsable(true)]
        [Display(Name = "Measurement_BroadcastOnChangeThreshold", Description = "Measurement_BroadcastOnChangeThreshold", GroupName = "Measurement_HumidityNestedInMeasurement", ResourceType = typeof(Language.PropertyEditor), Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
        public int HumidityBroadcastOnChangeThreshold
        {
            get => humidityBroadcastOnChangeThreshold;
            set
            {
                this.SetPropertyIfChanged(ref humidityBroadcastOnChangeThreshold, value);
            }
        }
        #endregion

        #region Overrides of BasePropertyEditorObject

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var dbAttributes = GetOidEntryFromDbAttribute(attributes);

            // Every listed name present in ppattributes is copied here, so the ContainsKey checks
            // below guarantee that the lookups into this filtered copy succeed.
            var ppSectionAttributes =
                new Dictionary<string, string>(ppattributes.Where(d => subsectionPpAttributesName.Contains(d.Key)));

            base.InitialiseFromAttributes(dbAttributes, ppSectionAttributes, customattributes, daliattributes,
                isInitializing, isCancel);

            // Set after the base call and reset in finally, even when a conversion throws.
            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try
            {
                if (ppattributes != null)
                {
                    if (ppattributes.ContainsKey("HumidityBroadcastInterval"))
                    {
                        // Parsed with radix argument 16 to mirror ConvertToHexaDecimal on save.
                        HumidityBroadcastInterval = DataHelper.ConvertToInteger(ppSectionAttributes["HumidityBroadcastInterval"], 16);
                    }

                    if (ppattributes.ContainsKey("HumidityBroadcastOnChangeThreshold"))
                    {
                        HumidityBroadcastOnChangeThreshold = DataHelper.ConvertToInteger(ppSectionAttributes["HumidityBroadcastOnChangeThreshold"], 16);
                    }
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
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);
            // Writes both values whether or not they were loaded, so defaults of 0 are saved too.
            ppattributes["HumidityBroadcastInterval"] = DataHelper.ConvertToHexaDecimal(HumidityBroadcastInterval);
            ppattributes["HumidityBroadcastOnChangeThreshold"] = DataHelper.ConvertToHexaDecimal(HumidityBroadcastOnChangeThreshold);
        }

        /// <summary>
        /// True for the two humidity properties so the grid offers their lists; other names go to
        /// the base class.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(HumidityBroadcastInterval):
                case nameof(HumidityBroadcastOnChangeThreshold):
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <summary>
        /// Returns the collections themselves, not copies.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(HumidityBroadcastInterval):
                    return broadcastIntervals;
                case nameof(HumidityBroadcastOnChangeThreshold):
                    return humidityBroadcastOnChangeThresholds;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <summary>
        /// Returns an empty string, so this object shows no text wherever it is displayed through
        /// ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        #endregion

        #region Overrides of BasePropertyEditorObject

        /// <summary>
        /// Forwards the change as IsModified on the parent.
        /// </summary>
        protected override void SetIsModified()
        {
            parentDevice.RaisePropertyChanged("IsModified");
        }

        #endregion

        #region Standard Values

        private void InitializeStandardValues()
        {
            UpdateBroadcastIntervals();
            UpdateHumidityBroadcastOnChangeInterval();

        }

        /// <summary>
        /// Each SelectedValue counts 10-second units, as the labels show: 9 is 90 seconds, 12 is 2
        /// minutes, and 30 is 300 seconds, or 5 minutes. Values between the listed ones are not
        /// offered.
        /// </summary>
        private void UpdateBroadcastIntervals()
        {
            broadcastIntervals.Clear();
            // Zero turns interval broadcasting off.
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = Language.PropertyEditor.DoNotBroadcast });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "10 " + Language.PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "20 " + Language.PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = "30 " + Language.PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = "40 " + Language.PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 5, DisplayValue = "50 " + Language.PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 6, DisplayValue = "60 " + Language.PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 9, DisplayValue = "90 " + Language.PropertyEditor.secs });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 12, DisplayValue = "2 " + Language.PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 30, DisplayValue = "5 " + Language.PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 60, DisplayValue = "10 " + Language.PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 90, DisplayValue = "15 " + Language.PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 120, DisplayValue = "20 " + Language.PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 180, DisplayValue = "30 " + Language.PropertyEditor.mins });
            broadcastIntervals.Add(new KeyValueSelectionPair { SelectedValue = 240, DisplayValue = "40 " + Language.PropertyEditor.mins });
        }

        /// <summary>
        /// Threshold choices: 0 disables, then 1 to 255 in steps of 0.1 percent.
        /// </summary>
        private void UpdateHumidityBroadcastOnChangeInterval()
        {
            humidityBroadcastOnChangeThresholds.Clear();
            humidityBroadcastOnChangeThresholds.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = Language.PropertyEditor.Disabled });
            // The label is the value times 0.1 with one decimal, so 25 reads "2.5 %" and 255 reads
            // "25.5 %"; the decimal separator follows the current culture.
            for (var i = 1; i <= 255; i++)
                humidityBroadcastOnChangeThresholds.Add(new KeyValueSelectionPair
                    { SelectedValue = i, DisplayValue = (i * 0.1).ToString("N1") + " %" });
        }
        #endregion
    }
}
