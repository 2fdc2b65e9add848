/*
 * Connects key input widgets with the parent that owns them. The parent changes widget types and
 * function types by key and widget index, and raises section-changed and modified notices. It
 * looks up a possibly null complementary widget for a paired key. The types prefixed Core come
 * from the aliased IxneNor.CBus.Core namespace.
 */
using System.Collections.Generic;
using Core = IxneNor.CBus.Core;
using DynamicData;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface INccKeyInputWidgetParent
    {
        void RaiseKeySectionChange();

        void RaiseIsModified();

        void ChangeWidgetType(int currentIndex, Core.NccKeyInputWidgetType newWidgetType, int keyIndex);

        bool ShouldEvaluateComplementary();
        
        /// <summary>
        /// The return type is nullable, so callers must handle the case where no complementary
        /// widget is found.
        /// </summary>
        BaseNccKeyInputWidget? GetComplementaryWidget(int pairedKeyIndex, int selectedWidgetIndex);

        void ChangeKeyWidgetFunctionType(int keyIndex, int widgetIndex, Core.NccKeyInputWidgetCustomFunctionType keyFunc);

        void UpdateWidgetFunction(int updatedWidgetIndex, Core.NccKeyInputWidgetCustomFunctionType func);

        /// <summary>
        /// The event is nullable and its delegate is declared inside the interface; handlers
        /// receive the refreshed key sections as a sequence.
        /// </summary>
        event KeySectionRefreshTriggeredDelegate? KeySectionRefreshTriggered;

        public delegate void KeySectionRefreshTriggeredDelegate(IEnumerable<NccKeyInputWidgetKeySection> keySection);

        /// <summary>
        /// This is a read-only DynamicData cache of widgets keyed by int; observers can watch it
        /// but cannot change it through this member.
        /// </summary>
        IObservableCache<BaseNccKeyInputWidget, int> ReadonlyWidgetSourceCache { get; }

        public bool EnableLinkedWidgets { get; set; }

        public ObservableNccKeyInputUnitProfileEnableGroupVM ProfileEnableGroupSection { get; }

        public void RefreshKeyWidgetAssignements();

        /// <summary>
        /// Takes a current key index alongside the widget index, so the check can tell the key
        /// being edited apart from the other profile keys.
        /// </summary>
        public bool IsWidgetConfiguredInAnyProfileKeys(int widgetIndex, int currentKeyIndex);
    }
}
