/*
 * Wires the member check box and item combo box to the view model while the view is active, and
 * ties each binding's lifetime to that activation.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    public partial class MemberComboCustomControl : BaseReactiveCompositePropertyView<BaseMemberComboVM, ValidatableDevice>
    {
        public MemberComboCustomControl()
        {
            InitializeComponent();

            // Bindings are made on each activation, not once here, so they are removed when the
            // view deactivates and made again when it reactivates.
            this.WhenActivated(ViewActivated);
        }

        protected void ViewActivated(CompositeDisposable d)
        {
            // The base activation runs first so its bindings share the same disposable set as the
            // ones below.
            base.ViewActivated(d);
            // Bind is two-way, so checking the box writes IsChecked back to the view model as well
            // as showing it.
            this.Bind(
                ViewModel,
                vm => vm.IsChecked,
                v => v.CheckBoxIsMember.IsChecked).DisposeWith(d);

            // ItemsSource and ToolTip flow only from view model to view, while SelectedValue below
            // is two-way so a user's pick updates the view model.
            this.OneWayBind(
                ViewModel,
                vm => vm.ItemsSource,
                v => v.ComboBoxItem.ItemsSource).DisposeWith(d);

            this.Bind(
                ViewModel,
                vm => vm.SelectedValue,
                v => v.ComboBoxItem.SelectedValue).DisposeWith(d);

            this.OneWayBind(
               ViewModel,
               vm => vm.ToolTip,
               v => v.ComboBoxItem.ToolTip).DisposeWith(d);
        }

    }
}
