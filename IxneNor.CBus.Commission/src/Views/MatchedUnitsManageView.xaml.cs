/*
 * Dialog that shows a readdress view model passed to its constructor; the view model is held only
 * as DataContext, and Cancel closes the window.
 */
using IxneNor.CBus.Commission.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for MatchedUnitsManageView.xaml
    /// </summary>
    public partial class MatchedUnitsManageView : Window
    {
        /// <summary>
        /// A null DataContext gives null, but any other type would throw on the cast.
        /// </summary>
        public ReaddressUnitViewModel ViewModel => (ReaddressUnitViewModel)DataContext;

        public MatchedUnitsManageView(ReaddressUnitViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Closes without setting DialogResult.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
