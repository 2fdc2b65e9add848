/*
 * Holds four C-Bus voltage thresholds, as warning and critical set/clear pairs, for a device's
 * advanced error-reporting section, and shows each one as a combo box in a property grid. Values
 * arrive through InitialiseFromAttributes, which reads them from the pp attribute dictionary as
 * hexadecimal text. SerialiseAllAttributes writes them back the same way. Each pair is kept
 * consistent two ways. GetStandardValuesForProperty offers only set values below the clear value,
 * and the reactive subscriptions made in the constructor move the partner value when either side
 * is disabled (255) or re-enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;
using System.Text.Json.Serialization;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// ExpandableObjectConverter lets the grid show this object as a nested, expandable row under
    /// its parent device.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ErrorReportingCommonAdvanced : BasePropertyEditorObject
    {
        /// <summary>
        /// Receives IsModified notifications in SetIsModified. It is null when the constructor
        /// argument is not a BasePropertyEditorObject.
        /// </summary>
        protected BasePropertyEditorObject parentDevice;
        /// <summary>
        /// Each option list holds a Disabled entry with value 255, followed by whole-volt entries.
        /// These lists are filled once and then only filtered when queried.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> cbusVoltageWarningSetThresholdList = new ObservableCollectionExtended<KeyValueSelectionPair>();
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> cbusVoltageWarningClearThresholdList = new ObservableCollectionExtended<KeyValueSelectionPair>();
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> cbusVoltageCriticalSetThresholdList = new ObservableCollectionExtended<KeyValueSelectionPair>();
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> cbusVoltageCriticalClearThresholdList = new ObservableCollectionExtended<KeyValueSelectionPair>();
        /// <summary>
        /// Names the pp attributes this section owns. InitialiseFromAttributes uses it so that only
        /// these keys reach the base initialisation.
        /// </summary>
        protected List<string> errorReportingAdvancedSectionPpAttributesNames = new List<string>();        

        /// <summary>
        /// The lists are filled before the subscriptions are created. The first WhenAnyValue
        /// emission then runs while every threshold is still 0, and it changes nothing because none
        /// of them equals 255.
        /// </summary>
        public ErrorReportingCommonAdvanced(IPropertyEditorObject propertyEditorObject)
        {
            this.parentDevice = propertyEditorObject as BasePropertyEditorObject;
            this.errorReportingAdvancedSectionPpAttributesNames.AddRange(new[] { "CBusVoltWarningSetThreshold",
                                                                         "CBusVoltWarningClearThreshold",
                                                                         "CBusVoltCriticalSetThreshold",
                                                                         "CBusVoltCriticalClearThreshold" });
            this.InitializeStandardValuesForProperties();
            this.OnPropertiesValueChanged();
        }

        private int cbusvoltagewarningsetthreshold;
        [Browsable(true)]
        [Display(Name = "CbusVoltageWarningSetThreshold", Description = "CbusVoltageWarningSetThreshold",
           ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Info(typeof(Language.PropertyEditor), nameof(Language.PropertyEditor.CbusVoltageWarningSetThresholdTooltipMessage))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int CbusVoltageWarningSetThreshold
        {
            get { return cbusvoltagewarningsetthreshold; }
            // After a change, PropertyChanged is raised for the partner clear threshold, so the
            // grid re-queries its filtered option list, which depends on this value.
            set
            {
                this.SetPropertyIfChanged(ref cbusvoltagewarningsetthreshold, value);
                this.RaisePropertyChanged(nameof(this.CbusVoltageWarningClearThreshold));
            }
        }

        private int cbusvoltagewarningclearthreshold;
        [Browsable(true)]
        [Display(Name = "CbusVoltageWarningClearThreshold", Description = "CbusVoltageWarningClearThreshold",
           ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        [Info(typeof(Language.PropertyEditor), nameof(Language.PropertyEditor.CbusVoltageWarningClearThresholdTooltipMessage))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int CbusVoltageWarningClearThreshold
        {
            get { return cbusvoltagewarningclearthreshold; }
            // PropertyChanged is raised for the partner set threshold because the set options are
            // filtered against this value.
            set
            {
                this.SetPropertyIfChanged(ref cbusvoltagewarningclearthreshold, value);
                this.RaisePropertyChanged(nameof(this.CbusVoltageWarningSetThreshold));
            }
        }

        private int cbusvoltagecriticalsetthreshold;
        [Browsable(true)]
        [Display(Name = "CbusVoltageCriticalSetThreshold", Description = "CbusVoltageCriticalSetThreshold",
           ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Info(typeof(Language.PropertyEditor), nameof(Language.PropertyEditor.CbusVoltageCriticalSetThresholdTooltipMessage))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int CbusVoltageCriticalSetThreshold
        {
            get { return cbusvoltagecriticalsetthreshold; }
            // Mirrors the warning pair: the critical clear options depend on this value, so the
            // grid is told to refresh them.
            set
            {
                this.SetPropertyIfChanged(ref cbusvoltagecriticalsetthreshold, value);
                this.RaisePropertyChanged(nameof(this.CbusVoltageCriticalClearThreshold));
            }
        }

        private int cbusvoltagecriticalclearthreshold;
        [Browsable(true)]
        [Display(Name = "CbusVoltageCriticalClearThreshold", Description = "CbusVoltageCriticalClearThreshold",
           ResourceType = typeof(Language.PropertyEditor), Order = 4)]
        [Info(typeof(Language.PropertyEditor), nameof(Language.PropertyEditor.CbusVoltageCriticalClearThresholdTooltipMessage))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int CbusVoltageCriticalClearThreshold
        {
            get { return cbusvoltagecriticalclearthreshold; }
            // Notifies the critical set threshold, whose options are limited to values below this
            // one.
            set
            {
                this.SetPropertyIfChanged(ref cbusvoltagecriticalclearthreshold, value);
                this.RaisePropertyChanged(nameof(this.CbusVoltageCriticalSetThreshold));
            }
        }

        /// <summary>
        /// The four keys must exist in ppattributes, because they are read with the indexer and not
        /// with TryGetValue. Whatever the conversion throws propagates out, after the finally block
        /// has cleared the flags.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
                                                      IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes,
                                                      IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            IDictionary<AttribueDetail, IDictionary<string, string>> dbAttributes = GetOidEntryFromDbAttribute(attributes);
            // Only this section's four pp attributes are handed to the base, so it never sees the
            // parent device's other keys.
            var errorReportingAdvancedSectionPpAttributes = new Dictionary<string, string>(ppattributes.Where(d => this.errorReportingAdvancedSectionPpAttributesNames.Contains(d.Key)));
            base.InitialiseFromAttributes(dbAttributes, errorReportingAdvancedSectionPpAttributes, customattributes, daliattributes, isInitializing, isCancel);
            // The flags are set after the base call and stay true while the four properties are
            // assigned below.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;

            try
            {
                // Order matters because each assignment fires the subscriptions. For example, if
                // warning clear is currently 255 and the stored set is 0x16 (22), the clear value
                // is first pushed to 23 and then overwritten by the stored clear. If the stored
                // set is 0xFF but the stored clear is 0x18 (24), the clear subscription then moves
                // the set value to 23.
                this.CbusVoltageWarningSetThreshold =
                    DataHelper.ConvertToInteger(ppattributes["CBusVoltWarningSetThreshold"], 16);
                this.CbusVoltageWarningClearThreshold =
                    DataHelper.ConvertToInteger(ppattributes["CBusVoltWarningClearThreshold"], 16);
                this.CbusVoltageCriticalSetThreshold =
                    DataHelper.ConvertToInteger(ppattributes["CBusVoltCriticalSetThreshold"], 16);
                this.CbusVoltageCriticalClearThreshold =
                    DataHelper.ConvertToInteger(ppattributes["CBusVoltCriticalClearThreshold"], 16);
                // Re-raised after all four values are loaded, so the clear editors refresh their
                // filtered lists against the final set values.
                this.RaisePropertyChanged(nameof(this.CbusVoltageWarningClearThreshold));
                this.RaisePropertyChanged(nameof(this.CbusVoltageCriticalClearThreshold));
            }
            finally
            {
                // Runs even when a key is missing or a conversion fails, so the object never stays
                // marked as initialising or cancelling.
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }

        /// <summary>
        /// The base fills all four dictionaries first. The four threshold keys are then added or
        /// overwritten as hexadecimal text, matching the radix 16 used when reading.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
                                                    out IDictionary<string, string> ppattributes,
                                                    out IDictionary<string, string> customattributes,
                                                    out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);
            ppattributes["CBusVoltWarningSetThreshold"] = DataHelper.ConvertToHexaDecimal(this.CbusVoltageWarningSetThreshold);
            ppattributes["CBusVoltWarningClearThreshold"] = DataHelper.ConvertToHexaDecimal(this.CbusVoltageWarningClearThreshold);
            ppattributes["CBusVoltCriticalSetThreshold"] = DataHelper.ConvertToHexaDecimal(this.CbusVoltageCriticalSetThreshold);
            ppattributes["CBusVoltCriticalClearThreshold"] = DataHelper.ConvertToHexaDecimal(this.CbusVoltageCriticalClearThreshold);
        }

        /// <summary>
        /// Only returns true if the property name has standard values defined
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            // Claims standard values for all four thresholds, so the grid's combo box editor asks
            // GetStandardValuesForProperty for their options.
            switch (propertyname)
            {
                case (nameof(this.CbusVoltageWarningSetThreshold)):
                case (nameof(this.CbusVoltageWarningClearThreshold)):
                case (nameof(this.CbusVoltageCriticalSetThreshold)):
                case (nameof(this.CbusVoltageCriticalClearThreshold)):
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <summary>
        /// Returns the standard values for the Property name specified
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            // Each clear threshold is meant to lie above its set threshold. This method enforces
            // that only through the options it offers, not in the setters.
            switch (propertyname)
            {
                case nameof(this.CbusVoltageWarningSetThreshold):
                    // Disabled (255) is always offered. Otherwise only values below the current
                    // clear threshold appear. With clear at 24 the choices are Disabled, 20, 21,
                    // 22 and 23. With clear at 255 all entries pass, since every volt value is
                    // below 255.
                    return this.cbusVoltageWarningSetThresholdList.Where(item => item.SelectedValue == 255 || item.SelectedValue < this.CbusVoltageWarningClearThreshold);
                case nameof(this.CbusVoltageWarningClearThreshold):
                    // While the set threshold is disabled, every clear option is offered.
                    // Otherwise only values above it appear. With set at 22 that leaves 23 to 26
                    // plus Disabled, because 255 is also greater than 22.
                    return this.CbusVoltageWarningSetThreshold == 255
                           ? (IEnumerable<object>)this.cbusVoltageWarningClearThresholdList
                           : this.cbusVoltageWarningClearThresholdList.Where(item => item.SelectedValue > this.CbusVoltageWarningSetThreshold);
                case nameof(this.CbusVoltageCriticalSetThreshold):
                    // Same rule as the warning set list. With critical clear at 19 the choices are
                    // Disabled, 17 and 18.
                    return this.cbusVoltageCriticalSetThresholdList.Where(item => item.SelectedValue == 255 || item.SelectedValue < this.CbusVoltageCriticalClearThreshold);
                case nameof(this.CbusVoltageCriticalClearThreshold):
                    return this.CbusVoltageCriticalSetThreshold == 255
                           ? (IEnumerable<object>)this.cbusVoltageCriticalClearThresholdList
                           : this.cbusVoltageCriticalClearThresholdList.Where(item => item.SelectedValue > this.CbusVoltageCriticalSetThreshold);
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <summary>
        /// Returning an empty string gives the collapsed expandable row no summary text in the
        /// grid.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// IsModified is raised on the parent device instead of on this object, so the parent's
        /// modified state reflects edits made here.
        /// </summary>
        protected override void SetIsModified()
        {
            this.parentDevice.RaisePropertyChanged(nameof(this.IsModified));
        }

        /// <summary>
        /// Each clear list is its set list shifted up by one volt (warning 20–25 versus 21–26,
        /// critical 17–20 versus 18–21). So the set+1 and clear−1 adjustments in
        /// OnPropertiesValueChanged always land on an existing entry.
        /// </summary>
        private void InitializeStandardValuesForProperties()
        {
            // 255 is the sentinel for Disabled throughout this class. The filters and
            // subscriptions test for it explicitly.
            this.cbusVoltageWarningSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 255, DisplayValue = Language.PropertyEditor.Disabled });
            this.cbusVoltageWarningSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 20, DisplayValue = $"{20} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 21, DisplayValue = $"{21} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 22, DisplayValue = $"{22} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 23, DisplayValue = $"{23} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 24, DisplayValue = $"{24} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 25, DisplayValue = $"{25} {Language.PropertyEditor.Volts}" });

            this.cbusVoltageWarningClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 255, DisplayValue = Language.PropertyEditor.Disabled });
            this.cbusVoltageWarningClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 21, DisplayValue = $"{21} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 22, DisplayValue = $"{22} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 23, DisplayValue = $"{23} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 24, DisplayValue = $"{24} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 25, DisplayValue = $"{25} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageWarningClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 26, DisplayValue = $"{26} {Language.PropertyEditor.Volts}" });

            this.cbusVoltageCriticalSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 255, DisplayValue = Language.PropertyEditor.Disabled });
            this.cbusVoltageCriticalSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 17, DisplayValue = $"{17} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageCriticalSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 18, DisplayValue = $"{18} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageCriticalSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 19, DisplayValue = $"{19} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageCriticalSetThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 20, DisplayValue = $"{20} {Language.PropertyEditor.Volts}" });

            this.cbusVoltageCriticalClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 255, DisplayValue = Language.PropertyEditor.Disabled });
            this.cbusVoltageCriticalClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 18, DisplayValue = $"{18} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageCriticalClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 19, DisplayValue = $"{19} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageCriticalClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 20, DisplayValue = $"{20} {Language.PropertyEditor.Volts}" });
            this.cbusVoltageCriticalClearThresholdList.Add(new KeyValueSelectionPair { SelectedValue = 21, DisplayValue = $"{21} {Language.PropertyEditor.Volts}" });
        }

        /// <summary>
        /// WhenAnyValue emits the current value on subscription and then on each change. Changes
        /// caused inside one handler re-enter the partner's handler. For example, setting warning
        /// set to 255 forces clear to 255, and the clear handler then assigns 255 back to set,
        /// which already holds it.
        /// </summary>
        private void OnPropertiesValueChanged()
        {
            // Disabling the set threshold disables the clear threshold too. Re-enabling it while
            // clear is disabled puts clear one volt above. For example, choosing 22 with clear at
            // 255 makes clear 23, and the clear handler then leaves set alone because it is no
            // longer 255.
            this.WhenAnyValue(x => x.CbusVoltageWarningSetThreshold).Subscribe((val) =>
                                                                               {
                                                                                   if (val == 255)
                                                                                       this.CbusVoltageWarningClearThreshold = 255;
                                                                                   else if (this.CbusVoltageWarningClearThreshold == 255)
                                                                                       this.CbusVoltageWarningClearThreshold = val + 1;
                                                                               });

            // Disabling the clear threshold disables set as well. Picking a clear value while set
            // is disabled puts set one volt below, so choosing 24 makes set 23.
            this.WhenAnyValue(x => x.CbusVoltageWarningClearThreshold).Subscribe((val) =>
                                                                                 {
                                                                                     if (val == 255)
                                                                                         this.CbusVoltageWarningSetThreshold = 255;
                                                                                     else if (this.CbusVoltageWarningSetThreshold == 255)
                                                                                         this.CbusVoltageWarningSetThreshold = val - 1;
                                                                                 });

            // Same linkage as the warning pair. Choosing critical set 20 while clear is disabled
            // gives clear 21, the top entry of the critical clear list.
            this.WhenAnyValue(x => x.CbusVoltageCriticalSetThreshold).Subscribe((val) =>
                                                                                {
                                                                                    if (val == 255)
                                                                                        this.CbusVoltageCriticalClearThreshold = 255;
                                                                                    else if (this.CbusVoltageCriticalClearThreshold == 255)
                                                                                        this.CbusVoltageCriticalClearThreshold = val + 1;
                                                                                });

            // Critical clear drives critical set the same way. Choosing 18 while set is disabled
            // gives set 17, the lowest critical set entry.
            this.WhenAnyValue(x => x.CbusVoltageCriticalClearThreshold).Subscribe((val) =>
                                                                                  {
                                                                                      if (val == 255)
                                                                                          this.CbusVoltageCriticalSetThreshold = 255;
                                                                                      else if (this.CbusVoltageCriticalSetThreshold == 255)
                                                                                          this.CbusVoltageCriticalSetThreshold = val - 1;
                                                                                  });
        }
    }
}
