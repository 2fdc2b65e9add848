// Stand-in for the Actipro grids library: small WPF pieces the project's XAML names from ActiproSoftware.Windows.Controls.Grids.PropertyData.Wpf.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData.Wpf
{
    /// <summary>Content control that shows a row's main value text.</summary>
    public class MainValueTextContentControl : ContentControl
    {
    }

    /// <summary>Texts the property grid shows.</summary>
    public static class PropertyGridLanguage
    {
        public static string CategoryHeaderActions => "Actions";
    }
}
