using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxneNor.CBus.Commission.Controls
{
    /// <summary>
    /// A menu item that runs its command on a left click and raises <see cref="DropDownClick"/> on a
    /// right click (its drop-down part), where views open their "add multiple" popups.
    /// </summary>
    public class MenuSplitActionButton : MenuItem
    {
        public static readonly RoutedEvent DropDownClickEvent = EventManager.RegisterRoutedEvent(
            nameof(DropDownClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MenuSplitActionButton));

        public event RoutedEventHandler DropDownClick
        {
            add => AddHandler(DropDownClickEvent, value);
            remove => RemoveHandler(DropDownClickEvent, value);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(DropDownClickEvent, this));
            e.Handled = true;
        }
    }
}
