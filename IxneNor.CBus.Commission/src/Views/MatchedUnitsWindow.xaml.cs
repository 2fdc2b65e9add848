/*
 * Window whose ViewModel property just reads and writes DataContext with a cast.
 */
using IxneNor.CBus.Commission.ViewModels;
using System.Windows;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for MatchedUnitsWindow.xaml
    /// </summary>
    public partial class MatchedUnitsWindow : Window
    {
        public ReaddressUnitViewModel ViewModel
        {
            get { return (ReaddressUnitViewModel)DataContext; }
            set { DataContext = value; }
        }

        public MatchedUnitsWindow()
        {
            InitializeComponent();
            // Starts with no data context; callers set ViewModel afterwards, as the object
            // initializers in the readdress methods do.
            DataContext = null;
        }
    }
}
