// Stand-in for BrandIdentity: the FontIcon attached property (with no icon font here it shows a Unicode symbol) and the busy state of an element.
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>The icons the project names.</summary>
    public enum FontIcons
    {
        hub_connection,
        hub_connection_error,
        media_player_pause,
        media_player_playrun,
        window_cascade,
        window_column_single,
    }
}

namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    public static class ControlExtensions
    {
        public static readonly DependencyProperty FontIconProperty = DependencyProperty.RegisterAttached(
            "FontIcon", typeof(string), typeof(ControlExtensions), new PropertyMetadata(OnFontIconChanged));

        public static readonly DependencyProperty BusyOverlayIsBusyProperty = DependencyProperty.RegisterAttached(
            "BusyOverlayIsBusy", typeof(bool), typeof(ControlExtensions),
            new PropertyMetadata(false, (d, e) => ((FrameworkElement)d).Cursor = (bool)e.NewValue ? System.Windows.Input.Cursors.Wait : null));

        /// <summary>Whether the element shows itself busy (a wait cursor over it).</summary>
        public static bool GetBusyOverlayIsBusy(this FrameworkElement element) => (bool)element.GetValue(BusyOverlayIsBusyProperty);

        public static void SetBusyOverlayIsBusy(this FrameworkElement element, bool isBusy) => element.SetValue(BusyOverlayIsBusyProperty, isBusy);

        /// <summary>The icon's name, one of <see cref="FontIcons"/>.</summary>
        public static string GetFontIcon(this DependencyObject element) => (string)element.GetValue(FontIconProperty);

        public static void SetFontIcon(this DependencyObject element, string icon) => element.SetValue(FontIconProperty, icon);

        private static void OnFontIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var symbol = Enum.Parse<FontIcons>((string)e.NewValue) switch
            {
                FontIcons.hub_connection => "\u25CB",
                FontIcons.hub_connection_error => "\u25CF",
                FontIcons.media_player_pause => "\u23F8",
                FontIcons.media_player_playrun => "\u25B6",
                FontIcons.window_cascade => "\u2750",
                _ => "\u2610",
            };
            if (d is HeaderedItemsControl headered)
            {
                headered.Header = symbol;
            }
            else if (d is ContentControl content)
            {
                content.Content = symbol;
            }
        }
    }
}
