// Stand-in for BrandIdentity: a menu item that runs its own command on click and opens its sub-items (the other choices) on right-click.
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// A plain menu item with sub-items only opens them on click; this one runs its command on a
    /// left click and opens the sub-items on a right click.
    /// </summary>
    public class MenuSplitButton : MenuItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!HasItems)
            {
                base.OnMouseLeftButtonDown(e);
                return;
            }

            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!HasItems)
            {
                base.OnMouseLeftButtonUp(e);
                return;
            }

            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }

            e.Handled = true;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            IsSubmenuOpen = HasItems;
            e.Handled = true;
        }
    }
}
