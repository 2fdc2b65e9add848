/*
 * Code-behind for a check box paired with a remote-network combo box, where the two controls keep
 * each other in step through event handlers. A selected value equal to byte.MaxValue as a string
 * ("255") means no network. Choosing it, or clearing the selection, unchecks the box, while any
 * other value checks it. Unchecking disables the combo box and writes "255" back, and losing focus
 * flags an enabled combo box that has no selection with a red border and a tooltip.
 */
using System.Windows;
using System.Windows.Media;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using Resources = IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for CheckBoxWithComboBoxControl.xaml
    /// </summary>
       
    [ReactiveUiViewPropertyEditor(typeof(CheckBoxWithComboboxVM))]
    public partial class CheckBoxWithComboBoxControl : BaseReactiveView<System.Windows.Controls.UserControl>
    {
        public CheckBoxWithComboBoxControl()
        {
            if (RemoteNetworksComboBox != null)
            {
                //Making the checkbox checked by default if any Remote Network exists
                if (RemoteNetworksComboBox.Items.Count > 0 && !RemoteNetworksComboBox.SelectedValue.ToString().Contains("None"))
                {
                    CheckBoxButton.IsChecked = true;
                }
            }
            InitializeComponent();
        }

        private void CheckBoxButton_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoteNetworksComboBox.IsEnabled = false;
            // Writing "255" raises SelectionChanged, which sets IsChecked to false again; the box
            // is already unchecked, so no further Unchecked event follows and the handlers do not
            // loop.
            RemoteNetworksComboBox.SelectedValue = byte.MaxValue.ToString();
            RemoteNetworksComboBox.BorderBrush = Brushes.Transparent;
        }

        private void CheckBoxButton_Checked(object sender, RoutedEventArgs e)
        {
            RemoteNetworksComboBox.IsEnabled = true;
        }

        private void Grid_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           // Only the change to disabled is acted on: the combo box is reset to its first item and
           // kept visible.
           if((bool)e.NewValue == false) 
            {
              RemoteNetworksComboBox.SelectedIndex = 0;
              RemoteNetworksComboBox.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void RemoteNetworksComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (RemoteNetworksComboBox.SelectedValue != null)
            {
                //If user selects description(that would be something other than None)
                //then we automatically select the checkbox
                if (RemoteNetworksComboBox.Items.Count > 0 && RemoteNetworksComboBox.SelectedValue.ToString() != byte.MaxValue.ToString())
                {
                    CheckBoxButton.IsChecked = true;
                }
                // if user item is None then we uncheck the checkbox
                else
                    CheckBoxButton.IsChecked = false;
            }
            // if user clears his selection from doropdown then we uncheck the checkbox
            else
                CheckBoxButton.IsChecked = false;
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            if (RemoteNetworksComboBox.IsEnabled)
            {
                // A missing selection is flagged only while the combo box is enabled; a disabled
                // combo box always has its border and tooltip cleared.
                if (RemoteNetworksComboBox.SelectedValue == null)
                {
                    RemoteNetworksComboBox.BorderBrush = Brushes.Red;
                    RemoteNetworksComboBox.ToolTip = CBus.Language.PropertyEditor.SelectRemoteNetworkValidation;
                }
                else
                {
                    RemoteNetworksComboBox.BorderBrush = Brushes.Transparent;
                    RemoteNetworksComboBox.ToolTip = string.Empty;
                }
            }
            else
            {
                RemoteNetworksComboBox.BorderBrush = Brushes.Transparent;
                RemoteNetworksComboBox.ToolTip = string.Empty;
            }
        }
    }     
}
