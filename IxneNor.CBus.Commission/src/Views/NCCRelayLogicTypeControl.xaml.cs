/*
 * Code-behind for a reactive user control that only loads its XAML markup.
 */
using System.Windows.Controls;
using NLog;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views
{
    public partial class NCCRelayLogicTypeControl : BaseReactiveView<UserControl>
    {
        public NCCRelayLogicTypeControl()
        {
            InitializeComponent();

        }
    }
}
