/*
 * Provides the WPF window for adding several DALI devices at once, bound to
 * AddMultipleDaliDeviceViewModel through ReactiveUI. The constructor builds the controls, resolves
 * a scheduler from the Splat locator, hangs RootNode under the tree list view and defers all
 * bindings to activation. On activation, ViewActivated connects the search box, name, quantity,
 * counts, select-all, the Delete, Add and Cancel buttons, and the tree's rows to the view model,
 * and closes the window when Add or Cancel runs. The remaining handlers send edits from grid combo
 * boxes and name text boxes back into the view model's update methods, select text on focus and
 * turn Tab into vertical focus movement.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Splat;
using ReactiveUI;

using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Language;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// This class represents View for AddMultipleDaliDeviceWindow 
    /// Interaction logic for AddMultipleDaliDeviceWindow.xaml
    /// </summary>
    public partial class AddMultipleDaliDeviceWindow : BaseReactiveWindow<AddMultipleDaliDeviceViewModel>
    {
        /// <summary>
        /// root node 
        /// </summary>
        public AddMultipleDaliCatalogDeviceModel RootNode = new();

        /// <summary>
        /// Scheduler for auto focus from NBox Label to Name Text
        /// </summary>
        private readonly ISchedulerService schedulerService;

        /// <summary>
        /// init add multiple DALI device window
        /// </summary>
        public AddMultipleDaliDeviceWindow()
        {
            // InitializeComponent creates the named XAML elements, so it must run before
            // DaliCatalogTreeListView or any other named control is used.
            InitializeComponent();
            // FocusTextBox uses this scheduler later to defer text selection onto the dispatcher.
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            // The tree list shows RootNode's children, and the binding in ViewActivated replaces
            // those children with the view model's device models.
            DaliCatalogTreeListView.RootItem = RootNode;

            // ReactiveUI runs ViewActivated each time the window activates, and it disposes the
            // bindings registered through the callback when the window deactivates.
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        /// <summary>
        /// Activating view
        /// </summary>
        /// <param name="d">Action</param>
        public void ViewActivated(Action<IDisposable> d)
        {
            // The auto-complete box lists LibraryUnits, and its text is two-way bound to the
            // selected catalog title so the view model sees what the user picks.
            d(this.OneWayBind(ViewModel, viewmodel => viewmodel.LibraryUnits, view => view.AutotextBox.ItemsSource));
            d(this.Bind(ViewModel, viewmodel => viewmodel.SelectedSearchedCatalogDeviceDisplayUnitTitle, view => view.AutotextBox.Text));
            d(this.Bind(ViewModel, vm => vm.Name, v => v.NameTextBox.Text));
            d(this.OneWayBind(ViewModel, viewmodel => viewmodel.QuantityToAddList, view => view.QuantityComboBox.ItemsSource));
            // The quantity selection is two-way, so QuantityComboBox_SelectionChanged resetting
            // the index also pushes the first list entry back to QuantityToAdd.
            d(this.Bind(ViewModel, viewmodel => viewmodel.QuantityToAdd, view => view.QuantityComboBox.SelectedItem));
            d(this.Bind(ViewModel, viewmodel => viewmodel.IsEnabledQuantityToAdd, view => view.QuantityComboBox.IsEnabled));
            d(this.Bind(ViewModel, viewmodel => viewmodel.Devicecount, view => view.DeviceListCountLabel.Text));
            d(this.Bind(ViewModel, viewmodel => viewmodel.TotalDaliDevices, view => view.TotalDaliDevicesTextBlock.Text));
            d(this.Bind(ViewModel, viewmodel => viewmodel.IsSelectedAll, view => view.SelectAllDeviceCheckBox.IsChecked));
            d(this.Bind(ViewModel, viewmodel => viewmodel.IsEnabledDeleteDevice, view => view.DeleteDevice.IsEnabled));
            // BindCommand hooks the command to the button, so each button's enabled state follows
            // its command's CanExecute.
            this.BindCommand(ViewModel, viewModel => viewModel.Delete, view => view.DeleteDevice);
            this.BindCommand(ViewModel, viewModel => viewModel.Add, view => view.AddMultipleDeviceButton);
            this.BindCommand(ViewModel, viewModel => viewModel.Cancel, view => view.CancelButton);
            // The view model's collection becomes RootNode.Children one way, which is what the
            // tree list actually displays.
            d(this.OneWayBind(ViewModel, viewModel => viewModel.AddMultipleDaliCatalogDeviceModels, v => v.RootNode.Children));

            // The tree is hidden while Refresh executes and shown again when it stops; Hidden
            // keeps its layout space, unlike Collapsed.
            this.WhenAnyObservable(v => v.ViewModel.Refresh.IsExecuting)
                .Subscribe(executing =>
                {
                    DaliCatalogTreeListView.Visibility = executing
                        ? Visibility.Hidden
                        : Visibility.Visible;
                });
            // Each value emitted by Add or Cancel, meaning each completed execution, closes the
            // window.
            ViewModel.Add
                .Subscribe(_ => Close());
            ViewModel.Cancel
                .Subscribe(_ => Close());
        }

        /// <summary>
        /// Reset Selected Item for clear duplicate values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuantityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection snaps back to index 0. For example, if the user picks the fourth
            // entry, QuantityToAdd briefly gets that entry and then the first one. Setting index 0
            // when it is already 0 raises no further change, so this does not loop.
            QuantityComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// On Short address selection change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void CmbColumnShortAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox? cmbColumn = sender as ComboBox;
                // A cleared selection, for example while the list is being rebuilt, is ignored.
                if (cmbColumn.SelectedValue == null)
                {
                    return;
                }
                // The selected value is copied into the box's text so it is displayed, then the
                // view model recalculates which short addresses remain available.
                cmbColumn.Text = cmbColumn.SelectedValue.ToString();
                ViewModel.UpdateAvailableShortAddressList();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so that a failed update does not escape the
                // event handler.
                Log.Error(ex, "CmbColumnShortAddress_SelectionChanged: Selection of short address if failed");
            }
        }

        /// <summary>
        /// On Oid Selection Change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void CmbColumnObjectId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox? cmbColumn = sender as ComboBox;
                if (cmbColumn.SelectedValue == null)
                {
                    return;
                }
                // This works as the short-address handler does, but recalculates the available
                // object ids.
                cmbColumn.Text = cmbColumn.SelectedValue.ToString();
                ViewModel.UpdateAvailableObjectIdList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "CmbColumnObjectId_SelectionChanged: Selection of oid address if failed");
            }
        }

        /// <summary>
        /// At Parent mouse Down tree list view checkbox Value change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeListCheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// On Exist name Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox? txtbox = sender as TextBox;
                // Existing device names and channel names are rechecked first, then the Add
                // button's enabled state is recalculated.
                ViewModel.UpdateExistDevicesName();
                ViewModel.UpdateExistChannelsName();
                ViewModel.UpdateIsAddButtonEnabled();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "TextBox_TextChanged: Text of exist name if failed");
            }
        }

        /// <summary>
        /// Select All Tetx on Got focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_ChannelName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Mouse and keyboard focus both go through FocusTextBox, so either way the whole text
            // gets selected.
            FocusTextBox(sender);
        }

        /// <summary>
        /// Select All Text on Got Focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_ChannelName_GotKeyBoardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FocusTextBox(sender);
        }

        /// <summary>
        /// On focus Text Box
        /// </summary>
        /// <param name="sender"></param>
        private void FocusTextBox(object sender)
        {
            // Senders that are not TextBox are ignored.
            if (sender is TextBox tb)
            {
                // SelectAll is queued on the dispatcher instead of running inside the focus event.
                // Disposable.Empty is returned because there is nothing to cancel.
                schedulerService.Dispatcher.Schedule(tb, (_, t) =>
                {
                    t.SelectAll();
                    return Disposable.Empty;
                });
            }
        }

        /// <summary>
        /// On Key Board Channel Name Down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_ChannelName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && sender is TextBox tb)
            {
                // Only Shift alone counts as Shift here: Shift+Tab moves focus up, while Tab or
                // Ctrl+Shift+Tab moves it down. Marking the event handled stops WPF's normal tab
                // order.
                var direction = e.KeyboardDevice?.Modifiers == ModifierKeys.Shift ? FocusNavigationDirection.Up : FocusNavigationDirection.Down;
                tb.MoveFocus(new TraversalRequest(direction));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Check Box Preview Key Down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_PreviewKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && sender is CheckBox chkbox)
            {
                // The same Tab and Shift+Tab mapping is applied to check boxes, so focus moves up
                // and down consistently across the grid.
                var direction = e.KeyboardDevice?.Modifiers == ModifierKeys.Shift ? FocusNavigationDirection.Up : FocusNavigationDirection.Down;
                chkbox.MoveFocus(new TraversalRequest(direction));
                e.Handled = true;
            }
        }
    }
}
