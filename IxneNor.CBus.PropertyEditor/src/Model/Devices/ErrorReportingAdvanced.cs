/*
 * Adds four threshold settings to the common advanced error-reporting model: a set and a clear
 * level for the C-Bus power supply warning, and a set and a clear level for unit over-temperature.
 * Each value is loaded from, and saved back to, the pp attribute dictionary as a hexadecimal
 * string. Each setting is edited with a combo box whose choices come from a fixed list built once
 * in the constructor. That list is filtered live against the paired threshold, so a set level
 * always stays above its clear level. Reactive subscriptions keep each pair in step, so disabling
 * one side with 255 disables the other, and enabling one side gives the other an adjacent value.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using DynamicData.Binding;
using LanguagePropertyEditor = IxneNor.CBus.Language.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System.Reactive.Linq;

    using IxneNor.CBus.Core;
    using IxneNor.CBus.PropertyEditor.Editors;

    /// <summary>
    /// The expandable converter lets a property grid show this object as a node whose threshold
    /// properties can be expanded and edited.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ErrorReportingAdvanced : ErrorReportingCommonAdvanced
    {
        /// <summary>
        /// Raw threshold values as stored in the pp attributes; 255 means disabled for both pairs,
        /// and all four fields start at 0 until attributes are loaded.
        /// </summary>
        private int cbuspowersupplywarningsetthreshold;
        private int cbuspowersupplywarningclearthreshold;
        private int _unitOverTemperatureSetThreshold;
        private int _unitOverTemperatureClearThreshold;

        /// <summary>
        /// Full option lists, built once in InitializeStandardValuesForProperties and never changed
        /// afterwards; GetStandardValuesForProperty returns filtered views of them.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> cbusPowerSupplyWarningSetThresholdList = new ();
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> cbusPowerSupplyWarningClearThresholdList = new ();
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> _unitOverTemperatureSetThresholdList = new ();
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> _unitOverTemperatureClearThresholdList = new ();

        /// <summary>
        /// Disabled marker for the over-temperature pair; the power supply pair compares against
        /// the literal 255 instead.
        /// </summary>
        private readonly int _disabledLevel = 255;

        public ErrorReportingAdvanced(IPropertyEditorObject propertyEditorObject)
            : base(propertyEditorObject)
        {
            // Registers the four pp attribute keys this class adds to the advanced section, next
            // to the names the base class already lists.
            this.errorReportingAdvancedSectionPpAttributesNames.AddRange(new[]
            {
               "PowerSupplyWarningSetThreshold" ,
               "PowerSupplyWarningClearThreshold" ,
               "UnitOverTempSetThreshold" ,
               "UnitOverTempClearThreshold"
            });

            // The lists must be filled before OnPropertiesValueChanged subscribes, because
            // WhenAnyValue reports the current values at once and the grid may then query standard
            // values.
            this.InitializeStandardValuesForProperties();

            this.OnPropertiesValueChanged();
        }


        [Browsable(true)]
        [Display(Name = "CbusPowerSupplyWarningSetThreshold", Description = "CbusPowerSupplyWarningSetThreshold", ResourceType = typeof(LanguagePropertyEditor), Order = 5)]
        [IxneNor.CBus.PropertyEditor.Editors.Info(typeof(LanguagePropertyEditor), "CbusPowerSupplyWarningSetThresholdTooltipMessage")]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int CbusPowerSupplyWarningSetThreshold
        {
            get => this.cbuspowersupplywarningsetthreshold;
            set
            {
                // After storing the value, a change is also raised for the clear threshold,
                // because its list of allowed values is filtered against this set level and must
                // be refreshed.
                this.SetPropertyIfChanged(ref this.cbuspowersupplywarningsetthreshold, value);
                this.RaisePropertyChanged(nameof(this.CbusPowerSupplyWarningClearThreshold));
            }
        }

        [Browsable(true)]
        [Display(Name = "CbusPowerSupplyWarningClearThreshold", Description = "CbusPowerSupplyWarningClearThreshold", ResourceType = typeof(LanguagePropertyEditor), Order = 6)]
        [IxneNor.CBus.PropertyEditor.Editors.Info(typeof(LanguagePropertyEditor), "CbusPowerSupplyWarningClearThresholdTooltipMessage")]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int CbusPowerSupplyWarningClearThreshold
        {
            get => this.cbuspowersupplywarningclearthreshold;
            set
            {
                // Raises a change for the set threshold too, because the set list is filtered to
                // values above this clear level.
                this.SetPropertyIfChanged(ref this.cbuspowersupplywarningclearthreshold, value);
                this.RaisePropertyChanged(nameof(this.CbusPowerSupplyWarningSetThreshold));
            }
        }

        [Browsable(true)]
        [Display(Name = "UnitOverTemperatureSetThreshold", Description = "UnitOverTemperatureSetThreshold", ResourceType = typeof(LanguagePropertyEditor), Order = 7)]
        [IxneNor.CBus.PropertyEditor.Editors.Info(typeof(LanguagePropertyEditor), "UnitOverTemperatureSetThresholdTooltipMessage")]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int UnitOverTemperatureSetThreshold
        {
            get => this._unitOverTemperatureSetThreshold;
            set
            {
                // Also notifies the clear threshold, whose offered values must stay below this set
                // level.
                this.SetPropertyIfChanged(ref this._unitOverTemperatureSetThreshold, value);
                this.RaisePropertyChanged(nameof(this.UnitOverTemperatureClearThreshold));
            }
        }

        [Browsable(true)]
        [Display(Name = "UnitOverTemperatureClearThreshold", Description = "UnitOverTemperatureClearThreshold", ResourceType = typeof(LanguagePropertyEditor), Order = 8)]
        [IxneNor.CBus.PropertyEditor.Editors.Info(typeof(LanguagePropertyEditor), "UnitOverTemperatureClearThresholdTooltipMessage")]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int UnitOverTemperatureClearThreshold
        {
            get => this._unitOverTemperatureClearThreshold;
            set
            {
                // Notifies the set threshold so that its list is filtered again against the new
                // clear level.
                this.SetPropertyIfChanged(ref this._unitOverTemperatureClearThreshold, value);
                this.RaisePropertyChanged(nameof(this.UnitOverTemperatureSetThreshold));
            }
        }


        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // Common Attributes
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            // The flags stay raised while the four values are assigned and are cleared in the
            // finally block, even if a key is missing or a value fails to convert.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;
            try
            {
                // Advanced Attributes
                this.CbusPowerSupplyWarningSetThreshold = DataHelper.ConvertToInteger(ppattributes["PowerSupplyWarningSetThreshold"], 16);
                this.CbusPowerSupplyWarningClearThreshold = DataHelper.ConvertToInteger(ppattributes["PowerSupplyWarningClearThreshold"], 16);
                this.RaisePropertyChanged(nameof(this.CbusPowerSupplyWarningClearThreshold));
                // Same order as the power supply pair: the set level first, then the stored clear
                // level, which overrides any value the set-level subscription derived.
                this.UnitOverTemperatureSetThreshold = DataHelper.ConvertToInteger(ppattributes["UnitOverTempSetThreshold"], 16);
                this.UnitOverTemperatureClearThreshold = DataHelper.ConvertToInteger(ppattributes["UnitOverTempClearThreshold"], 16);
            }
            finally
            {
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }


        /// <summary>
        /// The base call creates and fills the dictionaries; only afterwards are the four advanced
        /// keys written into the pp dictionary.
        /// </summary>
        public override void SerialiseAllAttributes(
            out IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            out IDictionary<string, string> ppattributes,
            out IDictionary<string, string> customattributes,
            out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // Common Attributes
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            /*** Advanced Attributes ***/
            ppattributes["PowerSupplyWarningSetThreshold"] = DataHelper.ConvertToHexaDecimal(this.CbusPowerSupplyWarningSetThreshold);
            // Each value is written back as hexadecimal, the form InitialiseFromAttributes reads
            // with base 16.
            ppattributes["PowerSupplyWarningClearThreshold"] = DataHelper.ConvertToHexaDecimal(this.CbusPowerSupplyWarningClearThreshold);
            ppattributes["UnitOverTempSetThreshold"] = DataHelper.ConvertToHexaDecimal(this.UnitOverTemperatureSetThreshold);
            ppattributes["UnitOverTempClearThreshold"] = DataHelper.ConvertToHexaDecimal(this.UnitOverTemperatureClearThreshold);
        }

        /// <summary>
        /// All four thresholds report fixed choice lists, so the grid shows them as combo boxes;
        /// any other name is answered by the base class.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            return propertyname switch
            {
                nameof(this.CbusPowerSupplyWarningSetThreshold) => true,
                nameof(this.CbusPowerSupplyWarningClearThreshold) => true,
                nameof(this.UnitOverTemperatureSetThreshold) => true,
                nameof(this.UnitOverTemperatureClearThreshold) => true,
                _ => base.GetPropertyHasStandardValues(propertyname),
            };
        }

        /// <summary>
        /// Filters each list against the current value of its paired threshold. For example, with
        /// the power supply set level at 17, the clear choices are Disabled, 14, 15 and 16. With
        /// the clear level at 15, the set choices are 16 to 19. Disabled drops out of the set list
        /// here, because 255 is not above a real clear level. When the partner is 255, the full
        /// list is offered: for the clear list, every entry other than 255 is below 255.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            return propertyname switch
            {
                nameof(this.CbusPowerSupplyWarningSetThreshold) => this.CbusPowerSupplyWarningClearThreshold != 255
                                                                       ? this.cbusPowerSupplyWarningSetThresholdList.Where(item => item.SelectedValue > this.CbusPowerSupplyWarningClearThreshold)
                                                                        : this.cbusPowerSupplyWarningSetThresholdList,

                nameof(this.CbusPowerSupplyWarningClearThreshold) => this.cbusPowerSupplyWarningClearThresholdList.Where(item => item.SelectedValue == 255 || item.SelectedValue < this.CbusPowerSupplyWarningSetThreshold),

                nameof(this.UnitOverTemperatureSetThreshold) => this.UnitOverTemperatureClearThreshold != this._disabledLevel
                                                                    ? this._unitOverTemperatureSetThresholdList.Where(item => item.SelectedValue > this.UnitOverTemperatureClearThreshold)
                                                                    : this._unitOverTemperatureSetThresholdList,

                nameof(this.UnitOverTemperatureClearThreshold) => this._unitOverTemperatureClearThresholdList.Where(item => item.SelectedValue == this._disabledLevel
                                                                                                                  || item.SelectedValue < this.UnitOverTemperatureSetThreshold),
                _ => base.GetStandardValuesForProperty(propertyname),
            };

        }

        /// <summary>
        /// Initialize properties list of standard values for combobox.
        /// </summary>
        private void InitializeStandardValuesForProperties()
        {
            //PowerSupplyWarningSetThreshold
            this.cbusPowerSupplyWarningSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 255, DisplayValue = LanguagePropertyEditor.Disabled });
            // Stored values are one tenth of the milliamp figure shown, so 15 is displayed as 150
            // mA. The set range 15–19 sits one step above the clear range 14–18, so set minus one
            // always lands on a clear entry, and clear plus one always lands on a set entry.
            this.cbusPowerSupplyWarningSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 15, DisplayValue = $"{150} {LanguagePropertyEditor.MiliAmpere}" });
            this.cbusPowerSupplyWarningSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 16, DisplayValue = $"{160} {LanguagePropertyEditor.MiliAmpere}" });
            this.cbusPowerSupplyWarningSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 17, DisplayValue = $"{170} {LanguagePropertyEditor.MiliAmpere}" });
            this.cbusPowerSupplyWarningSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 18, DisplayValue = $"{180} {LanguagePropertyEditor.MiliAmpere}" });
            this.cbusPowerSupplyWarningSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 19, DisplayValue = $"{190} {LanguagePropertyEditor.MiliAmpere}" });

            //PowerSupplyWarningClearThreshold
            this.cbusPowerSupplyWarningClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 255, DisplayValue = LanguagePropertyEditor.Disabled });
            // Clear entries run from 14 to 18, so the lowest set level (15) still has at least one
            // clear entry below it.
            this.cbusPowerSupplyWarningClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 14, DisplayValue = $"{140} {LanguagePropertyEditor.MiliAmpere}" });
            this.cbusPowerSupplyWarningClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 15, DisplayValue = $"{150} {LanguagePropertyEditor.MiliAmpere}" });
            this.cbusPowerSupplyWarningClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 16, DisplayValue = $"{160} {LanguagePropertyEditor.MiliAmpere}" });
            this.cbusPowerSupplyWarningClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 17, DisplayValue = $"{170} {LanguagePropertyEditor.MiliAmpere}" });
            this.cbusPowerSupplyWarningClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = 18, DisplayValue = $"{180} {LanguagePropertyEditor.MiliAmpere}" });

            //UnitOverTemperatureSetThreshold
            this._unitOverTemperatureSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = this._disabledLevel, DisplayValue = LanguagePropertyEditor.Disabled });
            // Set levels run from 1 to 80 degrees and clear levels from 0 to 79. This keeps the
            // derived neighbours inside the lists: set 1 gives clear 0, and clear 79 gives set 80.
            for (var i = 1; i <= 80; i++)
            {
                this._unitOverTemperatureSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = i, DisplayValue = $"{i} ℃" });
            }

            //UnitOverTemperatureClearThreshold
            this._unitOverTemperatureClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = this._disabledLevel, DisplayValue = LanguagePropertyEditor.Disabled });
            // Starting at 0 ensures that a set level of 1 still has a lower clear level to choose
            // from.
            for (var i = 0; i <= 79; i++)
            {
                this._unitOverTemperatureClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = i, DisplayValue = $"{i} ℃" });
            }
        }

        /// <summary>
        /// Keeps each set threshold and its clear threshold consistent when either one changes or is disabled.
        /// </summary>
        private void OnPropertiesValueChanged()
        {
            // WhenAnyValue emits the current value on subscription and again on each change.
            // Setting one side of a pair triggers the other side's subscription in turn. The chain
            // stops because the second assignment either matches the value already held or finds
            // its partner no longer disabled.
            this.WhenAnyValue(x => x.CbusPowerSupplyWarningSetThreshold)
                .Subscribe(val =>
            {
                // Disabling the set level also disables the clear level. This in turn fires the
                // clear subscription, which sets set to 255 again; that value is already held.
                if (val == 255)
                {
                    this.CbusPowerSupplyWarningClearThreshold = 255;
                }
                else
                {
                    // When set is enabled while clear is disabled, clear is placed one step below
                    // it, for example set 17 gives clear 16. If clear already holds a real value,
                    // it is left unchanged.
                    if (this.CbusPowerSupplyWarningClearThreshold == 255)
                    {
                        this.CbusPowerSupplyWarningClearThreshold = val - 1;
                    }
                }
            });

            this.WhenAnyValue(x => x.CbusPowerSupplyWarningClearThreshold).Subscribe(val =>
            {
                // Disabling the clear level disables the set level too, so a pair is never left
                // half enabled.
                if (val == 255)
                {
                    this.CbusPowerSupplyWarningSetThreshold = 255;
                }
                else
                {
                    // When clear is enabled while set is disabled, set becomes one step above it,
                    // for example clear 14 gives set 15.
                    if (this.CbusPowerSupplyWarningSetThreshold == 255)
                    {
                        this.CbusPowerSupplyWarningSetThreshold = val + 1;
                    }
                }
            });

            // Same coupling for the over-temperature pair: set 255 disables clear, and set 40 with
            // a disabled clear gives clear 39.
            this.WhenAnyValue(x => x.UnitOverTemperatureSetThreshold).Subscribe(val =>
            {
                if (val == this._disabledLevel)
                {
                    this.UnitOverTemperatureClearThreshold = this._disabledLevel;
                }
                else
                {
                    if (this.UnitOverTemperatureClearThreshold == this._disabledLevel)
                    {
                        this.UnitOverTemperatureClearThreshold = val - 1;
                    }
                }
            });

            // Clear 255 disables the set level; otherwise clear 20 with a disabled set level gives
            // set 21.
            this.WhenAnyValue(x => x.UnitOverTemperatureClearThreshold).Subscribe(val =>
            {
                if (val == this._disabledLevel)
                {
                    this.UnitOverTemperatureSetThreshold = this._disabledLevel;
                }
                else
                {
                    if (this.UnitOverTemperatureSetThreshold == this._disabledLevel)
                    {
                        this.UnitOverTemperatureSetThreshold = val + 1;
                    }
                }
            });
        }
    }
}
