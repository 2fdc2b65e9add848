// Stand-in for CBus.Quartz: an entry of the main menu that runs its command and shows whether its page is the one open.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace IxneNor.CBus.Quartz.Controls
{
    /// <summary>
    /// The window sets <see cref="ToggleButton.IsChecked"/> for the page that is open, so a click
    /// only runs the command. Without content it shows its name in words, less "MenuItem" (CloseProjectMenuItem: "Close Project").
    /// </summary>
    public class MenuItemControl : ToggleButton
    {
        public MenuItemControl()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Loaded += (_, _) => Content ??= System.Text.RegularExpressions.Regex.Replace(Name.Replace("MenuItem", string.Empty), "(?<=[a-z])(?=[A-Z])", " ");
        }

        protected override void OnToggle()
        {
        }
    }
}
