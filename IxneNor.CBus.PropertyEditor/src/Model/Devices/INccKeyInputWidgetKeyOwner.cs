/*
 * Lets a key own widgets by integer index: it can add or remove a widget, or move one from its
 * current index to a new one.
 */
using System.ComponentModel;
using IxneNor.CBus.PropertyEditor.Model.CBus;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface INccKeyInputWidgetKeyOwner
    {
        public void AddWidget(int widgetIndex);

        public void RemoveWidget(int widgetIndex);

        public void ChangeWidgetIndex(int currentIndex, int newIndex);

        /// <summary>
        /// Browsable(false) keeps this member and CanAddWidget below out of property grid listings,
        /// so users never see or edit them there.
        /// </summary>
        [Browsable(false)]
        public int KeyIndex { get; }

        [Browsable(false)]
        public bool CanAddWidget { get; }
    }
}
