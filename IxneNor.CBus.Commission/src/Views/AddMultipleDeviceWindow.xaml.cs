using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for AddMultipleDeviceWindow.xaml
/// </summary>
public partial class AddMultipleDeviceWindow
{
    #region Ctor

    /// <summary>
    ///     Constructor
    /// </summary>
    public AddMultipleDeviceWindow()
    {
        InitializeComponent();

        // Bindings made in ViewActivated are passed to the activation scope, so they are disposed
        // when the view deactivates.
        this.WhenActivated(disposables => ViewActivated(disposables));
    }

    #endregion

    #region Method

    /// <summary>
    ///     Sets up the bindings and commands when the view is activated
    /// </summary>
    /// <param name="disposables"></param>
    public void ViewActivated(Action<IDisposable> disposables)
    {
        // These text boxes are read-only in the XAML, so only values from the view model appear
        // here.
        disposables(
            this.Bind(ViewModel,
                viewModel => viewModel.Description,
                view => view.DescriptionTextBox.Text));
        disposables(
            this.Bind(ViewModel,
                viewModel => viewModel.CatalogueNumber,
                view => view.CatalogueNumberTextBox.Text));
        disposables(
            this.Bind(ViewModel,
                viewModel => viewModel.UnitType,
                view => view.UnitTypeTextBox.Text));

        disposables(
            this.OneWayBind(ViewModel,
                viewModel => viewModel.AddMultipleCatalogDeviceModels,
                view => view.DeviceListGrid.ItemsSource));

        disposables(
            this.OneWayBind(ViewModel,
                viewModel => viewModel.QuantityToAddList,
                view => view.QuantityComboBox.ItemsSource));

        disposables(
            this.Bind(ViewModel,
                viewModel => viewModel.QuantityToAdd,
                view => view.QuantityComboBox.SelectedItem));

        disposables(this.Bind(ViewModel,
            viewmodel => viewmodel.IsEnableQuantityToAddSelection,
            view => view.QuantityComboBox.IsEnabled));

        //Search text only controls
        disposables(
            this.OneWayBind(ViewModel,
                viewmodel => viewmodel.LibraryUnits,
                view => view.AutotextBox.ItemsSource));

        disposables(
            this.Bind(ViewModel,
                viewmodel => viewmodel.SelectedSearchedCatalogDevice,
                view => view.AutotextBox.Text));

        disposables(
            this.Bind(ViewModel,
                viewmodel => viewmodel.Devicecount,
                view => view.DeviceListCountLabel.Text));
        disposables(
            this.Bind(ViewModel,
                viewmodel => viewmodel.TotalCBusDevices,
                view => view.TotalCBusDevicesTextBlock.Text));

        // SelectedDevice holds a row index, not a device object, so it must stay in range of the
        // grid's rows. -1 means no selection.
        disposables(
            this.Bind(ViewModel,
                viewmodel => viewmodel.SelectedDevice,
                view => view.DeviceListGrid.SelectedIndex));
        disposables(
            this.Bind(ViewModel,
                viewModel => viewModel.IsSelectedAll,
                view => view.SelectAllDeviceCheckBox.IsChecked));

        disposables(this.Bind(this.ViewModel,
            viewmodel => viewmodel.IsEnabledDeleteDevice,
            view => view.DeleteDevice.IsEnabled));

        disposables(this.Bind(this.ViewModel,
            viewmodel => viewmodel.IsEnabledAddDevice,
            view => view.AddMultipleDeviceButton.IsEnabled));

        this.BindCommand(
            this.ViewModel,
            viewModel => viewModel.Delete,
            view => view.DeleteDevice);

        this.BindCommand(
            this.ViewModel,
            viewModel => viewModel.Add,
            view => view.AddMultipleDeviceButton);

        this.BindCommand(
            this.ViewModel,
            viewModel => viewModel.Cancel,
            view => view.CancelButton);

        // Both Add and Cancel close the window once the command runs; the view model decides what
        // Add does with the list first.
        this.ViewModel.Add
            .Subscribe(_ => Close());

        this.ViewModel.Cancel
            .Subscribe(_ => Close());
    }

    private void QuantityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        QuantityComboBox.SelectedIndex = 0;
    }

    /// <summary>
    /// Triggers the add Button to change Address Selection within the Datagrid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CmbColumnAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // The selected address is turned back into a number from its text. A value that does
            // not parse throws, and the catch below logs it, so the available-address list is left
            // unchanged.
            if (e.Source is Selector && ((Selector)e.Source).SelectedItem != null)
                ViewModel.UpdateAvailableaddressListAfterSelection(int.Parse(((Selector)e.Source).SelectedItem.ToString()));
        }
        catch (Exception exception)
        {
            Log.Error(exception);
        }
    }

    /// <summary>
    /// Method to stop Focusing/Change of focus of Device Name property
    /// when in edit mode with invalid characters
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        try
        {
            if (Validation.GetHasError(sender as FrameworkElement))
            {
                try
                {
                    var myDataGridCell = (TextBox)sender;
                    myDataGridCell.IsTabStop = true;
                }
                catch (Exception)
                {
                    var myDataGrid = (TextBox)sender;
                    myDataGrid.Focus();
                }
            }
            else
            {
                //Commit the name if textbox has no error
                {
                    if (ViewModel is IEditableObject modelView)
                    {
                        // The view model's edit is ended before the grid commit, so the name is
                        // accepted before the cell leaves edit mode.
                        modelView.EndEdit();
                    }

                    DeviceListGrid.CommitEdit();
                }
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception);
        }
    }

    /// <summary>
    ///  On Escape in device Name cell, cancel the edit.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ObjectNameEditTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            //To stop edit mode with invalid character on device name 
            if (e.Key == Key.Escape)
            {
                // The view model's edit is cancelled before the grid's, so the pending name is
                // rolled back before the cell leaves edit mode.
                if (ViewModel is IEditableObject modelView)
                {
                    modelView.CancelEdit();
                }

                DeviceListGrid.CancelEdit();

                // Handled keeps the grid from acting on the same Escape key after the edit has
                // already been cancelled here.
                e.Handled = true;
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception);
        }
    }

    /// <summary>
    /// On begin edit device name cell only call begin edit else cancel the edit.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DeviceListGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        try
        {
            // The column is found by its header text, so this string must match the Header of the
            // name column in the XAML. If the header is renamed, no begin-edit call is made.
            if (((DataGrid)sender).CurrentCell.Column != null && ((((DataGrid)sender).CurrentCell.Column.Header).ToString() == "Device Name"))
            {
                // If the view model implements IEditableObject, the call goes through that
                // interface; otherwise its own BeginEdit is used.
                if (ViewModel is IEditableObject modelView)
                {
                    modelView.BeginEdit();
                }
                else
                {
                    ViewModel.BeginEdit();
                }
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception);
        }
    }

    /// <summary>
    /// on selection change if device name cell and any error on change of selection force to selected row also focus to textbox with error.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DeviceListGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            try
            {
                if (((DataGrid)sender).CurrentCell.Column != null && Keyboard.FocusedElement is TextBox myDataGridCell)
                {
                    if (Validation.GetHasError(myDataGridCell))
                    {
                        e.Handled = true;

                        myDataGridCell.Focus();
                        myDataGridCell.CaptureMouse();
                    }
                    else
                    {
                        e.Handled = false;
                        myDataGridCell.ReleaseMouseCapture();
                    }
                }

                // This uses the same header match as the BeginningEdit handler, so keep both
                // strings in step with the XAML.
                if (((DataGrid)sender).CurrentCell.Column != null && (((DataGrid)sender).CurrentCell.Column.Header).ToString() == "Device Name")
                    ViewModel.BeginEdit();
            }
            catch (Exception exception)
            {
                e.Handled = true;
                Log.Error(exception);
            }
        }
        finally
        {
            // Runs even after a failure above. While the view model reports an error row (anything
            // but -1), the grid is pulled back to that row, so the user cannot move to another
            // device until its name is valid.
            if (ViewModel.SelectedErrorRow != -1)
                DeviceListGrid.SelectedIndex = ViewModel.SelectedErrorRow;
        }
    }

    /// <summary>
    /// As stop lost focus when any invalid character is there..
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ObjectNameEditTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        try
        {
            var myDataGridCell = (TextBox)sender;
            // Marking the event handled cancels the focus move while the name has a validation
            // error. Capturing the mouse sends clicks elsewhere back to this box until the error
            // is cleared.
            if (Validation.GetHasError(sender as FrameworkElement))
            {
                e.Handled = true;
                myDataGridCell.Focus();
                myDataGridCell.CaptureMouse();
            }
            else
            {
                e.Handled = false;
                myDataGridCell.ReleaseMouseCapture();
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception);
        }
    }

    /// <summary>
    /// Handle all cell value changed event
    /// After done any text entry to check invalid characters
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ObjectNameEditTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            var myDataGridCell = (TextBox)sender;
            //Check text entry error when not add enabled..
            if (Validation.GetHasError(sender as FrameworkElement) || !ViewModel.IsEnabledAddDevice)
            {
                e.Handled = true;
                myDataGridCell.Focus();
                myDataGridCell.CaptureMouse();
            }
            else
            {
                e.Handled = false;
                myDataGridCell.ReleaseMouseCapture();
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception);
        }
    }

    #endregion
}
