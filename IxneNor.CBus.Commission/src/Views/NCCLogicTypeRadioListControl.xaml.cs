/*
 * Code-behind for a reactive user control whose content comes entirely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using NLog;
using ReactiveUI;


namespace IxneNor.CBus.Commission.Views
{
    public partial class NCCLogicTypeRadioListControl : BaseReactiveView<UserControl>
    {
        public NCCLogicTypeRadioListControl()
        {
            InitializeComponent();
        }
    }
}
