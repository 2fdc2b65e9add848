/*
 * User control that takes its parent view model as DataContext when one is given.
 */
using IxneNor.CBus.Commission.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for ProjectDevices.xaml
    /// </summary>
    public partial class ProjectDevices : UserControl
    {
        internal CBusDevicesViewModel CBusDevices = null;

        /// <summary>
        /// The designer-friendly constructor passes null, so DataContext is left as inherited.
        /// </summary>
        public ProjectDevices() : this(null)
        {
        }

        public ProjectDevices(object parentvm = null)
        {
            InitializeComponent();

            // Any argument that is not a CBusDevicesViewModel is ignored, leaving the field null.
            if (parentvm != null && parentvm is CBusDevicesViewModel devicesViewModel)
            {
                CBusDevices = devicesViewModel;
                DataContext = devicesViewModel;
            }
        }
    }
}
