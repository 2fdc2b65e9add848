/*
 * Gathers the string names of custom editor and control templates into one internal static class,
 * so code that picks a template can use a constant instead of a literal. Every member is a const
 * string. A const value is copied into each place that uses it at compile time, so changing a
 * value only takes effect where the using code is rebuilt. Internal visibility keeps the names
 * within this assembly. Nearly every value repeats its own identifier exactly, so searching for
 * the text finds both the constant and any place that spells the name out.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    /// <summary>
    /// The class holds no state and cannot be instantiated; it only groups names. Every value here
    /// differs from the others, and a new entry needs a value not already in use, or two constants
    /// would name the same template.
    /// </summary>
    internal static class CustomTemplateConstants
    {
        public const string LampProfilePropertyEditorCustomTemplate = "LampProfilePropertyEditorCustomTemplate";

        public const string NightlightColourPropertyEditorCustomTemplate = "NightlightColourPropertyEditorCustomTemplate";

        public const string ApplicationGroupPropertyEditorTemplate = "ApplicationGroupPropertyEditorTemplate";

        public const string CustomComboBoxPropertyEditorTemplate = "CustomComboBoxPropertyEditorTemplate";

        public const string StepperPropertyEditorTemplate = "StepperPropertyEditorTemplate";

        public const string TimeStepperHourPropertyEditorTemplate = "TimeStepperHourPropertyEditorTemplate";

        public const string TimeStepperUnitParameterPropertyEditorTemplate = "TimeStepperUnitParameterPropertyEditorTemplate";

        public const string KeyInputDeviceManagerPropertyEditorTemplate = "KeyInputDeviceManagerPropertyEditorTemplate";

        public const string KeyInputDeviceKeyAssignmentPropertyEditorTemplate = "KeyInputDeviceKeyAssignmentPropertyEditorTemplate";
        public const string NccKeyInputWidgetIndexTypeEditorTemplate = "NccKeyInputWidgetIndexTypeEditorTemplate";

        public const string NccKeyInputLinkedWidgetEditorTemplate = "NccKeyInputLinkedWidgetEditorTemplate";

        public const string NccKeyInputProfileEnableGroupPECustomTemplate = "NccKeyInputProfileEnableGroupPECustomTemplate";

        public const string NccKeyInputSequenceSummaryControlPECustomTemplate = "NccKeyInputSequenceSummaryControlPECustomTemplate";

        public const string NccKeyInputSequenceLabelControlPECustomTemplate = "NccKeyInputSequenceLabelControlPECustomTemplate";

        /// <summary>
        /// The value ends in ControlTemplate, not PropertyEditorTemplate, so anything matching by
        /// text must use CheckBoxWithComboBoxControlTemplate whatever the constant is called.
        /// </summary>
        public const string CheckBoxWithComboBoxPropertyEditorTemplate = "CheckBoxWithComboBoxControlTemplate";

        public const string CustomButtonControlTemplate = "CustomButtonControlTemplate";

        /// <summary>
        /// As with the combo box variant, the value is CheckBoxWithButtonControlTemplate, and that
        /// text, not the constant's name, is what a lookup must match.
        /// </summary>
        public const string CheckBoxWithButtonPropertyEditorTemplate = "CheckBoxWithButtonControlTemplate";

        public const string NCCRelayLogicTypeEditorTemplate = "NCCRelayLogicTypeEditorTemplate";

        public const string NCCLogicTypeRadioListTemplate = "NCCLogicTypeRadioListTemplate";

        public const string NCCRelayLogicGroupEditorTemplate = "NCCRelayLogicGroupEditorTemplate";

        public const string MemberComboCustomPropertyEditorTemplate = "MemberComboCustomPropertyEditorTemplate";

        public const string ObservableGroupCustomPropertyEditorTemplate = "ObservableGroupCustomPropertyEditorTemplate";

        public const string ObservableLevelCustomPropertyEditorTemplate = "ObservableLevelCustomPropertyEditorTemplate";

        public const string ObservableApplicationCustomPropertyEditorTemplate = "ObservableApplicationCustomPropertyEditorTemplate";

        public const string ObservableVirtualGroupCustomPropertyEditorTemplate = "ObservableVirtualGroupCustomPropertyEditorTemplate";

        public const string ObservableApplicationGroupMemberCustomPETemplate = "ObservableApplicationGroupMemberCustomPETemplate";

        public const string LampTimeCustomPropertyEditorTemplate = "LampTimeCustomPropertyEditorTemplate";

        public const string LogicCategoryEditorTemplate = "LogicCategoryEditorTemplate";

        public const string RemoteCategoryEditorTemplate = "RemoteCategoryEditorTemplate";

        public const string ChannelStatusCategoryEditorTemplate = "ChannelStatusCategoryEditorTemplate";

        public const string CustomNumericTextBoxEditorTemplate = "CustomNumericTextBoxEditorTemplate";

        /// <summary>
        /// This is a separate key from ApplicationGroupPropertyEditorTemplate and
        /// ObservableApplicationGroupMemberCustomPETemplate despite the shared wording, so the
        /// three cannot stand in for one another.
        /// </summary>
        public const string ObservableApplicationGroupPECustomPropertyEditorTemplate = "ObservableApplicationGroupPECustomPropertyEditorTemplate";
        public const string DimmingCurvePropertyEditorCustomTemplate = "DimmingCurvePropertyEditorCustomTemplate";

        public const string ObjectSyncControllerTemplate = "ObjectSyncControllerTemplate";

        public const string CustomInt32EditBoxTemplate = "CustomInt32EditBoxTemplate";

        public const string NccKeyInputSceneLabelPropertyEditorCustomTemplate = "NccKeyInputSceneLabelPropertyEditorCustomTemplate";
        public const string LevelSliderCustomControlTemplate = "LevelSliderCustomControlTemplate";

        public const string LightingTypeWidgetKeyFunctionComboBoxPropertyEditorTemplate = "LightingTypeWidgetKeyFunctionComboBoxPropertyEditorTemplate";

        public const string AddInterlockSetCustomControlTemplate = "AddInterlockSetCustomControlTemplate";
        public const string TextPlaceholderCustomControlTemplate = "TextPlaceholderCustomControlTemplate";
        public const string InterlockSetHeaderCustomControlTemplate = "InterlockSetHeaderCustomControlTemplate";

        public const string InterlockSetChannelPriorityCustomControlTemplate = "InterlockSetChannelPriorityCustomControlTemplate";

        /// <summary>
        /// This is a different string from StepperPropertyEditorTemplate, so swapping one constant
        /// for the other selects a different template.
        /// </summary>
        public const string NumberStepperPropertyEditorTemplate = "NumberStepperPropertyEditorTemplate";

    }
}
