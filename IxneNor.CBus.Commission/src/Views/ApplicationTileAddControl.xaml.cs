/*
 * Hosts the add-application tile view; the constructor only builds the XAML-defined content, with
 * no bindings of its own.
 */
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for ApplicationTileAddControl.xaml
    /// </summary>
    public partial class ApplicationTileAddControl : BaseReactiveView<ApplicationTileViewModel>
    {
        public ApplicationTileAddControl()
        {
            InitializeComponent();
        }
    }
}
