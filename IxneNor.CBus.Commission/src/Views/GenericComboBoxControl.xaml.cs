/*
 * Code-behind for a reactive combo box user control; the constructor only loads its XAML and wires
 * no bindings.
 */
using System.Windows.Controls;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views
{
	/// <summary>
	/// Interaction logic for GenericComboBoxControl.xaml
	/// </summary>
	public partial class GenericComboBoxControl : BaseReactiveView<UserControl>
	{
		public GenericComboBoxControl()
		{
			InitializeComponent();
          }	
     }
}
