/*
 * Connects a WPF data grid of device channels and measurements, and an "add multiple" popup, to a
 * ReactiveUI view model. Bindings and subscriptions are created on activation and released on
 * deactivation. Key and mouse handlers turn Enter, Tab, Escape, Delete and clicks outside the new
 * row into the view model's save, cancel, delete and add-mode commands. Three fields cache command
 * state so these handlers can decide synchronously, and the save flag keeps one key press from
 * saving twice. Sorting runs either from the sort menu, whose item index maps onto grid columns
 * 1–4, or from a header click, which maps back to a menu index and runs that item's command.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using ReactiveMarbles.ObservableEvents;
using IxneNor.CBus.Language;
using JaldeMex.BrandIdentity.Controls.Extensions;
using System.Windows.Media;
using IxneNor.CBus.Core;
using GongSolutions.Wpf.DragDrop.Utilities;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.Views
{
	/// <summary>
	/// Interaction logic for MeasurementApplicationControl.xaml
	/// </summary>
	public partial class MeasurementApplicationControl : BaseReactiveView<MeasurementApplicationViewModel>
	{
		/// <summary>
		/// Holds the latest CanExecute value of EnterDeviceChannelAddMode, so Tab handling can
		/// check it without subscribing.
		/// </summary>
		private bool canenterdevicechanneladdmode;
		/// <summary>
		/// True while a save is in flight; it is cleared when SaveNewDeviceChannel emits a result
		/// or the execution fails.
		/// </summary>
		private volatile bool savingdevicechannel = false;
		/// <summary>
		/// Holds the latest CanExecute value of DeleteDeviceChannels, read when the Delete key is
		/// pressed.
		/// </summary>
		private volatile bool candeletedevicechannels = false;
		public MeasurementApplicationControl()
		{
			InitializeComponent();

			// These handlers are attached in the constructor rather than in WhenActivated, so they
			// stay attached for the control's lifetime and are not removed on deactivation.
			DeviceListChannelAndMeasurementDataGrid.SelectedCellsChanged += DeviceListChannelAndMeasurementDataGrid_SelectedCellsChanged;
			DeviceListChannelAndMeasurementDataGrid.LoadingRow += DeviceListChannelAndMeasurementDataGrid_LoadingRow;
			this.DeviceListChannelAndMeasurementDataGrid.PreviewKeyDown += DeviceListChannelAndMeasurementDataGrid_PreviewKeyDown;
			// A mouse release anywhere on the control is what commits a new row when the user
			// clicks away from it.
			this.MouseUp += MeasurementReportingApplicationControl_MouseUp;

			// Every binding and subscription passed to disposable is released when the view
			// deactivates.
			this.WhenActivated(
				disposable =>
				{
					disposable(this.OneWayBind(ViewModel, vm => vm.Title, v => v.WorkspaceTitle.Text));
					disposable(this.OneWayBind(ViewModel, vm => vm.CheckableDeviceChannels.CheckAllState, v => v.SelectAllDeviceListChannelAndMeasurementCheckBox.IsChecked));
					disposable(this.OneWayBind(ViewModel, vm => vm.IsDeviceListChannelAndMeasurementSelectionEnabled, v => v.SelectAllDeviceListChannelAndMeasurementCheckBox.IsEnabled));
					disposable(this.OneWayBind(ViewModel, vm => vm.DeviceChannelsSortParameters.SortItems, v => v.DeviceListChannelAndMeasurementSortMenuItem.ItemsSource));
					disposable(this.OneWayBind(ViewModel, vm => vm.DeviceListChannelAndMeasurementsTitle, v => v.DeviceListChannelAndMeasurementTitleTextBlock.Text));
					disposable(this.OneWayBind(ViewModel, vm => vm.DeviceChannels, v => v.DeviceListChannelAndMeasurementDataGrid.ItemsSource));
					disposable(this.OneWayBind(ViewModel, vm => vm.IsAddMultiplePopupClosed, v => v.DeviceListChannelAndMeasurementMenu.IsEnabled));
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleAvailableDeviceAddresses, v => v.AddDeviceIDComboBox.ItemsSource));
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleAvailableChannelAddresses, v => v.AddChannelStartAddressComboBox.ItemsSource));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelCount, v => v.AddChannelCountStepper.Value));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelsAvailableCount, v => v.AddChannelCountStepper.Maximum));
					// View changes flow back only on a selection that adds an item, so clearing
					// the combo box (AddedItems empty) does not write an empty value into the view
					// model.
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleDeviceStartAddress, v => v.AddDeviceIDComboBox.SelectedValue, AddDeviceIDComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0)));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelStartAddress, v => v.AddChannelStartAddressComboBox.SelectedValue, AddChannelStartAddressComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0)));
					// When the target device already exists, the name-prefix entry and preview are
					// hidden and the existing name is shown; Hidden keeps their layout space so
					// the popup does not resize.
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.DeviceNamePrefixTextBlock.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.AddDeviceNameTextBox.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.PreviewDeviceNameText.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.PreviewDeviceText.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.DeviceNameTextBlock.Visibility, refresh => refresh ? Visibility.Visible : Visibility.Hidden));
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleDeviceExists, v => v.ExisitngDeviceName.Visibility, refresh => refresh ? Visibility.Visible : Visibility.Hidden));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleDeviceName, v => v.ExisitngDeviceName.Text));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleDeviceNamePrefix, v => v.AddDeviceNameTextBox.Text));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleDevicePreviewName, v => v.PreviewDeviceText.Text));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleDevicePreviewName, v => v.PreviewDeviceText.ToolTip));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelNamePrefix, v => v.AddChannelNameTextBox.Text));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelPreviewName, v => v.PreviewChannelText.Text));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleChannelPreviewName, v => v.PreviewChannelText.ToolTip));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleTimeoutPeriod, v => v.MultipleAddTimeoutPeriodStepper.Value));

					// Set before ItemsSource is bound, so items display DisplayValue and the
					// selection maps through SelectedValue onto AddMultipleUnitCode.
					MultipleAddUniTypeComboBox.DisplayMemberPath = "DisplayValue";
					MultipleAddUniTypeComboBox.SelectedValuePath = "SelectedValue";
					disposable(this.OneWayBind(ViewModel, vm => vm.AddMultipleUnitTypeSource, v => v.MultipleAddUniTypeComboBox.ItemsSource));
					disposable(this.Bind(ViewModel, vm => vm.AddMultipleUnitCode, v => v.MultipleAddUniTypeComboBox.SelectedValue));

					// The busy state is stored on the grid through the busy-overlay extension; the
					// converter sets it, and the reverse converter reads it back from the grid.
					disposable(this.Bind(ViewModel, vm => vm.IsBusy, view => view.DeviceListChannelAndMeasurementDataGrid, vmValue =>
					{
						DeviceListChannelAndMeasurementDataGrid.SetBusyOverlayIsBusy(vmValue);
						return DeviceListChannelAndMeasurementDataGrid;
					}, view => DeviceListChannelAndMeasurementDataGrid.GetBusyOverlayIsBusy()));

					// IsAddMultiplePopupClosed is the inverse of the popup's IsOpen, throttled so
					// a change reaches the view model only after 0.4 s with no further change.
					// Because the menu's IsEnabled is bound to it, the menu stays disabled for
					// that delay after the popup closes.
					ViewModel!.isaddmultiplepopupclosedhelper = this
					    .WhenAnyValue(x => x.AddMultipleDeviceListChannelAndMeasurementPopup.IsOpen)
					    .Select(x => !x)
					    .Throttle(TimeSpan.FromSeconds(0.4), ViewModel.SchedulerService.Dispatcher)
					    .ToProperty(ViewModel, x => x.IsAddMultiplePopupClosed);

					// Whenever the view model's Refresh command instance changes, including on
					// first activation, it is executed once.
					disposable
					    (this.WhenAnyValue(x => x.ViewModel!.Refresh)
					        .SelectMany(command => command.Execute())
					        .Subscribe());

					disposable(this.BindCommand(ViewModel, vm => vm.EnterDeviceChannelAddMode, v => v.AddDeviceListChannelAndMeasurementMenuItem));
					disposable(this.BindCommand(ViewModel, vm => vm.DeleteDeviceChannels, v => v.DeleteDeviceListChannelAndMeasurementContextMenuItem));
					disposable(this.BindCommand(ViewModel, vm => vm.DeleteDeviceChannels, v => v.DeleteDeviceListChannelAndMeasurementMenuItem));
					disposable(this.BindCommand(ViewModel, vm => vm.SaveMultipleDeviceChannels, v => v.AddMultipleChannelButton));

					disposable(this.WhenAnyObservable(x => x.ViewModel!.EnterDeviceChannelAddMode.CanExecute).Subscribe(x => canenterdevicechanneladdmode = x));
					// Any result of SaveNewDeviceChannel clears the in-flight flag, whichever code
					// path started the save.
					disposable(this.WhenAnyObservable(x => x.ViewModel!.SaveNewDeviceChannel).Subscribe(_ => savingdevicechannel = false));
					disposable(this.WhenAnyObservable(x => x.ViewModel!.DeleteDeviceChannels.CanExecute).Subscribe(a => candeletedevicechannels = a));

					// Checked and Unchecked both go to one handler, which reads the box's current
					// IsChecked value.
					disposable(this.SelectAllDeviceListChannelAndMeasurementCheckBox.Events()
					    .Checked
					    .Subscribe(e => OnSelectAllDeviceChannelsClicked(e)));

					disposable(this.SelectAllDeviceListChannelAndMeasurementCheckBox.Events()
					    .Unchecked
					    .Subscribe(e => OnSelectAllDeviceChannelsClicked(e)));

					// A left-button release whose original source is the ScrollViewer, meaning
					// empty grid space, unchecks all rows, clears the selection and refocuses the
					// grid. The event is marked handled only when no edit is open; during an edit
					// it keeps bubbling to the control's MouseUp, which saves the new row.
					disposable(DeviceListChannelAndMeasurementDataGrid.Events()
					    .PreviewMouseLeftButtonUp
					    .Where(e => e.OriginalSource is ScrollViewer)
					    .Subscribe(e =>
					               {
						               ViewModel.CheckableDeviceChannels.SetCheckState(false);
						               DeviceListChannelAndMeasurementDataGrid.ClearSelectedItems();
						               DeviceListChannelAndMeasurementDataGrid.UnselectAll();
						               DeviceListChannelAndMeasurementDataGrid.UnselectAllCells();
						               DeviceListChannelAndMeasurementDataGrid.Focus();
						               if (!ViewModel.IsDeviceListChannelEditing)
						               {
							               e.Handled = true;
						               }
					               }));

					// Each result of EnterDeviceChannelAddMode scrolls the grid to the bottom,
					// where the new row appears.
					disposable(this.WhenAnyValue(v => v.ViewModel)
					    .SelectMany(c => c!.EnterDeviceChannelAddMode)
					    .Subscribe(c =>
					               {
						               VisualTreeUtilities.FindChild<ScrollViewer>(DeviceListChannelAndMeasurementDataGrid)?.ScrollToBottom();
					               })); 
				});
		}
		private void OnSelectAllDeviceChannelsClicked(RoutedEventArgs e)
		{
			// Assumes the source is a CheckBox with a non-null IsChecked; an indeterminate (null)
			// value would throw here.
			this.ViewModel?.CheckableDeviceChannels.SetCheckState((e.Source as CheckBox)!.IsChecked!.Value);
			e.Handled = true;
		}

		private void AddDeviceListChannelAndMeasurementMenuItem_DropDownClick(object sender, RoutedEventArgs e)
		{
			// The drop-down part of the add menu item opens the bulk-add popup instead of entering
			// single-row add mode.
			AddMultipleDeviceListChannelAndMeasurementPopup.IsOpen = true;
			e.Handled = true;
		}

		private void DeviceListChannelAndMeasurementRowCancelClicked(object sender, MouseButtonEventArgs e)
		{
			// Execute returns a cold observable, so the command runs only once it is subscribed.
			this.ViewModel.CancelDeviceChannelAddMode.Execute().Subscribe();
		}

		// In the code behind so commands cannot be executed on the DataGrid
		private void DeviceListChannelAndMeasurementDataGridCell_KeyDown(object sender, KeyEventArgs e) 
		{
			// Passing true asks the view model to stay in add mode for another row after saving.
			if (e.Key == Key.Enter)
			{
				if (this.ViewModel?.IsDeviceListChannelEditing == true)
				{
					this.SaveNewDeviceChannel(true);
				}
			}
			
		}

		/// <summary>
		/// Enter reaches both the grid's PreviewKeyDown and the cell's KeyDown, so one key press
		/// can call this twice. The flag stops a second save until the command's result or failure
		/// resets it.
		/// </summary>
		private void SaveNewDeviceChannel(bool addanother)
		{
			// The lock makes the check and the set of the flag one step, so two calls from the
			// same key press cannot both start a save.
			lock (this)
			{
				if (!savingdevicechannel && this.ViewModel != null)
				{
					savingdevicechannel = true;
					// The error handler resets the flag on failure; on success the subscription to
					// the command's results resets it. Results are observed on the dispatcher.
					this.ViewModel?.SaveNewDeviceChannel.Execute(addanother).ObserveOnDispatcher().Subscribe(_ => { }, _ => savingdevicechannel = false);
				}
			}
		}

		private void DataGridCell_MouseDoubleClickDeviceName(object sender, MouseButtonEventArgs e)
		{
			// A double-click puts only this row's device name into edit mode and marks the view
			// model as editing, which changes how selection, Enter and Delete are handled.
			if (sender is DataGridCell cell && cell.DataContext is DeviceChannelMeasurementRowModel rowModel)
			{
				rowModel.IsDeviceNameInEditMode = true;
				ViewModel!.IsDeviceListChannelEditing = true;
			}
		}

		private void DataGridCell_MouseDoubleClickChannelName(object sender, MouseButtonEventArgs e)
		{
			if (sender is DataGridCell cell && cell.DataContext is DeviceChannelMeasurementRowModel rowModel)
			{
				rowModel.IsChannelNameInEditMode = true;
				ViewModel!.IsDeviceListChannelEditing = true;
			}
		}


		/// <summary>
		/// Selecting all text on focus means typing replaces the existing value instead of
		/// appending to it.
		/// </summary>
		private void TextGotFocus(object sender, RoutedEventArgs e)
		{
			(sender as TextBox)!.SelectAll();
		}

		private void DeviceListChannelAndMeasurementDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			// While editing, clicks on existing rows leave the mode unchanged, and selecting a
			// cell of the new row moves keyboard focus into that cell's text box, or otherwise its
			// combo box.
			if (ViewModel!.IsDeviceListChannelEditing)
			{
				foreach(var addedCell in e.AddedCells)
				{
					if (addedCell.Item is DeviceChannelMeasurementRowModel)
					{
						// Ignore selection of table rows, when editing, instead of switching back to read only mode
					}
					else if (addedCell.Item is NewDeviceChannelMeasurementRowModel addRowModel)
					{
						var cellContent = addedCell.Column.GetCellContent(addedCell.Item);
						var cellTextBox = VisualTreeUtilities.FindChild<TextBox>(cellContent);

						// Work Around - Since we don't know which cell the user will select first, we need to try and find a focusable element here and set focus to it.
						if (cellTextBox != null)
						{
							cellTextBox.Focus();
						}
						else
						{
							var cellComboBox = VisualTreeUtilities.FindChild<ComboBox>(cellContent);
							if (cellComboBox != null && cellComboBox is ComboBox)
							{
								cellComboBox.Focus();
							}
						}
					}
				}
			}
			// Single-check behaviour: selecting any cell outside the checkbox column checks that
			// row and unchecks every other. For example, with three rows, clicking the second
			// row's name leaves only the second row checked.
			if (ViewModel!.IsDeviceListChannelAndMeasurementSelectionEnabled)
			{
				foreach (var addedCell in e.AddedCells)
				{
					if (addedCell.Column != this.DeviceListChannelAndMeasurementCheckBoxColumn)
					{
						if (addedCell.Item is DeviceChannelMeasurementRowModel model)
						{
							foreach (var rowModel in ViewModel!.DeviceChannels)
							{
								rowModel.IsChecked = rowModel == model;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the new row gets a Loaded handler, because its cell content is not available until
		/// the row has loaded.
		/// </summary>
		private void DeviceListChannelAndMeasurementDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			if (e.Row.Item is NewDeviceChannelMeasurementRowModel rowModel)
			{
				e.Row.Loaded += DeviceListChannelAndMeasurementDataGrid_Row_Loaded;
			}
		}

		private void DeviceListChannelAndMeasurementDataGrid_Row_Loaded(object sender, RoutedEventArgs e)
		{
			if (sender is not DataGridRow row) return; // I thought I couldnt of multiple now items but when you stop editing and then add you get 2!

			// Detached at once so the drop-down opens only on this first load and not each time
			// the container loads again.
			row.Loaded -= DeviceListChannelAndMeasurementDataGrid_Row_Loaded;
			if (row.Item is NewDeviceChannelMeasurementRowModel rowModel && ViewModel!.IsDeviceListChannelEditing) // Super annoying this, I have to wait for the row to load, and then with and empty row they wont cel content until you start hovering over stuff....
			{
				// Lets open up the dropdown because its more obvious, but more importantly so you dont have to interact twice
				if (row != null)
				{
            		// Opening the address combo box means the user does not have to click twice
            		// before choosing a value.
            		var cellContent = this.DeviceListChannelAndMeasurementAddressColumn.GetCellContent(row.Item);
        		    var cellComboBox = VisualTreeUtilities.FindChild<ComboBox>(cellContent);
					if (cellComboBox != null)
					{
						cellComboBox.IsDropDownOpen = true;
					}
				}
			}
		}

		private void DeviceListChannelAndMeasurementDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Escape cancels add mode whatever cell has focus.
			if (e.Key == Key.Escape)
			{
				this.ViewModel?.CancelDeviceChannelAddMode?.Execute().Subscribe();
			}
			else if (e.Key == Key.Delete)
			{
				// Delete removes rows only when deletion is allowed and no existing row is being
				// renamed, so during a rename the key edits text instead.
				if (candeletedevicechannels && !this.ViewModel!.DeviceChannels.Any(x => x is DeviceChannelMeasurementRowModel rowmodel && (rowmodel.IsChannelNameInEditMode || rowmodel.IsDeviceNameInEditMode)))
				{
					this.ViewModel?.DeleteDeviceChannels?.Execute().Subscribe();
				}
			}
			else if (e.Key == Key.Tab)
			{
				HandleDeviceChannelsDataGridTab(e);
			}
			else if (e.Key == Key.Enter)
			{
				// Enter on an open combo box item only picks the item; it does not save the row.
				if (Keyboard.FocusedElement is ComboBoxItem)
				{
					return;
				}

				if (this.ViewModel?.IsDeviceListChannelEditing == true)
				{
					this.SaveNewDeviceChannel(true);
				}
			}
		}
		private void HandleDeviceChannelsDataGridTab(KeyEventArgs e)
		{
			// Shift+Tab is left to the grid's default backward navigation.
			if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				return;
			
			var selectedCells = DeviceListChannelAndMeasurementDataGrid.SelectedCells;
			var itemGenerator = DeviceListChannelAndMeasurementDataGrid.ItemContainerGenerator;

			// With no selected cell this yields a default cell info whose Column is null, so the
			// column check below skips all Tab handling.
			var selectedCell = selectedCells.FirstOrDefault();
			var selectedItemRow = itemGenerator.ContainerFromItem(selectedCell.Item);
			// Only the last item is treated as the end of the grid. With no items there is no
			// last item to compare.
			var isSelectedItemCurrentLastRow = itemGenerator.Items.LastOrDefault() == selectedCell.Item; //can't get data row so is new row the last row, might be a better way but don't know how

			var selectedColumn = selectedCell.Column;
			if (selectedColumn != null)
			{
				// Two positions count as the row's end. For example, with 7 columns, display index
				// 6 (the last) and display index 3 both qualify.
				var isLastColumn = selectedColumn.DisplayIndex == this.DeviceListChannelAndMeasurementDataGrid.Columns.Count - 1;
				var isLastVisibleColumn = selectedColumn.DisplayIndex == this.DeviceListChannelAndMeasurementDataGrid.Columns.Count - 4;

				// We are at the end of the datagrid exchange delete for save and add next field
				if (isSelectedItemCurrentLastRow && (isLastColumn || isLastVisibleColumn))
				{
					// If we are on the new row, save it and return focus
					if (selectedCell.Item is NewDeviceChannelMeasurementRowModel)
					{
						// On the new row, Tab saves it and keeps add mode; marking the event
						// handled stops focus from moving out of the grid.
						SaveNewDeviceChannel(true);
						e.Handled = true;
					}
					// Otherwise one of the existing devices is selected.. we should exit edit mode
					else
					{
						// enter add mode
						if (canenterdevicechanneladdmode)
						{
							// On an existing last row, Tab starts add mode if the command allows
							// it; the key is consumed either way.
							this.ViewModel?.EnterDeviceChannelAddMode.Execute().Subscribe();
						}
						e.Handled = true;
					}
				}
			}
		}


		private void MeasurementReportingApplicationControl_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (this.ViewModel!.IsDeviceListChannelEditing)
			{
				// Walks up the visual tree from the element under the mouse to the control. If it
				// passes the new row's DataGridRow, the click was inside that row and no save
				// happens; otherwise the row is saved with addanother false.
				DependencyObject? dep = Mouse.DirectlyOver as DependencyObject;
				bool save = true;
				while (dep != null && dep != sender)
				{
					if (dep is DataGridRow row)
					{
						if (row.Item is NewDeviceChannelMeasurementRowModel)
						{
							save = false;
							break;
						}
					}

					dep = VisualTreeHelper.GetParent(dep);
				}

				if (save)
				{
					this.SaveNewDeviceChannel(false);
				}
			}

			// While any existing row is being renamed, the pending cell edit is committed here.
			if (ViewModel!.DeviceChannels.Any(x => x is DeviceChannelMeasurementRowModel y && (y.IsChannelNameInEditMode || y.IsDeviceNameInEditMode)))
			{
				// There is a standard datagrid focus issue, for cell editing, even when we do all the normal stuff, we have to force remove it this way...
				this.DeviceListChannelAndMeasurementDataGrid.CommitEdit();
			}
		}

		private void DeviceListChannelAndMeasurementSortMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The index of the clicked item's DataContext within the menu's items. It is -1 if the
			// item is not found and null if the sender is not a MenuItem; both fall to the default
			// case.
			var menuItem = (sender as MenuItem)?.Items?.IndexOf((e.OriginalSource as FrameworkElement)?.DataContext);
			switch (menuItem)
			{
				// Even indexes sort ascending and odd ones descending, with each pair mapped to
				// one of grid columns 1–4; for example, index 5 sorts column 3 descending.
				case 0:
					UpdateDatagridColumnSort(1, ListSortDirection.Ascending, this.DeviceListChannelAndMeasurementDataGrid);
					break;
				case 1:
					UpdateDatagridColumnSort(1, ListSortDirection.Descending, this.DeviceListChannelAndMeasurementDataGrid);
					break;
				case 2:
					UpdateDatagridColumnSort(2, ListSortDirection.Ascending, this.DeviceListChannelAndMeasurementDataGrid);
					break;
				case 3:
					UpdateDatagridColumnSort(2, ListSortDirection.Descending, this.DeviceListChannelAndMeasurementDataGrid);
					break;
				case 4:
					UpdateDatagridColumnSort(3, ListSortDirection.Ascending, this.DeviceListChannelAndMeasurementDataGrid);
					break;
				case 5:
					UpdateDatagridColumnSort(3, ListSortDirection.Descending, this.DeviceListChannelAndMeasurementDataGrid);
					break;
				case 6:
					UpdateDatagridColumnSort(4, ListSortDirection.Ascending, this.DeviceListChannelAndMeasurementDataGrid);
					break;
				case 7:
					UpdateDatagridColumnSort(4, ListSortDirection.Descending, this.DeviceListChannelAndMeasurementDataGrid);
					break;
				default:
					break;
			}
		}

		private void DeviceListChannelAndMeasurementColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			if (sender is not DataGridColumnHeader c)
			{
				return;
			}

			// The header is mapped to a sort menu index and that menu item's Select command is
			// executed, so header clicks follow the same path as the sort menu.
			int menuItemIndex = GetSortMenuItemIndex(c);
			if (menuItemIndex >= 0 && DeviceListChannelAndMeasurementSortMenuItem.Items[menuItemIndex] is SortContainer<BaseDeviceChannelMeasurementRowModel> item)
			{
				item.Select.Execute().Subscribe();
			}
		}

		private void UpdateDatagridColumnSort(int columnNumber, ListSortDirection sortDirection, DataGrid dataGrid)
		{
			// The requested column index must be below the grid's column count; the second clause
			// holds for any integer.
			if (dataGrid.Columns.Count > columnNumber && (columnNumber >= 1 || (columnNumber > 4) == false))
			{
				// Clears the header arrows on columns 1–4 so only the newly sorted column shows
				// one.
				this.DeviceListChannelAndMeasurementDataGrid.Columns[1].SortDirection = null;
				this.DeviceListChannelAndMeasurementDataGrid.Columns[2].SortDirection = null;
				this.DeviceListChannelAndMeasurementDataGrid.Columns[3].SortDirection = null;
				this.DeviceListChannelAndMeasurementDataGrid.Columns[4].SortDirection = null;

				var column = dataGrid.Columns[columnNumber];
				// The sort order is replaced, not extended, so only one sort description is active
				// at a time.
				dataGrid.Items.SortDescriptions.Clear();
				dataGrid.Items.SortDescriptions.Add(new SortDescription(column.SortMemberPath, sortDirection));

				column.SortDirection = sortDirection;
			}
		}

		// I dont want to do any logic to compare the viemodel to here, I am ok with a very basic string comparison
		private int GetSortMenuItemIndex(DataGridColumnHeader columnHeader)
		{
			int sortMenuIndex = -1;
			if (columnHeader?.CanUserSort == true)
			{
				// The base is 1 (descending next) if the header is currently ascending, otherwise
				// 0. The column pair then adds 0, 2, 4 or 6. For example, a channel ID header that
				// is ascending gives 1 + 4 = 5, which sorts column 3 descending.
				sortMenuIndex = columnHeader.SortDirection == ListSortDirection.Ascending ? 1 : 0;
				
				// The header text is compared with the Networks strings; a header that matches
				// none keeps the base index of 0 or 1.
				var ch = columnHeader.Content.ToString();
				sortMenuIndex += ch switch
				{
					var _ when Networks.DeviceChannel_DeviceID    == ch => 0,
					var _ when Networks.DeviceChannel_DeviceName  == ch => 2,
					var _ when Networks.DeviceChannel_ChannelID   == ch => 4,
					var _ when Networks.DeviceChannel_ChannelName == ch => 6,
					_ => 0
				};
			}

			return sortMenuIndex;
		}

		private void CountStepper_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (e.OriginalSource is TextBox txt)
			{
				// Typing is blocked once the text already has as many characters as
				// DataHelper.IntLength reports for 255, unless a selection will be replaced.
				var stepperMaxLen = DataHelper.IntLength(255);
				if (txt.Text.Length > stepperMaxLen-1 && txt.SelectionLength == 0)
				{
					e.Handled = true;
				}
				else
				{
					// Otherwise the typed text is rejected if it matches the non-numeric pattern.
					e.Handled = DataHelper.HasNonNumericCharacters.IsMatch(e.Text);
				}
			}
		}

		private void CountStepper_PreviewTimeoutInput(object sender, TextCompositionEventArgs e)
		{
			if (e.OriginalSource is TextBox txt)
			{
				// Same rule as the count stepper, with the length limit taken from 2880.
				var stepperMaxLen = DataHelper.IntLength(2880);
				if (txt.Text.Length > stepperMaxLen-1 && txt.SelectionLength == 0)
				{
					e.Handled = true;
				}
				else
				{
					e.Handled = DataHelper.HasNonNumericCharacters.IsMatch(e.Text);
				}
			}
		}

		private void DeviceListChannelAndMeasurementDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			// Ending any cell edit while a rename is open clears the view model's editing flag. On
			// Cancel, the first renaming row also leaves both name edit modes.
			if (ViewModel!.DeviceChannels.Any(x => x is DeviceChannelMeasurementRowModel y && (y.IsDeviceNameInEditMode || y.IsChannelNameInEditMode)))
			{
				ViewModel!.IsDeviceListChannelEditing = false;
				if (e.EditAction == DataGridEditAction.Cancel)
				{
					var model = ViewModel!.DeviceChannels.FirstOrDefault(x => x is DeviceChannelMeasurementRowModel y && (y.IsDeviceNameInEditMode || y.IsChannelNameInEditMode)) as DeviceChannelMeasurementRowModel;
					if (model != null)
					{
						model.IsDeviceNameInEditMode = false;
						model.IsChannelNameInEditMode = false;
					}
				}
			}
		}
	}
}
