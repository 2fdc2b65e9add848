/*
 * Shows the single DALI setting as a toggle switch, using the same pattern as the C-Bus settings
 * view. The constructor loads the XAML and sets the data context, and the bindings are deferred to
 * activation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for DaliSettingsControl.xaml
    /// </summary>
    public partial class DaliSettingsControl : BaseReactiveView<DaliSettingsViewModel>
    {
        public DaliSettingsControl()
            : base()
        {
            Log.Trace("Entered constructor (DaliSettingsControl)");

            InitializeComponent();

            DataContext = ViewModel;

            // The binding work waits for activation, as in the C-Bus view.
            this.WhenActivated((Action<IDisposable> disposable) => ViewActivated(disposable));

            Log.Trace("Exited constructor (DaliSettingsControl)");
        }

        private void ViewActivated(Action<IDisposable> disposable)
        {
            // Two-way binding on Current, plus IsModified driving the changed marker's visibility
            // and the label's bold weight.
            this.Bind(ViewModel, vm => vm.ReconcileMovesShortAddress.Current, view => view.ReconcileMovesShortAddressToggleSwitch.IsChecked);
            this.OneWayBind(ViewModel, vm => vm.ReconcileMovesShortAddress.IsModified, view => view.ReconcileMovesShortAddressChangedTextBlock.Visibility, x => x ? Visibility.Visible : Visibility.Hidden);
            this.OneWayBind(ViewModel, vm => vm.ReconcileMovesShortAddress.IsModified, view => view.ReconcileMovesShortAddressTextBlock.FontWeight, x => x ? FontWeights.DemiBold : FontWeights.Normal);
        }
    }
}
