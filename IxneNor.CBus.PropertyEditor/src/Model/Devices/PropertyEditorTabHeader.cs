/*
 * Pairs a tab index with a display name, and provides shared headers for a gateway's main tab and
 * its Line A and Line B tabs.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model.CBus;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class PropertyEditorTabHeader : IPropertyEditorTabHeader
    {
        public PropertyEditorTabHeader(int tabIndex, string title)
        {
            TabIndex = tabIndex;
            DisplayName = title;
        }

        public int TabIndex { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// These shared instances fix the tab order as 0, 1 and 2, with titles read from the
        /// language resources.
        /// </summary>
        public static PropertyEditorTabHeader SysDal2MainTabHeader = new PropertyEditorTabHeader(0, IxneNor.CBus.Language.PropertyEditor.GatewayMainTab);
        public static PropertyEditorTabHeader SysDal2LineATabHeader = new PropertyEditorTabHeader(1, IxneNor.CBus.Language.PropertyEditor.LineA);
        public static PropertyEditorTabHeader SysDal2LineBTabHeader = new PropertyEditorTabHeader(2, IxneNor.CBus.Language.PropertyEditor.LineB);
    }
}
