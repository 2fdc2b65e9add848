// Stand-in for BrandIdentity: a menu item whose own click runs its command and whose sub-items hold the other choices.
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// A plain menu item with sub-items would open its sub-menu on click and never run its own
    /// command; this one runs the command on click and opens the sub-items on right-click.
    /// </summary>
    public class MenuSplitButton : MenuItem
    {
        protected override void OnClick()
        {
            if (Role == MenuItemRole.TopLevelHeader || Role == MenuItemRole.SubmenuHeader)
            {
                if (Command?.CanExecute(CommandParameter) == true)
                {
                    Command.Execute(CommandParameter);
                }

                return;
            }

            base.OnClick();
        }

        protected override void OnMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            IsSubmenuOpen = HasItems;
            e.Handled = true;
        }
    }
}
