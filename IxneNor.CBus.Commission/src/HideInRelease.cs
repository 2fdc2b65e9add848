using System.Windows;

namespace IxneNor.CBus.Commission;

/// <summary>
/// See: https://stackoverflow.com/questions/3489738/how-do-i-get-wpf-to-hide-a-ui-item-only-in-release-mode
/// </summary>
public static class HideInRelease
{
    public static readonly DependencyProperty CanHideProperty;

    static HideInRelease()
    {
        CanHideProperty = DependencyProperty.RegisterAttached("CanHide", typeof(bool), typeof(HideInRelease),
            new PropertyMetadata(false, CanHideChangedCallback));
    }

    private static void CanHideChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Make sure this is put on a UI item
        if (d is UIElement element)
        {
            if (e.NewValue != null)
            {
                bool newValue = (bool)e.NewValue;

                if (newValue == true)
                {
                    // Find out if we are in debug or release mode
                    bool isDebug = false;

                    #if DEBUG
                    isDebug = true;
                    #endif

                    // Hide UI item if in Release mode (not debug mode)
                    element.Visibility = isDebug ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }

    public static void SetCanHide(DependencyObject element, bool value)
    {
        element.SetValue(CanHideProperty, value);
    }
    public static bool GetCanHide(DependencyObject element)
    {
        return (bool)element.GetValue(CanHideProperty);
    }
}
