/*
 * Code-behind for a reactive user control holding application and group combo boxes and edit and
 * add buttons, all laid out in XAML. The constructor loads that markup. The selection, drop-down,
 * key, focus and click handlers below have no bodies, so none of these events changes any state
 * here.
 */
using NLog;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;


namespace IxneNor.CBus.Commission.Views
{
    public partial class NCCRelayLogicGroupControl : BaseReactiveView<UserControl>
    {
        public NCCRelayLogicGroupControl()
        {
            // InitializeComponent builds the element tree from the XAML and connects any handlers
            // named there, so it must run before any named element is used.
            InitializeComponent();
        }

        private void ApplicationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void GroupComboBox_DropDownOpened(object sender, System.EventArgs e)
        {            
            
        }

        private void GroupComboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            
        }

        private void GroupComboBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private void GroupComboBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }
        
        private void GroupComboBox_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            
        }

        private void GroupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
