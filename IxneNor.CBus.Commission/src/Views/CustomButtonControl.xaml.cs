/*
 * Code-behind for the button view that serves as the property editor for CustomButtonVM; it only
 * loads its XAML.
 */
using System.Windows;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for CustomButtonControl.xaml
    /// </summary>
    
    [ReactiveUiViewPropertyEditor(typeof(CustomButtonVM))]
    public partial class CustomButtonControl : BaseReactiveView<System.Windows.Controls.UserControl>
    {
        public CustomButtonControl()
        {
            InitializeComponent();
            
        }
    }
}
