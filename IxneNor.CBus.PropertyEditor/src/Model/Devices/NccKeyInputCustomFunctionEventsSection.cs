/*
 * Models the press and release events of one custom function of a key-input device, for editing in
 * the property grid. Each of the four event properties (short press, short release, long press,
 * long release) holds a micro-function value. The section always reports these four properties as
 * visible. The grid offers all four the same drop-down list, which the constructor builds from a
 * fixed set of 16 micro-functions paired with their display text. A separate plain class holds
 * four integer event values with matching names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using DynamicData.Binding;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class NccKeyInputCustomFunctionEventsSection: BasePropertyEditorObject
    {
        private readonly int customFunctionIndex;

        private NccKeyInputWidgetMicroFunctionType shortPress;
        private NccKeyInputWidgetMicroFunctionType shortRelease;
        private NccKeyInputWidgetMicroFunctionType longPress;
        private NccKeyInputWidgetMicroFunctionType longRelease;

        /// <summary>
        /// Expression-bodied, so each read builds a new collection of these 16 entries in this
        /// order. The order here is the order the drop-down shows.
        /// </summary>
        private static ReadOnlyCollection<NccKeyInputWidgetMicroFunctionType> ValidMicroFunctions =>
            new ReadOnlyCollection<NccKeyInputWidgetMicroFunctionType>(new[] {
                NccKeyInputWidgetMicroFunctionType.Disabled,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Enable_Disable_Output,
                NccKeyInputWidgetMicroFunctionType.Microfunction_On,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Off,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Toggle_On_Off,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Ramp_Down_Stop,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Ramp_Up_Stop,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Ramp_Down_Restore,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Ramp_Up_Restore,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Restore,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Select_Preset_1,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Select_Preset_2,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Select_Preset_3,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Select_Preset_4,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Toggle_Preset_1_2,
                NccKeyInputWidgetMicroFunctionType.Microfunction_Toggle_Preset_3_4});
        /// <summary>
        /// One list shared as the standard values for all four event properties. Changing it
        /// changes the choices for every one of them.
        /// </summary>
        private readonly ObservableCollectionExtended<NccKeyInputWidgetMicroFunctionTypeKeyValueSelectionPair>
            microfunctions = new ();

        /// <summary>
        /// The choice list is built before the index is stored. The four event fields keep their
        /// enum default until they are set.
        /// </summary>
        public NccKeyInputCustomFunctionEventsSection(int functionEventIndex)
        {
            InitialiseMicrofunctions();
            this.customFunctionIndex = functionEventIndex;
        }

        [Browsable(false)]
        public int CustomFunctionIndex => customFunctionIndex;

        /// <summary>
        /// Only this event property sets a `GroupName`. All four share `Order` 4, so that attribute
        /// does not rank them against each other.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = "CustomFunctionEvent_ShortPress",
            Description = "CustomFunctionEvent_ShortPress",
            GroupName = "CategoryKeys",
            ResourceType = typeof(Language.PropertyEditor),
            Order = 4)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public NccKeyInputWidgetMicroFunctionType ShortPress
        {
            get => shortPress;
            set => this.SetPropertyIfChanged(ref shortPress, value);
        }

        [Browsable(true)]
        [Display(
            Name = "CustomFunctionEvent_ShortRelease",
            Description = "CustomFunctionEvent_ShortRelease",
            ResourceType = typeof(Language.PropertyEditor),
            Order = 4)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public NccKeyInputWidgetMicroFunctionType ShortRelease
        {
            get => shortRelease;
            set => this.SetPropertyIfChanged(ref shortRelease, value);
        }

        [Browsable(true)]
        [Display(
            Name = "WidgetType_LongPress",
            Description = "WidgetType_LongPress",
            ResourceType = typeof(Language.PropertyEditor),
            Order = 4)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public NccKeyInputWidgetMicroFunctionType LongPress
        {
            get => longPress;
            set => this.SetPropertyIfChanged(ref longPress, value);
        }

        [Browsable(true)]
        [Display(
            Name = "WidgetType_LongRelease",
            Description = "WidgetType_LongRelease",
            ResourceType = typeof(Language.PropertyEditor),
            Order = 4)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public NccKeyInputWidgetMicroFunctionType LongRelease
        {
            get => longRelease;
            set => this.SetPropertyIfChanged(ref longRelease, value);
        }

        #region MicroFunction Logic

        private void InitialiseMicrofunctions()
        {
            // Clearing first means a repeat call rebuilds the list instead of adding duplicates.
            microfunctions.Clear();
            foreach (var validMicrofunction in ValidMicroFunctions)
            {
                var displayValue =
                    NccKeyInputWidgetConstants.ToDisplayNccKeyInputWidgetMicroFunctionType(validMicrofunction);

                microfunctions.Add(new NccKeyInputWidgetMicroFunctionTypeKeyValueSelectionPair() {
                    SelectedValue = validMicrofunction, DisplayValue = displayValue });
            }
        }
        #endregion

        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Forces the four event properties to show whatever the base class would decide, and
        /// defers every other name to the base.
        /// </summary>
        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(ShortPress):
                case nameof(ShortRelease):
                case nameof(LongPress):
                case nameof(LongRelease):
                    return true;
                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        /// <summary>
        /// Marks the four event properties as drop-down properties. The values themselves come from
        /// `GetStandardValuesForProperty`.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(ShortPress):
                case nameof(ShortRelease):
                case nameof(LongPress):
                case nameof(LongRelease):
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <summary>
        /// All four names return the same `microfunctions` instance, not a copy per property.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(ShortPress):
                case nameof(ShortRelease):
                case nameof(LongPress):
                case nameof(LongRelease):
                    return microfunctions;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }
    }

    /// <summary>
    /// Plain integer holder for the four event values, with no link to the section class and no
    /// conversion between them. Its first property is named `ShortPressed`, unlike the section's
    /// `ShortPress`.
    /// </summary>
    public class NccKeyInputCustomFunctionEventsDetails
    {
        public int ShortPressed { get; set; }
        public int ShortRelease { get; set; }
        public int LongPress { get; set; }
        public int LongRelease { get; set; }
    }
}
