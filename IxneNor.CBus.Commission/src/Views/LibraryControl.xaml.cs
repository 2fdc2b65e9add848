/*
 * Code-behind for a ReactiveUI WPF view that shows a device catalog grid. When the view activates,
 * it binds the view model's filter, search text, catalog list, selection and add commands to the
 * controls, runs the Load command, and answers requests to open the add-multiple-device dialog.
 * The selected device can be added by double click or by dragging. A dragstart flag is set on a
 * left press in the grid and cleared on release, drop or cancel, and a mouse move starts
 * DoDragDrop only while it is set. Most add controls follow IsMaxDeviceReached, and a right click
 * or a selection change resets that flag through UpdateMaxNumDeviceReachedStatus(false).
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using DataFormats = System.Windows.DataFormats;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Views
{
/// <summary>
///    Reactive library view
/// </summary>
public partial class LibraryControl
{
    /// <summary>
    /// True from a left press in the grid until the button is released or the drag ends;
    /// PreviewMouseMove starts a drag only while it is set.
    /// </summary>
    private bool dragstart;

    /// <summary>
    ///    Constructor
    ///    <para>Created new <see cref="ReactiveUI" /> based view to be populated by the populated ViewModel</para>
    /// </summary>
    public LibraryControl()
    {
        Log.Trace("Entered constructor");
        this.InitializeComponent();
        // Assigns whatever ViewModel holds at construction; a later change to ViewModel is not
        // copied into DataContext by this line.
        this.DataContext = this.ViewModel;
        // Bindings are made only on activation, and each subscription goes to the disposable
        // callback so that it is released on deactivation.
        this.WhenActivated(disposable => this.ViewActivated(disposable));
        Log.Trace("Exited constructor");
    }

    /// <summary>
    ///    View activation bindings and Initialisation
    /// </summary>
    private void ViewActivated(Action<IDisposable> disposable)
    {
        Log.Trace("Entered ViewActivated");
        if (disposable is null) throw new ArgumentNullException(nameof(disposable));

        // Two-way binding hands the filter view model to the child filter control, and the search
        // box then binds two-way to that same filter's SearchText.
        disposable(this.Bind(this.ViewModel, viewmodel => viewmodel.FilterViewModel, view => view.LibraryFilterControl.ViewModel));

        disposable(this.Bind(this.ViewModel, viewmodel => viewmodel.FilterViewModel.SearchText,
            view => view.SearchTextBox.Text));
        // Each value Load takes, including its first, is executed. SelectMany flattens the
        // execution, and Subscribe keeps it running until deactivation with the results ignored.
        disposable(this.WhenAnyValue(x => x.ViewModel.Load).SelectMany((x => x.Execute())).Subscribe());

        disposable(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.LibraryUnits,
                view => view.LibraryDeviceCatalogDataGrid.ItemsSource));

        disposable(this.Bind(this.ViewModel, viewmodel => viewmodel.SelectedCatalogDevice,
            view => view.LibraryDeviceCatalogDataGrid.SelectedItem));

        disposable(this.BindCommand(this.ViewModel, viewmodel => viewmodel.HandleAddEvents,
            view => view.AddMenuItem));

        // The comma key in the grid toggles IsFilterOpen, as a FilterMenuItem click does below.
        // That flag drives the popup's IsOpen two-way and highlights the menu item one-way.
        disposable(this.LibraryDeviceCatalogDataGrid.Events()
            .KeyDown.Where(k => k.Key is Key.OemComma).Do(_ =>
             this.ViewModel.FilterViewModel.IsFilterOpen = !this.ViewModel.FilterViewModel.IsFilterOpen).Subscribe());

        disposable(this.FilterMenuItem.Events().Click.Do(_ =>
            this.ViewModel.FilterViewModel.IsFilterOpen = !this.ViewModel.FilterViewModel.IsFilterOpen).Subscribe());

        disposable(this.Bind(this.ViewModel, x => x.FilterViewModel.IsFilterOpen,
                x => x.FilterPopupButton.IsOpen));

        disposable(this.OneWayBind(this.ViewModel, x => x.FilterViewModel.IsFilterOpen,
            x => x.FilterMenuItem.IsHighlighted));

        disposable(this.BindCommand(this.ViewModel, viewmodel => viewmodel.Add,
            view => view.AddDeviceContextMenu));

        // With IsWiredBridgeDeviceSelected true, the single and multiple add entries collapse and
        // the network bridge entry shows; with false the reverse holds.
        disposable(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.IsWiredBridgeDeviceSelected,
            view => view.AddDeviceContextMenu.Visibility,
            x => x ? Visibility.Collapsed : Visibility.Visible));

        disposable(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.IsWiredBridgeDeviceSelected,
            view => view.AddMultipleDeviceContextMenu.Visibility,
            x => x ? Visibility.Collapsed : Visibility.Visible));

        // All four add controls are disabled while IsMaxDeviceReached is true.
        disposable(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.IsMaxDeviceReached,
            view => view.AddDeviceContextMenu.IsEnabled, x => !x));

        disposable(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.IsMaxDeviceReached,
            view => view.AddMultipleDeviceContextMenu.IsEnabled, x => !x));

        disposable(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.IsMaxDeviceReached,
            view => view.AddNetworkDeviceContextMenu.IsEnabled, x => !x));

        disposable(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.IsMaxDeviceReached,
            view => view.AddMenuItem.IsEnabled, x => !x));

        disposable(this.BindCommand(this.ViewModel, viewmodel => viewmodel.AddNetworkBridge,
            view => view.AddNetworkDeviceContextMenu));

        // One ShowMultipleWindow command serves both the context menu entry and the button.
        disposable(this.BindCommand(this.ViewModel, viewmodel => viewmodel.ShowMultipleWindow,
            view => view.AddMultipleDeviceContextMenu));

        disposable(this.BindCommand(this.ViewModel, viewmodel => viewmodel.ShowMultipleWindow,
            view => view.AddmultipledeviceButton));

        disposable(this.OneWayBind(this.ViewModel, viewmodel => viewmodel.IsWiredBridgeDeviceSelected,
            view => view.AddNetworkDeviceContextMenu.Visibility,
            x => x ? Visibility.Visible : Visibility.Collapsed));

        // Handler on the shared DisplaySecondaryWindow interaction; this view answers it only
        // while active.
        disposable(Interactions.DisplaySecondaryWindow.RegisterHandler(interaction =>
            this.HandleDisplaySecondaryWindow(interaction)));
    }

    private void HandleDisplaySecondaryWindow(
        IInteractionContext<SecondaryWindowArgs, object> interaction)
    {
        Log.Trace("Entered HandleDisplaySecondaryWindow()");

        // Only AddMultipleDevice requests are handled; for any other window type no output is set
        // here.
        if (interaction.Input.WindowType == SecondaryWindow.AddMultipleDevice)
        {
            var parameters = interaction.Input.WindowParameters;
            // WindowParameters needs at least six entries: positions 0 to 4 are passed as they are
            // and the sixth is cast to int. The owner is the hosting window, so the dialog is
            // modal over it.
            var view = new AddMultipleDeviceWindow
            {
                ViewModel = new AddMultipleDeviceViewModel(parameters[0],
                    parameters[1], parameters[2],
                    parameters[3],
                    parameters[4], (int)parameters[5]),
                Owner = Window.GetWindow(this)
            };

            var result = view.ShowDialog();
            // The nullable bool from ShowDialog becomes the interaction output.
            interaction.SetOutput(result);
        }

        Log.Trace("Exited HandleDisplaySecondaryWindow()");
    }

    private void AddMenuItem_DropDownClick(object sender, RoutedEventArgs e)
    {
        // The popup opens only when no bridge device is selected, but the click is marked handled
        // either way.
        if (!this.ViewModel.IsBridgeDeviceSelected)
        {
            this.AddMultipleDevicePopup.IsOpen = true;
        }

        e.Handled = true;
    }

    private void LibraryDeviceCatalogDataGrid_PreviewMouseMove(object sender, MouseEventArgs e) //DRAG
    {
        // A drag needs all of these: the left button held, a press that began in the grid, the
        // pointer over a TextBlock, a selected catalog device, and the limit not reached.
        if (e.LeftButton != MouseButtonState.Pressed ||
            !this.dragstart ||
            e.OriginalSource is not TextBlock ||
            this.ViewModel.SelectedCatalogDevice == null ||
            this.ViewModel.IsMaxDeviceReached)
            return;
        var dataObject = new DataObject();
        // The data object carries a Unit marker under the Unit type and the HandleAddEvents
        // command under the Serializable format, offered as a copy.
        dataObject.SetData(typeof(Unit), Unit.Default);
        dataObject.SetData(DataFormats.Serializable, this.ViewModel.HandleAddEvents);
        DragDrop.DoDragDrop(this.LibraryDeviceCatalogDataGrid, dataObject, DragDropEffects.Copy);
    }

    private void LibraryDeviceCatalogDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) //DOUBLE CLICK TO ADD
    {
        // Double clicked on 'TextBlock'
        if (e.OriginalSource is TextBlock && !this.ViewModel.IsMaxDeviceReached)
            this.ViewModel.HandleAddEvents.Execute().Subscribe();
    }

    private void DataGridColumnHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Marks a header double click as handled so that it goes no further.
        e.Handled = true;
    }

    private void LibraryDeviceCatalogDataGrid_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
    {
        // With Escape down the drag is cancelled; with no button or modifier held it is dropped.
        // Either way the flag is cleared so a later move cannot restart it.
        if (Keyboard.IsKeyDown(Key.Escape))
        {
            e.Action = DragAction.Cancel;
            this.dragstart = false;
        }
        else if (e.KeyStates == DragDropKeyStates.None)
        {
            e.Action = DragAction.Drop;
            this.dragstart = false;
        }
    }

    private void LibraryDeviceCatalogDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Set in the tunnelling preview stage, so the flag is recorded before child elements
        // handle the press.
        this.dragstart = true;
    }

    private void LibraryDeviceCatalogDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Cleared on release, so a later move without a new press cannot start a drag.
        this.dragstart = false;
    }

    private void LibraryDeviceCatalogDataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A right click, like a selection change below, clears the max-reached flag, which
        // re-enables the add controls bound above.
        this.ViewModel.UpdateMaxNumDeviceReachedStatus(false);
    }

    private void LibraryDeviceCatalogDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.ViewModel.UpdateMaxNumDeviceReachedStatus(false);
    }
}
}
