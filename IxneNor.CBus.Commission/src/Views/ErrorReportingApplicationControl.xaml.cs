/*
 * Code-behind for a WPF view that shows device, channel and error rows in a data grid, with a
 * popup for adding many devices and channels at once, and keyboard and mouse handling for adding
 * and editing rows in place. The constructor attaches grid and mouse handlers for the control's
 * whole lifetime. Each activation runs ViewActivated, which binds the view model, copies command
 * CanExecute states into fields and builds the column-to-sort map. Enter, Tab and clicks outside
 * the new row all lead to SaveNewDeviceChannel, whose flag lets one save run at a time. Header
 * clicks and sort-menu clicks both use the column-to-sort map.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using JaldeMex.BrandIdentity.Controls.Extensions;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace IxneNor.CBus.Commission.Views
{
    public partial class ErrorReportingApplicationControl : BaseReactiveView<ErrorReportingApplicationViewModel>
    {
        /// <summary>
        /// Latest CanExecute of EnterDeviceChannelAddMode, copied in ViewActivated. The Tab handler
        /// reads it so it runs the command only when allowed. It stays false until the first value
        /// arrives.
        /// </summary>
        private bool canenterdevicechanneladdmode;
        /// <summary>
        /// Stays true from the start of a save until the SaveNewDeviceChannel command emits (see
        /// ViewActivated) or the execute fails. While it is true, SaveNewDeviceChannel ignores
        /// further requests.
        /// </summary>
        private volatile bool savingdevicechannel = false;
        /// <summary>
        /// Latest CanExecute of DeleteDeviceChannels. The Delete key handler reads it instead of
        /// querying the command.
        /// </summary>
        private volatile bool candeletedevicechannels = false;
        /// <summary>
        /// Maps each sortable template column to its ascending and descending sort containers. It
        /// is null until ConfigureDeviceSorting runs on activation, and rebuilt on each activation.
        /// </summary>
        private Dictionary<DataGridTemplateColumn, ErrorDeviceSortColumnContainers> devicescolumnsortcontainers;

        public ErrorReportingApplicationControl()
        {
            InitializeComponent();

            // These handlers are attached once here, not per activation, so they outlive any
            // single view model binding.
            DeviceListChannelAndErrorDataGrid.SelectedCellsChanged += DeviceListChannelAndErrorDataGrid_SelectedCellsChanged;
            DeviceListChannelAndErrorDataGrid.LoadingRow += DeviceListChannelAndErrorDataGrid_LoadingRow;
            DeviceListChannelAndErrorDataGrid.PreviewKeyDown += DeviceListChannelAndErrorDataGrid_PreviewKeyDown;
            MouseUp += ErrorReportingApplicationControl_MouseUp;

            // Bindings made in ViewActivated are handed to the disposable callback, so they are
            // removed on deactivation and made again on the next activation.
            this.WhenActivated(disposable => ViewActivated(disposable));
        }

        private void ViewActivated(Action<IDisposable> disposable)
        {
            disposable(this.OneWayBind(ViewModel, vm => vm.Title, v => v.WorkspaceTitle.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.CheckableDeviceChannels.CheckAllState, v => v.SelectAllDeviceListChannelAndErrorCheckBox.IsChecked));
            disposable(this.OneWayBind(ViewModel, vm => vm.IsDeviceListChannelAndErrorSelectionEnabled, v => v.SelectAllDeviceListChannelAndErrorCheckBox.IsEnabled));
            disposable(this.OneWayBind(ViewModel, vm => vm.DeviceChannelsSortParameters.SortItems, v => v.DeviceListChannelAndErrorSortMenuItem.ItemsSource));
            // Reads the sort containers from ViewModel, so it must run here, where ViewModel is
            // set.
            ConfigureDeviceSorting(disposable);

            disposable(this.OneWayBind(ViewModel, x => x.DeviceListChannelAndErrorsTitle, x => x.DeviceListChannelAndErrorTitleTextBlock.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.DeviceChannels, v => v.DeviceListChannelAndErrorDataGrid.ItemsSource));
            // The toolbar menu is usable only while the add-multiple popup is closed. That value
            // comes from the throttled helper set up further down.
            disposable(this.OneWayBind(ViewModel, vm => vm.IsAddMultiplePopupClosed, v => v.DeviceListChannelAndErrorMenu.IsEnabled));

            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleAvailableDeviceAddresses, v => v.AddDeviceIDComboBox.ItemsSource));
            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleAvailableChannelAddresses, v => v.AddChannelStartAddressComboBox.ItemsSource));
            // Two-way bindings: the stepper's value and its upper limit both come from the view
            // model, and edits flow back.
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelCount, v => v.AddChannelCountStepper.Value));
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelsAvailableCount, v => v.AddChannelCountStepper.Maximum));

            // Only selection changes that add an item feed back to the view model. Clearing the
            // selection, for example when ItemsSource is replaced, does not push an empty value
            // into AddMultipleDeviceStartAddress.
            IObservable<SelectionChangedEventArgs> startaddressselctionchanged = AddDeviceIDComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0);
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleDeviceStartAddress, v => v.AddDeviceIDComboBox.SelectedValue, startaddressselctionchanged));

            IObservable<SelectionChangedEventArgs> channelstartaddressselctionchanged = AddChannelStartAddressComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0);
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelStartAddress, v => v.AddChannelStartAddressComboBox.SelectedValue, channelstartaddressselctionchanged));

            // AddMultipleDeviceExists switches between two groups. When true, the prefix, new-name
            // box and previews are hidden and the existing device name is shown. When false, the
            // reverse. Hidden keeps each element's layout space.
            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.DeviceNamePrefixTextBlock.Visibility, (refresh) => refresh ? Visibility.Hidden : Visibility.Visible));
            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.AddDeviceNameTextBox.Visibility, (refresh) => refresh ? Visibility.Hidden : Visibility.Visible));
            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.PreviewDeviceNameText.Visibility, (refresh) => refresh ? Visibility.Hidden : Visibility.Visible));
            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.PreviewDeviceText.Visibility, (refresh) => refresh ? Visibility.Hidden : Visibility.Visible));
            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.DeviceNameTextBlock.Visibility, (refresh) => refresh ? Visibility.Visible : Visibility.Hidden));
            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.ExisitngDeviceName.Visibility, (refresh) => refresh ? Visibility.Visible : Visibility.Hidden));

            // The conflict marker is visible only while there is a validation error, and its
            // tooltip carries the message.
            disposable(this.OneWayBind(ViewModel, vm => vm.HasAddMultipleValidationError, v => v.ConflictTextBox.Visibility, (haserror) => haserror ? Visibility.Visible : Visibility.Hidden));
            disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleValidationErrorMessage, v => v.ConflictTextBox.ToolTip));
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleDeviceName, v => v.ExisitngDeviceName.Text));

            disposable(this.Bind(ViewModel, vm => vm.AddMultipleDeviceNamePrefix, v => v.AddDeviceNameTextBox.Text));
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleDevicePreviewName, v => v.PreviewDeviceText.Text));
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleDevicePreviewName, v => v.PreviewDeviceText.ToolTip));

            // With these paths, SelectedValue is the option's SelectedValue property rather than
            // the whole option object, and the list shows DisplayValue.
            MultipleDeviceTypeComboBox.DisplayMemberPath = "DisplayValue";
            MultipleDeviceTypeComboBox.SelectedValuePath = "SelectedValue";
            disposable(this.OneWayBind(ViewModel, vm => vm.CanEnableAddMultipleDeviceTypeComboBox, v => v.MultipleDeviceTypeComboBox.IsEnabled));
            disposable(this.OneWayBind(ViewModel, vm => vm.AvailableComboBoxDeviceTypeOptions, v => v.MultipleDeviceTypeComboBox.ItemsSource));
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleErrorDeviceType, v => v.MultipleDeviceTypeComboBox.SelectedValue));

            disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelNamePrefix, v => v.AddChannelNameTextBox.Text));
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelPreviewName, v => v.PreviewChannelText.Text));
            disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelPreviewName, v => v.PreviewChannelText.ToolTip));

            // The popup's IsOpen is inverted and throttled by 0.4 seconds on the dispatcher before
            // it becomes IsAddMultiplePopupClosed. For example, if the popup closes at time 0, the
            // menu is enabled again about 0.4 seconds later. Openings are delayed the same way.
            ViewModel.isaddmultiplepopupclosedhelper = this.WhenAnyValue(x => x.AddMultipleDeviceListChannelAndErrorPopup.IsOpen).Select(x => !x).Throttle(TimeSpan.FromSeconds(0.4), ViewModel.SchedulerService.Dispatcher).ToProperty(ViewModel, x => x.IsAddMultiplePopupClosed);
            // Runs the Refresh command each time the view model's Refresh command changes,
            // including its first value on activation.
            disposable(this.WhenAnyValue(x => x.ViewModel.Refresh).SelectMany(command => command.Execute()).Subscribe());
            disposable(this.BindCommand(ViewModel, vm => vm.EnterDeviceChannelAddMode, v => v.AddDeviceListChannelAndErrorMenuItem));
            disposable(this.BindCommand(ViewModel, vm => vm.DeleteDeviceChannels, v => v.DeleteDeviceListChannelAndErrorContextMenuItem));
            disposable(this.BindCommand(ViewModel, vm => vm.DeleteDeviceChannels, v => v.DeleteDeviceListChannelAndErrorMenuItem));
            disposable(this.BindCommand(ViewModel, vm => vm.SaveMultipleDeviceChannels, v => v.AddMultipleChannelButton));


            // These subscriptions keep the three fields above up to date for the keyboard
            // handlers. Any result from SaveNewDeviceChannel reopens the save guard.
            disposable(this.WhenAnyObservable(x => x.ViewModel.EnterDeviceChannelAddMode.CanExecute).Subscribe(x => canenterdevicechanneladdmode = x));
            disposable(this.WhenAnyObservable(x => x.ViewModel.SaveNewDeviceChannel).Subscribe(_ => savingdevicechannel = false));
            disposable(this.WhenAnyObservable(x => x.ViewModel.DeleteDeviceChannels.CanExecute).Subscribe(a => candeletedevicechannels = a));

            // Checked and Unchecked both go to one handler, which reads the box's current state.
            disposable(SelectAllDeviceListChannelAndErrorCheckBox.Events().Checked.Subscribe(e => OnSelectAllDeviceChannelsClicked(e)));
            disposable(SelectAllDeviceListChannelAndErrorCheckBox.Events().Unchecked.Subscribe(e => OnSelectAllDeviceChannelsClicked(e)));

            // A click whose source is the grid's ScrollViewer, meaning empty grid space rather
            // than a cell, clears all checks and selection and refocuses the grid.
            disposable(DeviceListChannelAndErrorDataGrid.Events().PreviewMouseLeftButtonUp.Where(e => e.OriginalSource is ScrollViewer).Subscribe(e =>
            {
                ViewModel.CheckableDeviceChannels.SetCheckState(false);
                DeviceListChannelAndErrorDataGrid.ClearSelectedItems();
                DeviceListChannelAndErrorDataGrid.UnselectAll();
                DeviceListChannelAndErrorDataGrid.UnselectAllCells();
                DeviceListChannelAndErrorDataGrid.Focus();

                // During an inline edit the click is left unhandled, so the control's MouseUp
                // handler can still receive it and decide whether to save the new row.
                if (!ViewModel.IsDeviceListChannelEditing)
                {
                    e.Handled = true;
                }
            }));

            // The view side of this IsBusy binding is the grid itself. Setting it from the view
            // model turns the grid's busy overlay on or off, and reading it back returns the
            // overlay state.
            disposable(this.Bind(ViewModel, vm => vm.IsBusy, view => view.DeviceListChannelAndErrorDataGrid,
                (vmValue) =>
                {
                    DeviceListChannelAndErrorDataGrid.SetBusyOverlayIsBusy(vmValue);
                    return DeviceListChannelAndErrorDataGrid;
                },
                (view) =>
                {
                    return DeviceListChannelAndErrorDataGrid.GetBusyOverlayIsBusy();
                }
             ));


            var viewModel = this.WhenAnyValue(v => v.ViewModel);
            // Each time EnterDeviceChannelAddMode emits, the grid scrolls to the bottom.
            // SelectMany over the ViewModel value subscribes again whenever the view model
            // changes.
            disposable(viewModel.SelectMany(c => c.EnterDeviceChannelAddMode).Subscribe(c =>
            {
                this.DeviceListChannelAndErrorDataGrid.FindChild<ScrollViewer>()?.ScrollToBottom();
            }));
        }

        void OnSelectAllDeviceChannelsClicked(RoutedEventArgs e)
        {
            // Applies the box's new state to every checkable row. Marking the event handled stops
            // it from bubbling into the grid.
            ViewModel?.CheckableDeviceChannels.SetCheckState(((CheckBox)e.Source).IsChecked.Value);
            e.Handled = true;
        }

        private void AddDeviceListChannelAndErrorMenuItem_DropDownClick(object sender, RoutedEventArgs e)
        {
            // Opening the popup here also flips the throttled IsAddMultiplePopupClosed, which
            // disables the menu.
            AddMultipleDeviceListChannelAndErrorPopup.IsOpen = true;
            e.Handled = true;
        }

        private void DeviceListChannelAndErrorRowCancelClicked(object sender, MouseButtonEventArgs e)
        {
            // Dismisses the new row without saving.
            ViewModel.CancelDeviceChannelAddMode.Execute().Subscribe();
        }

        private void DeviceListChannelAndErrorDataGridCell_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    if (ViewModel?.IsDeviceListChannelEditing ?? false)
                    {
                        // True keeps add mode on after the save, so another new row can be
                        // entered.
                        SaveNewDeviceChannel(true);
                    }
                    break;

            }
        }

        /// <summary>
        /// One Enter can reach this twice: the grid's PreviewKeyDown and the cell's KeyDown both
        /// call it. The flag lets only the first Execute through, and it stays closed until
        /// SaveNewDeviceChannel emits a result or fails.
        /// </summary>
        private void SaveNewDeviceChannel(bool addanother)
        {
            // The lock makes checking and setting the flag one step for callers that lock on this
            // control.
            lock (this)
            {
                if (!savingdevicechannel && ViewModel != null)
                {
                    savingdevicechannel = true;
                    // The success callback is empty because the ViewActivated subscription resets
                    // the flag. Only the error path resets it here. ObserveOnDispatcher delivers
                    // that reset on the UI thread.
                    ViewModel?.SaveNewDeviceChannel.Execute(addanother).ObserveOnDispatcher().Subscribe(_ => { }, _ => savingdevicechannel = false);
                }
            }
        }

        private void DataGridCell_MouseDoubleClickDeviceName(object sender, MouseButtonEventArgs e)
        {
            // A double-click on an existing row's device name puts that row's name into edit mode
            // and marks the whole view as editing. Both flags are cleared again in CellEditEnding.
            if (sender is DataGridCell cell && cell.DataContext is DeviceChannelErrorRowModel wrapper)
            {
                wrapper.IsDeviceNameInEditMode = true;
                ViewModel.IsDeviceListChannelEditing = true;
            }
        }

        private void DataGridCell_MouseDoubleClickChannelName(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridCell cell && cell.DataContext is DeviceChannelErrorRowModel wrapper)
            {
                wrapper.IsChannelNameInEditMode = true;
                ViewModel.IsDeviceListChannelEditing = true;
            }
        }

        /// <summary>
        /// Selecting all text on focus means typing replaces the current value.
        /// </summary>
        private void TextGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void DeviceListChannelAndErrorDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // While editing, a cell selected in the new row gets keyboard focus on its text box,
            // or on its combo box if it has no text box. Selections in existing rows are left
            // alone.
            if (ViewModel.IsDeviceListChannelEditing)
            {
                foreach (DataGridCellInfo cell in e.AddedCells)
                {
                    if (cell.Item is DeviceChannelErrorRowModel device)
                    {
                    }
                    else if (cell.Item is NewDeviceChannelErrorRowModel)
                    {
                        FrameworkElement el = cell.Column.GetCellContent(cell.Item);
                        TextBox txt = el.FindChild<TextBox>();
                        if (txt != null)
                        {
                            txt.Focus();
                        }
                        else
                        {
                            ComboBox cbx = el.FindChild<ComboBox>();
                            if (cbx != null && cbx is ComboBox)
                            {
                                cbx.Focus();
                            }
                        }
                    }
                }
            }
            // When row selection is enabled, clicking any non-checkbox cell of an existing row
            // checks that row and unchecks all others. For example, with A and C checked, clicking
            // B's name cell leaves only B checked. Clicks in the checkbox column keep their own
            // toggle behavior.
            if (ViewModel.IsDeviceListChannelAndErrorSelectionEnabled)
            {
                foreach (DataGridCellInfo cell in e.AddedCells)
                {
                    // Checkbox column
                    if (cell.Column == DeviceListChannelAndErrorCheckBoxColumn)
                    {
                    }
                    else
                    {
                        if (cell.Item is DeviceChannelErrorRowModel item)
                        {
                            // Select only the item clicked
                            foreach (BaseDeviceChannelErrorRowModel deviceChannel in ViewModel.DeviceChannels)
                            {
                                deviceChannel.IsChecked = (deviceChannel == item);
                            }
                        }
                    }
                }
            }
        }

        private void DeviceListChannelAndErrorDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Cell content is not available until the row has loaded, so only new rows get a
            // one-off Loaded handler.
            if (e.Row.Item is NewDeviceChannelErrorRowModel)
            {
                e.Row.Loaded += DeviceListChannelAndErrorDataGrid_Row_Loaded;
            }
        }

        private void DeviceListChannelAndErrorDataGrid_Row_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not DataGridRow row)
            {
                return;
            }
            // Detaching first means a reused row container does not open the dropdown again on a
            // later load.
            row.Loaded -= DeviceListChannelAndErrorDataGrid_Row_Loaded;
            if (row.Item is NewDeviceChannelErrorRowModel && ViewModel.IsDeviceListChannelEditing)
            {
                if (row != null)
                {
                    // Opens the address dropdown of the new row so an address can be picked
                    // straight away. This happens only while editing.
                    var cellContent = DeviceListChannelAndErrorAddressColumn.GetCellContent(row.Item);
                    if (cellContent?.FindChild<ComboBox>() is ComboBox cbx)
                    {
                        cbx.IsDropDownOpen = true;
                    }
                }

            }
        }

        /// <summary>
        /// PreviewKeyDown sees keys before the cells do, so grid-wide shortcuts are handled here.
        /// </summary>
        private void DeviceListChannelAndErrorDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    ViewModel?.CancelDeviceChannelAddMode?.Execute().Subscribe();
                    break;
                case Key.Delete:
                    // Delete removes rows only when the command allows it and no existing row has
                    // a name open for editing. Otherwise, Delete inside a name box would delete
                    // rows instead of text.
                    if (candeletedevicechannels && !ViewModel.DeviceChannels.Any(x => x is DeviceChannelErrorRowModel wrapper && (wrapper.IsChannelNameInEditMode || wrapper.IsDeviceNameInEditMode)))
                    {
                        ViewModel?.DeleteDeviceChannels?.Execute().Subscribe();
                    }
                    break;
                case Key.Tab:
                    HandleDeviceChannelsDataGridTab(e);
                    break;
                case Key.Enter:
                    // When focus is on a dropdown item, Enter goes to the combo box to pick that
                    // item instead of saving the row.
                    if (Keyboard.FocusedElement is ComboBoxItem)
                    {
                        return;
                    }
                    if (ViewModel?.IsDeviceListChannelEditing ?? false)
                    {
                        // The cell KeyDown handler can call this again for the same key press; the
                        // save guard absorbs the second call.
                        SaveNewDeviceChannel(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles a Tab key press on the last cell of the grid: saves the new row or enters add mode.
        /// </summary>
        private void HandleDeviceChannelsDataGridTab(KeyEventArgs e)
        {
            // Shift+Tab is left to normal backward navigation.
            bool shiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            if (shiftDown)
            {
                return;
            }
            IList<DataGridCellInfo> selectedcells = DeviceListChannelAndErrorDataGrid.SelectedCells;
            ItemContainerGenerator generator = DeviceListChannelAndErrorDataGrid.ItemContainerGenerator;
            // Only the first selected cell counts. If nothing is selected, the default cell info
            // has no column, and the method does nothing.
            DataGridCellInfo selectedcell = selectedcells.FirstOrDefault();

            DependencyObject dependencyObject = generator.ContainerFromItem(selectedcell.Item);
            bool islastitem = generator.Items.LastOrDefault() == selectedcell.Item;
            DataGridColumn? column = selectedcell.Column;
            if (column is not null)
            {
                // A Tab acts here only on the last row, and only from the last column or from the
                // column four from the end. For example, with 9 columns, those are display indexes
                // 8 and 5.
                bool lastcolumn = column.DisplayIndex == DeviceListChannelAndErrorDataGrid.Columns.Count - 1;
                bool isselectioncheckedbox = column.DisplayIndex == DeviceListChannelAndErrorDataGrid.Columns.Count - 4;
                bool moddinglastitem = islastitem && (lastcolumn || isselectioncheckedbox);
                if (moddinglastitem)
                {
                    // If this was the last item and the last column, reset the focus
                    if (selectedcell.Item is NewDeviceChannelErrorRowModel)
                    {
                        // Tab out of the new row saves it and starts another. In the other branch,
                        // Tab out of the last existing row enters add mode if allowed. Both
                        // branches mark the key handled, so focus does not leave the grid.
                        SaveNewDeviceChannel(true);
                        e.Handled = true;
                    }
                    else
                    {
                        if (canenterdevicechanneladdmode)
                        {
                            ViewModel?.EnterDeviceChannelAddMode?.Execute().Subscribe();
                        }
                        e.Handled = true;
                    }
                }
            }
        }

        private void ErrorReportingApplicationControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // While editing, this walks up the visual tree from the element under the mouse.
            // Reaching a row of the new row means the click was inside it, so nothing is saved.
            // Reaching this control or the top of the tree saves the row without starting another.
            if (ViewModel.IsDeviceListChannelEditing)
            {
                DependencyObject d = Mouse.DirectlyOver as DependencyObject;
                bool shouldsave = true;
                while (d != null)
                {
                    if (d == sender)
                    {
                        break;
                    }
                    if (d is DataGridRow row)
                    {
                        if (row.Item is NewDeviceChannelErrorRowModel)
                        {
                            shouldsave = false;
                            break;
                        }
                    }
                    d = VisualTreeHelper.GetParent(d);
                }
                if (shouldsave)
                {
                    SaveNewDeviceChannel(false);
                }

            }

            // If an existing row still has a name in edit mode, the grid's pending edit is
            // committed. CellEditEnding then clears the editing flag.
            if (ViewModel.DeviceChannels.Any((x) => x is DeviceChannelErrorRowModel wrapper && (wrapper.IsChannelNameInEditMode || wrapper.IsDeviceNameInEditMode)))
            {
                this.DeviceListChannelAndErrorDataGrid.CommitEdit();
            }
        }

        private void ConfigureDeviceSorting(Action<IDisposable> d)
        {
            Log.Trace("Entered ConfigureDeviceSorting");


            // Each of the six columns gets its view model sort pair. Header clicks and the sort
            // menu look these up by column or by container.
            devicescolumnsortcontainers = new Dictionary<DataGridTemplateColumn, ErrorDeviceSortColumnContainers>
            {
                { DeviceListChannelAndErrorAddressColumn, new ErrorDeviceSortColumnContainers(ViewModel.DeviceIDAscending, ViewModel.DeviceIDDescending) },
                { DeviceListChannelAndErrorNameColumn, new ErrorDeviceSortColumnContainers(ViewModel.DeviceNameAscending, ViewModel.DeviceNameDescending) },
                { DeviceListDeviceTypeColumn, new ErrorDeviceSortColumnContainers(ViewModel.DeviceTypeAscending, ViewModel.DeviceTypeDescending) },
                { ChannelAndErrorAddressColumn, new ErrorDeviceSortColumnContainers(ViewModel.ChannelIDAscending, ViewModel.ChannelIDDescending) },
                { ChannelAndErrorNameColumn, new ErrorDeviceSortColumnContainers(ViewModel.ChannelNameAscending, ViewModel.ChannelNameDescending) },
                { ErrorCodeColumn, new ErrorDeviceSortColumnContainers(ViewModel.ErrorCodeAscending, ViewModel.ErrorCodeDescending) },
            };

            Log.Trace("Exited ConfigureDeviceSorting");
        }

        private void DeviceListChannelAndErrorSortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A sort-menu entry's DataContext is one sort container. The search finds the pair
            // that holds it and sets isascending as a side effect when the match is found.
            if ((e.OriginalSource as MenuItem).DataContext is SortContainer<BaseDeviceChannelErrorRowModel> sortcontainer)
            {
                bool isascending = false;
                ErrorDeviceSortColumnContainers? containers = devicescolumnsortcontainers.Values.FirstOrDefault(x =>
                {
                    bool isasc = x.Ascending.Equals(sortcontainer);
                    bool isvalidcontainer = isasc || x.Descending.Equals(sortcontainer);
                    if (isvalidcontainer)
                    {
                        isascending = isasc;
                    }
                    return isvalidcontainer;
                });
                if (containers is ErrorDeviceSortColumnContainers)
                {
                    // The cast to a nullable pair makes FirstOrDefault return null instead of an
                    // empty pair when no column owns the containers.
                    KeyValuePair<DataGridTemplateColumn, ErrorDeviceSortColumnContainers>? sortcolumnkvp = devicescolumnsortcontainers.Where(x => x.Value == containers).Select(c => (KeyValuePair<DataGridTemplateColumn, ErrorDeviceSortColumnContainers>?)c).FirstOrDefault();
                    if (sortcolumnkvp.HasValue)
                    {
                        string columnname = sortcolumnkvp.Value.Key.SortMemberPath;
                        UpdateSortDirection(sortcolumnkvp.Value.Key.SortMemberPath, isascending, DeviceListChannelAndErrorDataGrid);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the sort arrow on every column first, so at most one column shows one afterwards.
        /// </summary>
        private void UpdateSortDirection(string sortpath, bool isascending, DataGrid dataGrid)
        {
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                column.SortDirection = null;
            }
            // For a non-empty path, the grid's sort descriptions are replaced by that single path
            // and direction, and the arrow is shown on the first column with that SortMemberPath.
            // An empty path only clears the arrows and leaves the sort descriptions as they are.
            if (!string.IsNullOrEmpty(sortpath))
            {
                DataGridColumn? column = dataGrid.Columns.FirstOrDefault(x => x.SortMemberPath == sortpath);
                ListSortDirection listSortDirection = isascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                SortDescription sortDescription = new SortDescription(sortpath, listSortDirection);
                dataGrid.Items.SortDescriptions.Clear();
                dataGrid.Items.SortDescriptions.Add(sortDescription);

                column.SortDirection = listSortDirection;
            }
        }

        private void DeviceListChannelAndErrorColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Only template columns in the sort map react. An unsorted or descending column
            // switches to ascending, and an ascending one switches to descending.
            if (sender is DataGridColumnHeader header && header.Column is DataGridTemplateColumn templatecolumn)
            {
                ErrorDeviceSortColumnContainers? containers = devicescolumnsortcontainers.GetValueOrDefault(templatecolumn);
                if (containers is ErrorDeviceSortColumnContainers)
                {
                    if (header.SortDirection is null || header.SortDirection == ListSortDirection.Descending)
                    {
                        containers.Ascending.Select.Execute().Subscribe();
                        e.Handled = true;
                    }
                    else
                    {
                        containers.Descending.Select.Execute().Subscribe();
                        e.Handled = true;
                    }
                }
            }
        }

        private void CountStepper_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.OriginalSource is TextBox textbox)
            {
                // Input is refused once the text is longer than one less than
                // DataHelper.IntLength(255), unless some text is selected to be replaced. For
                // example, if that limit is 2, "12" still accepts a digit but "123" does not.
                int maxlength = DataHelper.IntLength(255) - 1;

                if (textbox.Text.Length > maxlength && textbox.SelectionLength == 0)
                {
                    e.Handled = true;
                }
                else
                {
                    // Within the length limit, any typed text the non-numeric pattern matches is
                    // refused.
                    e.Handled = DataHelper.HasNonNumericCharacters.IsMatch(e.Text);
                }
            }
        }

        private void DeviceListChannelAndErrorDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The editing flag is cleared whenever an existing row has a name in edit mode. The
            // row's own edit flags are cleared here only when the edit is cancelled, and only for
            // the first such row.
            if (ViewModel.DeviceChannels.Any(x => x is DeviceChannelErrorRowModel wrapper && (wrapper.IsDeviceNameInEditMode || wrapper.IsChannelNameInEditMode)))
            {
                ViewModel.IsDeviceListChannelEditing = false;
                if (e.EditAction is DataGridEditAction.Cancel)
                {
                    DeviceChannelErrorRowModel? deviceRow = ViewModel.DeviceChannels.FirstOrDefault(x => x is DeviceChannelErrorRowModel wrapper && (wrapper.IsDeviceNameInEditMode || wrapper.IsChannelNameInEditMode)) as DeviceChannelErrorRowModel;
                    if (deviceRow != null)
                    {
                        deviceRow.IsDeviceNameInEditMode = false;
                        deviceRow.IsChannelNameInEditMode = false;
                    }
                }
            }
        }
    }

}
