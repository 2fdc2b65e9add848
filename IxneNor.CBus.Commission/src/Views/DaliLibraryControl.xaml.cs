/*
 * Provides the code-behind for a library catalog view, wiring view-model properties and commands
 * to a search box, a catalog data grid, an add menu item and context-menu entries, and running the
 * view model's Load command once on activation. All bindings are made inside WhenActivated and
 * handed to its disposal callback, so they last only while the view is active. A registered
 * interaction handler opens a modal window for adding several devices and returns its dialog
 * result. Mouse handlers share the dragstart flag: a left press sets it, a move reads it to start
 * a copy drag that carries the add command, and a release, drop or cancel clears it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.Controls;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for DaliLibraryControl.xaml
    /// </summary>
    public partial class DaliLibraryControl : BaseReactiveView<DaliLibraryViewModel>
    {
        public DaliLibraryControl()
        {
            Log.Trace("Entered constructor");
            InitializeComponent();

            DataContext = ViewModel;

            // Bindings are deferred to activation so each one is disposed through the supplied
            // callback when the view deactivates.
            this.WhenActivated(disposable => ViewActivated(disposable));

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Each binding and subscription is passed to disposable, so nothing registered here
        /// outlives the activation.
        /// </summary>
        private void ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace("Entered ViewActivated");

            if (disposable == null)
            {
                throw new ArgumentNullException(nameof(disposable));
            }

            // filter text box
            disposable(this.Bind(ViewModel,
                viewmodel => viewmodel.FilterViewModel.SearchText,
                view => view.SearchTextBox.Text));

            // call load only once
            disposable(this.WhenAnyValue(x => x.ViewModel.Load)
                .SelectMany(x => x.Execute())
                .Subscribe());

            // catalog grid source
            disposable(this.OneWayBind(ViewModel,
                viewmodel => viewmodel.LibraryUnits,
                view => view.DaliLibraryDeviceCatalogDataGrid.ItemsSource));

            // catalog binding
            disposable(this.Bind(ViewModel,
                viewmodel => viewmodel.SelectedCatalogDevice,
                view => view.DaliLibraryDeviceCatalogDataGrid.SelectedItem));

            // add menu items
            disposable(this.BindCommand(ViewModel,
                viewmodel => viewmodel.HandleAddEvents,
                view => view.AddMenuItem));

            // toggle the filter from the catalog grid
            disposable(DaliLibraryDeviceCatalogDataGrid.Events().KeyDown
                .Where(k => k.Key == Key.OemComma)
                .Do(_ => ViewModel.FilterViewModel.IsFilterOpen = !ViewModel.FilterViewModel.IsFilterOpen)
                .Subscribe());

            // add from context menu
            disposable(this.BindCommand(ViewModel,
                viewmodel => viewmodel.Add,
                view => view.AddDeviceContextMenu));

            // show context menu items only when a device is selected
            disposable(this.OneWayBind(ViewModel,
                viewmodel => viewmodel.IsDeviceSelected,
                view => view.AddDeviceContextMenu.Visibility,
                x => x ? Visibility.Visible : Visibility.Collapsed));

            // The multiple-add context entry follows the same visibility rule as the single-add
            // entry above.
            disposable(this.OneWayBind(ViewModel,
                viewmodel => viewmodel.IsDeviceSelected,
                view => view.AddMultipleDeviceContextMenu.Visibility,
                x => x ? Visibility.Visible : Visibility.Collapsed));

            // disable device catalog devices if max channels reached
            disposable(this.OneWayBind(ViewModel,
                viewmodel => viewmodel.IsMaxChannelsReached,
                view => view.AddDeviceContextMenu.IsEnabled,
                x => !x));

            // Both context entries and the add menu item are disabled together while
            // IsMaxChannelsReached is true.
            disposable(this.OneWayBind(ViewModel,
                viewmodel => viewmodel.IsMaxChannelsReached,
                view => view.AddMultipleDeviceContextMenu.IsEnabled,
                x => !x));

            disposable(this.OneWayBind(ViewModel,
                viewmodel => viewmodel.IsMaxChannelsReached,
                view => view.AddMenuItem.IsEnabled,
                x => !x));

            // add multiple items
            disposable(this.BindCommand(ViewModel,
                viewmodel => viewmodel.ShowMultipleWindow,
                view => view.AddMultipleDeviceContextMenu));

            // The context entry and the button both run the same ShowMultipleWindow command.
            disposable(this.BindCommand(ViewModel,
                viewmodel => viewmodel.ShowMultipleWindow,
                view => view.AddmultipledeviceButton));

            // add multiple items window
            disposable(Interactions.DisplaySecondaryWindow.RegisterHandler(interaction => this.HandleDisplaySecondaryWindow(interaction)));
        }

        /// <summary>
        /// Answers only AddMultipleDaliDevices requests; any other window type is left without
        /// output for other handlers of the interaction.
        /// </summary>
        private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object?> interaction)
        {
            Log.Trace($"Entered {nameof(HandleDisplaySecondaryWindow)}()");

            if (interaction.Input.WindowType == SecondaryWindow.AddMultipleDaliDevices)
            {
                // WindowParameters is read by position and needs at least eight entries. The first
                // five are passed unchanged and the last three are unboxed to int, so a missing
                // index throws, and a boxed value that is not an int throws InvalidCastException.
                var window = new AddMultipleDaliDeviceWindow
                {
                    ViewModel = new AddMultipleDaliDeviceViewModel(
                        interaction.Input.WindowParameters[0],
                        interaction.Input.WindowParameters[1],
                        interaction.Input.WindowParameters[2],
                        interaction.Input.WindowParameters[3],
                        interaction.Input.WindowParameters[4],
                        (int)interaction.Input.WindowParameters[5],
                        (int)interaction.Input.WindowParameters[6],
                        (int)interaction.Input.WindowParameters[7]),
                    Owner = Window.GetWindow(this)
                };

                // ShowDialog blocks until the window closes and returns a nullable bool, which
                // becomes the interaction's output.
                var result = window.ShowDialog();

                interaction.SetOutput(result);
            }

            Log.Trace($"Exited {nameof(HandleDisplaySecondaryWindow)}()");
        }
        /// <summary>
        /// Opens the multiple-add popup and marks the click handled so it stops routing further.
        /// </summary>
        private void AddMenuItem_DropDownClick(object sender, RoutedEventArgs e)
        {
            AddMultipleDevicePopup.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Starts a drag only when the left press began on the grid, the button is still down, the
        /// pointer is over cell text, a device is selected and the channel limit is not reached.
        /// The data object carries a Unit marker plus the HandleAddEvents command under the
        /// Serializable format, so a drop target can run the add.
        /// </summary>
        private void DaliLibraryDeviceCatalogDataGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed &&
                dragstart && e.OriginalSource is System.Windows.Controls.TextBlock &&
                ViewModel.SelectedCatalogDevice is not null &&
                ViewModel.IsMaxChannelsReached == false)
            {
                var dragData = new DataObject();
                dragData.SetData(typeof(Unit), Unit.Default);
                dragData.SetData(DataFormats.Serializable, ViewModel.HandleAddEvents);
                // DoDragDrop blocks until the drag ends, with QueryContinueDrag below deciding
                // when to drop or cancel.
                DragDrop.DoDragDrop(DaliLibraryDeviceCatalogDataGrid, dragData, DragDropEffects.Copy);
            }
        }

        // Handle catalog device double-clicking.
        private void DaliLibraryDeviceCatalogDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Applies the same cell-text and channel-limit checks as dragging. Subscribe is
            // required because a ReactiveCommand's Execute does nothing until subscribed.
            if (e.OriginalSource is System.Windows.Controls.TextBlock && ViewModel.IsMaxChannelsReached == false)
            {
                ViewModel.HandleAddEvents.Execute().Subscribe();
            }
        }

        // To prevent datagrid column sorting when details column is resized.
        private void DaliDataGridColumnHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Stops the double-click from reaching the header's own handling.
            e.Handled = true;
        }

        /// <summary>
        /// True from a left press on the grid until release, drop or cancel, and read by
        /// PreviewMouseMove to decide whether a drag may begin.
        /// </summary>
        private bool dragstart = false;

        private void DaliLibraryDeviceCatalogDataGrid_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // With Escape down the drag is cancelled; with no button or modifier held it is dropped.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                // Clearing the flag keeps later moves from starting a new drag until the button is
                // pressed again.
                e.Action = DragAction.Cancel;
                dragstart = false;
            }
            else if (e.KeyStates == DragDropKeyStates.None)
            {
                // KeyStates of None means the mouse button was released, so the drag is completed
                // as a drop.
                e.Action = DragAction.Drop;
                dragstart = false;
            }
        }

        private void DaliLibraryDeviceCatalogDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event is used so the flag is set even if a child element handles the
            // press.
            dragstart = true;
        }

        private void DaliLibraryDeviceCatalogDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A plain click with no drag clears the flag here, so a later move without a press
            // cannot start a drag.
            dragstart = false;
        }
    }
}
