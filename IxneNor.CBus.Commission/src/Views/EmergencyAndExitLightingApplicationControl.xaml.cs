/*
 * Binds a view model for emergency and exit lighting test groups and devices to two DataGrids,
 * several "add multiple" popups and menus, and routes keyboard, mouse and sort-header input to the
 * view model's reactive commands. The constructor hooks grid and control events once, and
 * ViewActivated builds the bindings, command hookups and subscriptions each time the view
 * activates, handing every disposable to the activation callback. Group saving is serialised
 * through the savinggroup flag. The can* flags mirror command CanExecute streams so that key
 * handlers only fire allowed commands. Device sorting uses a column-to-sort-container dictionary
 * that ConfigureDeviceSorting fills during activation and that device header clicks and the device
 * sort menu both read. Modal edit and paste-conflict windows are shown through an interaction
 * handler.
 */
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using JaldeMex.BrandIdentity;
using JaldeMex.BrandIdentity.Controls;
using JaldeMex.BrandIdentity.Controls.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DynamicData.Binding;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Models;
using GongSolutions.Wpf.DragDrop.Utilities;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using Observable = System.Reactive.Linq.Observable;
using Rect = System.Windows.Rect;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;

namespace IxneNor.CBus.Commission.Views
{
    public partial class EmergencyAndExitLightingApplicationControl : BaseReactiveView<EmergencyAndExitLightingApplicationViewModel>
    {
        /// <summary>
        /// Set to true in SaveNewGroup before the save command runs. It is cleared when that
        /// execution errors or completes, and also whenever the SaveNewGroup command emits a
        /// result. While it is true, further save requests from mouse-up, Enter or Tab are dropped,
        /// so only one new-group save runs at a time.
        /// </summary>
        private volatile bool savinggroup = false;
        /// <summary>
        /// Cached CanExecute values for the group-add, group-delete, group-copy and device-delete
        /// commands, updated by subscriptions in ViewActivated. The keyboard handlers read them
        /// before executing a command, and they stay false until the view has activated.
        /// </summary>
        private bool canentergroupaddmode;
        private bool candeletegroups;
        private bool cancopygroups;
        private bool candeletedevices;
        /// <summary>
        /// Maps each device-grid template column to its ascending and descending sort containers
        /// from the view model. It stays null until ConfigureDeviceSorting runs during activation,
        /// and both DevicesColumnHeader_Click and DeviceSortMenuItem_Click depend on it.
        /// </summary>
        private Dictionary<DataGridTemplateColumn, EELDeviceSortColumnContainers> devicescolumnsortcontainers;

        public EmergencyAndExitLightingApplicationControl()
        {
            InitializeComponent();

            // These handlers are attached once for the control's lifetime. Unlike the bindings,
            // they are not tied to activation, so they can run whenever the grids raise events.
            TestGroupDataGrid.SelectedCellsChanged += TestGroupDataGrid_SelectedCellsChanged;
            TestGroupDataGrid.LoadingRow += TestGroupDataGrid_LoadingRow;
            TestGroupDataGrid.PreviewKeyDown += TestGroupDataGrid_PreviewKeyDown;
            MouseUp += ApplicationControl_MouseUp;

            DevicesDataGrid.SelectedCellsChanged += DevicesDataGrid_SelectedCellsChanged;
            DevicesDataGrid.PreviewKeyDown += DevicesDataGrid_PreviewKeyDown;

            // Every disposable passed to d is disposed when the view deactivates. Each activation
            // therefore rebuilds all bindings and subscriptions against the current ViewModel.
            this.WhenActivated(d => ViewActivated(d));
        }

        private void ViewActivated(Action<IDisposable> d)
        {
            d(this.OneWayBind(ViewModel, x => x.Title,            x => x.WorkspaceTitle.Text));
            d(this.OneWayBind(ViewModel, x => x.GroupTitle,       x => x.TestGroupTitleTextBlock.Text));
            d(this.OneWayBind(ViewModel, x => x.Groups,           x => x.TestGroupDataGrid.ItemsSource));

            d(this.OneWayBind(ViewModel, x => x.DevicesTitle, x => x.DevicesTitleTextBlock.Text));
            d(this.OneWayBind(ViewModel, x => x.Devices, x => x.DevicesDataGrid.ItemsSource));
            // The select-all checkbox only displays the aggregate check state. User clicks on it
            // are handled separately by OnSelectAllTestGroupClicked.
            d(this.OneWayBind(ViewModel, x => x.CheckableGroups.CheckAllState, x => x.SelectAllTestGroupCheckBox.IsChecked));
            d(this.OneWayBind(ViewModel, x => x.IsTestGroupSelectionEnabled, x => x.SelectAllTestGroupCheckBox.IsEnabled));
            d(this.OneWayBind(ViewModel, x => x.GroupSortParameters.SortItems, x => x.TestGroupSortMenuItem.ItemsSource));
            d(this.OneWayBind(ViewModel, x => x.DeviceSortParameters.SortItems, x => x.DeviceSortMenuItem.ItemsSource));
            // Runs here, after ViewModel is available, because it reads the view model's
            // per-column sort containers. The devices sort dictionary is built before any header
            // click or sort menu click can use it.
            ConfigureDeviceSorting(d);
            d(this.OneWayBind(ViewModel, x => x.IsAddMultipleTestGroupsPopupClosed, x => x.TestGroupMenu.IsEnabled));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleGroupsAvailableAddress, x => x.AddTestGroupStartAddressComboBox.ItemsSource));

            d(this.Bind(ViewModel, x => x.AddMultipleGroupsCount,          x => x.AddTestGroupCountStepper.Value));
            d(this.Bind(ViewModel, x => x.AddMultipleGroupsAvailableCount, x => x.AddTestGroupCountStepper.Maximum));

            // The extra signal makes the view push to the view model only when the ComboBox
            // selection gains an item. Clearing the selection, for example when ItemsSource is
            // replaced, does not write an empty value back to AddMultipleGroupsStartAddress.
            d(this.Bind(ViewModel, x => x.AddMultipleGroupsStartAddress,
                x => x.AddTestGroupStartAddressComboBox.SelectedValue,
                AddTestGroupStartAddressComboBox.Events().SelectionChanged
                    .Where(x => x.AddedItems.Count > 0)));

            d(this.Bind(ViewModel, x => x.AddMultipleGroupsName,
                x => x.AddTestGroupNameTextBox.Text));

            d(this.Bind(ViewModel, x => x.AddMultipleGroupsCommandText, x => x.AddMultipleTestGroupButton.Content));
            d(this.Bind(ViewModel, x => x.AddMultipleGroupsPreviewName,
                x => x.PreviewTestGroupText.Text));
            d(this.Bind(ViewModel, x => x.AddMultipleGroupsPreviewName,
                x => x.PreviewTestGroupText.ToolTip));


			//close group popup with a delay
            ViewModel.isaddmultiplegroupspopupclosedhelper = this.WhenAnyValue(x => x.AddMultipleTestGroupPopup.IsOpen, (isopen) => !isopen)
                .Throttle(TimeSpan.FromSeconds(.4), ViewModel.SchedulerService.Dispatcher)
                .ToProperty(ViewModel, x => x.IsAddMultipleTestGroupsPopupClosed);

            // Inverts the popup's IsOpen and throttles it by 0.4 s on the dispatcher scheduler,
            // then publishes the result as IsAddMultipleDevicesPopupClosed, which drives
            // DevicesMenu.IsEnabled. The menu therefore stays disabled until 0.4 s after the popup
            // closes, and toggles within that window yield only the final value.
            ViewModel.isaddmultipledevicespopupclosedhelper = this.WhenAnyValue(x => x.AddMultipleDevicePopup.IsOpen, (isopen) => !isopen)
                .Throttle(TimeSpan.FromSeconds(.4), ViewModel.SchedulerService.Dispatcher)
                .ToProperty(ViewModel, x => x.IsAddMultipleDevicesPopupClosed);

            d(this.OneWayBind(ViewModel, x => x.IsAddMultipleDevicesPopupClosed, x => x.DevicesMenu.IsEnabled));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleAvailableDeviceAddresses, v => v.AddDeviceIDComboBox.ItemsSource));
            // These paths make the ComboBox show each KeyValueSelectionPair's DisplayValue. Its
            // SelectedValue, which the later Bind exchanges with AddMultipleChannelStartAddress,
            // then carries the pair's SelectedValue.
            MultipleAddLineComboBox.DisplayMemberPath = nameof(KeyValueSelectionPair.DisplayValue);
            MultipleAddLineComboBox.SelectedValuePath = nameof(KeyValueSelectionPair.SelectedValue);
            d(this.OneWayBind(ViewModel, x => x.AddMultipleAvailableChannelAddresses, x => x.MultipleAddLineComboBox.ItemsSource));

            d(this.Bind(ViewModel, x => x.AddMultipleDeviceStartAddress,
                x => x.AddDeviceIDComboBox.SelectedValue,
                AddDeviceIDComboBox.Events().SelectionChanged
                    .Where(x => x.AddedItems.Count > 0)));

            d(this.Bind(ViewModel, x => x.AddMultipleChannelStartAddress,
                x => x.MultipleAddLineComboBox.SelectedValue,
                MultipleAddLineComboBox.Events().SelectionChanged
                    .Where(x => x.AddedItems.Count > 0)));

            // AddMultipleDeviceExists flips the popup between entering a new device name, where
            // the prefix box and previews are visible when it is false, and showing the existing
            // name when it is true. Hidden rather than Collapsed keeps the layout from shifting as
            // the fields swap.
            d(this.OneWayBind(ViewModel, x => x.AddMultipleDeviceExists, x => x.DeviceNamePrefixTextBlock.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleDeviceExists, x => x.AddDeviceNameTextBox.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleDeviceExists, x => x.PreviewDeviceNameText.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleDeviceExists, x => x.PreviewDeviceText.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleDeviceExists, x => x.DeviceNameTextBlock.Visibility, refresh => refresh ? Visibility.Visible : Visibility.Hidden));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleDeviceExists, x => x.ExisitngDeviceName.Visibility, refresh => refresh ? Visibility.Visible : Visibility.Hidden));

            d(this.Bind(ViewModel, x => x.AddMultipleDeviceName, x => x.ExisitngDeviceName.Text));
            d(this.Bind(ViewModel, x => x.AddMultipleDeviceNamePrefix, x => x.AddDeviceNameTextBox.Text));
            d(this.Bind(ViewModel, x => x.AddMultipleDevicePreviewName, x => x.PreviewDeviceText.Text));
            d(this.Bind(ViewModel, x => x.AddMultipleDevicePreviewName, x => x.PreviewDeviceText.ToolTip));


            // The same visible and hidden swap as for devices, driven by AddMultipleChannelExists
            // for the line (channel) name fields.
            d(this.OneWayBind(ViewModel, x => x.AddMultipleChannelExists, x => x.LineNamePrefixTextBlock.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleChannelExists, x => x.AddLineNameTextBox.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleChannelExists, x => x.PreviewLineNameText.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleChannelExists, x => x.PreviewLineNameWrapPanel.Visibility, refresh => refresh ? Visibility.Hidden : Visibility.Visible));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleChannelExists, x => x.LineNameTextBlock.Visibility, refresh => refresh ? Visibility.Visible : Visibility.Hidden));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleChannelExists, x => x.ExisitngLineName.Visibility, refresh => refresh ? Visibility.Visible : Visibility.Hidden));
            d(this.Bind(ViewModel, x => x.AddMultipleChannelNamePrefix, x => x.AddLineNameTextBox.Text));
            d(this.Bind(ViewModel, x => x.AddMultipleChannelPreviewName, x => x.PreviewLineText.Text));
            d(this.Bind(ViewModel, x => x.AddMultipleChannelPreviewName, x => x.PreviewLineText.ToolTip));
            d(this.Bind(ViewModel, x => x.AddMultipleChannelName, x => x.ExisitngLineName.Text));
            d(this.OneWayBind(ViewModel, x => x.AddMultipleAvailableSubChannelAddresses, x => x.AddSubChannelStartAddressComboBox.ItemsSource));
            // Unlike the other start-address ComboBoxes, this one also pushes to the view model
            // when items are only removed. Clearing the selection therefore sends the current
            // SelectedValue, which may be null, to AddMultipleSubChannelStartAddress.
            d(this.Bind(ViewModel, x => x.AddMultipleSubChannelStartAddress, x => x.AddSubChannelStartAddressComboBox.SelectedValue,
                AddSubChannelStartAddressComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0 || x.RemovedItems.Count > 0)));
            d(this.Bind(ViewModel, x => x.AddMultipleSubChannelCount, x => x.AddSubChannelCountStepper.Value));
            d(this.Bind(ViewModel, x => x.AddMultipleSubChannelsAvailableCount, x => x.AddSubChannelCountStepper.Maximum));
            d(this.Bind(ViewModel, x => x.AddMultipleSubChannelNamePrefix, x => x.AddSubChannelNameTextBox.Text));
            d(this.Bind(ViewModel, x => x.AddMultipleSubChannelPreviewName, x => x.PreviewSubChannelText.Text));
            d(this.Bind(ViewModel, x => x.AddMultipleSubChannelPreviewName, x => x.PreviewSubChannelText.ToolTip));
            d(this.Bind(ViewModel, x => x.AddMultipleLightSourceLife, x => x.LightSourceLifeStepper.Value));

            d(this.OneWayBind(ViewModel, x => x.AvailableTestGroups, x => x.TestGroupAssociation.ItemsSource));
            TestGroupAssociation.DisplayMemberPath = nameof(KeyValueSelectionPair.DisplayValue);
            TestGroupAssociation.SelectedValuePath = nameof(KeyValueSelectionPair.SelectedValue);
            // Like the other ComboBoxes, the view-to-view-model push only happens when an item is
            // added to the selection.
            d(this.Bind(ViewModel, x => x.AddMultipleTestGroupAddress, x => x.TestGroupAssociation.SelectedValue,
                TestGroupAssociation.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0)));

            // When the AvailableTestGroups collection changes, the selected test group is
            // reapplied from the view model 0.4 s after the last change. A reset of the items can
            // drop the ComboBox selection, and the Bind above ignores removal-only changes, so it
            // would not restore the selection by itself.
            d(ViewModel.AvailableTestGroups
                .ObserveCollectionChanges()
                .Throttle(TimeSpan.FromSeconds(.4), ViewModel.SchedulerService.Dispatcher)
                .ObserveOn(ViewModel.SchedulerService.Dispatcher)
                .Subscribe(_ => TestGroupAssociation.SelectedValue = ViewModel.AddMultipleTestGroupAddress));


            // Executes the view model's Refresh command each time the ViewModel or its Refresh
            // property changes, including on every activation. SelectMany subscribes to each
            // execution so that it actually runs.
            d(this.WhenAnyValue(x => x.ViewModel.Refresh)
                .SelectMany(command => command.Execute())
                .Subscribe());


            // The view-side target is the grid itself, and the converters do the work. The view
            // model's IsBusy value sets the grid's busy overlay, and the reverse direction reads
            // the overlay state back.
            d(this.Bind(ViewModel, x => x.IsBusy, view => view.DevicesDataGrid,
                vmValue => { DevicesDataGrid.SetBusyOverlayIsBusy(vmValue); return DevicesDataGrid; },
                view => DevicesDataGrid.GetBusyOverlayIsBusy()));
            d(this.OneWayBind(ViewModel, x => x.CheckableDevices.CheckAllState, v => v.SelectAllDevicesCheckBox.IsChecked));

            // Several commands are bound to both the toolbar menu item and the context menu item,
            // so both share one CanExecute state.
            d(this.BindCommand(ViewModel, vm => vm.EnterGroupAddMode,      v => v.AddTestGroupMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.DeleteGroups,           v => v.DeleteTestGroupMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.DeleteGroups,           v => v.DeleteTestGroupContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.CopyGroupsCommand,      v => v.CopyTestGroupMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.CopyGroupsCommand,      v => v.CopyTestGroupContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteGroupsCommand,     v => v.PasteTestGroupMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteGroupsCommand,     v => v.PasteTestGroupContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteExcelGroupsCommand, v => v.PasteTestGroupFromExcelMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.SaveMultipleGroups,     v => v.AddMultipleTestGroupButton));
            d(this.BindCommand(ViewModel, vm => vm.SaveMultipleSubChannels,     v => v.AddMultipleSubChannelButton));
            d(this.BindCommand(ViewModel, vm => vm.DeleteDevices,          v => v.DeleteDeviceMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.DeleteDevices,          v => v.DeleteDeviceContextMenuItem));


            // Checked and Unchecked both go to one handler, which reads the checkbox's current
            // IsChecked value.
            d(SelectAllDevicesCheckBox.Events().Checked  .Subscribe(e => OnSelectAllDevicesClicked(e)));
            d(SelectAllDevicesCheckBox.Events().Unchecked.Subscribe(e => OnSelectAllDevicesClicked(e)));
            d(this.WhenAnyObservable(x => x.ViewModel.DeleteGroups.CanExecute)      .Subscribe(val => candeletegroups = val));
            d(this.WhenAnyObservable(x => x.ViewModel.CopyGroupsCommand.CanExecute) .Subscribe(val => cancopygroups = val));
            d(this.WhenAnyObservable(x => x.ViewModel.EnterGroupAddMode.CanExecute) .Subscribe(x => canentergroupaddmode = x));
            d(this.WhenAnyObservable(x => x.ViewModel.DeleteDevices.CanExecute)     .Subscribe(val => candeletedevices = val));
            // Any result from SaveNewGroup clears the guard, including results from executions
            // that were not started through SaveNewGroup in this view.
            d(this.WhenAnyObservable(x => x.ViewModel.SaveNewGroup)                 .Subscribe(_   => savinggroup = false));


            d(SelectAllTestGroupCheckBox.Events().Checked  .Subscribe(e => OnSelectAllTestGroupClicked(e)));
            d(SelectAllTestGroupCheckBox.Events().Unchecked.Subscribe(e => OnSelectAllTestGroupClicked(e)));

            // Ctrl+C on the groups grid copies groups only when CopyGroupsCommand can execute. The
            // key is marked handled either way, so the grid's own copy behaviour does not run.
            d(TestGroupDataGrid.Events().KeyUp
                .Where(x => x.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                .Subscribe(e =>
                {
                    if (cancopygroups) ViewModel.CopyGroupsCommand.Execute().Subscribe();
                    e.Handled = true;
                }));

            d(TestGroupDataGrid.Events().KeyUp
                .Where(x => x.Key == Key.V && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                .Subscribe(e =>
                {
                    // Paste is skipped while the view model reports edit mode, so Ctrl+V inside an
                    // editing cell does not trigger a group paste. The key is still marked
                    // handled.
                    if(!ViewModel.IsControlInEditMode) ViewModel.PasteGroupsCommand.Execute().Subscribe();
                    e.Handled = true;
                }));

			//when lbuttonup on blank space below last group 
            d(TestGroupDataGrid.Events().PreviewMouseLeftButtonUp
                .Where(e => e.OriginalSource is ScrollViewer)
                .Subscribe(e =>
                {
                    // Unchecks every group and clears the row and cell selection, then focuses the
                    // grid so keyboard shortcuts keep reaching it.
                    ViewModel.CheckableGroups.SetCheckState(false);
                    TestGroupDataGrid.ClearSelectedItems();
                    TestGroupDataGrid.UnselectAll();
                    TestGroupDataGrid.UnselectAllCells();
                    TestGroupDataGrid.Focus();

                    // The event is only marked handled when no group is being edited. While
                    // editing, it is left unhandled so it can continue to other handlers such as
                    // ApplicationControl_MouseUp, which saves the pending group.
                    if(!ViewModel.IsGroupEditing) e.Handled = true;
                }));


            // Scrolls the groups grid to its end after each EnterGroupAddMode execution. The
            // ScrollViewer lookup can return null, in which case nothing happens.
            d(this.WhenAnyValue(v => v.ViewModel)
                .SelectMany(c => c.EnterGroupAddMode)
                .Subscribe(c =>
                {
                    var scrollViewer = TestGroupDataGrid.FindChild<ScrollViewer>();
                    scrollViewer?.ScrollToBottom();
                }));


            // The handler registration is disposed on deactivation, so only an active view answers
            // DisplaySecondaryWindow requests.
            d(Interactions.DisplaySecondaryWindow
                .RegisterHandler(interaction => HandleDisplaySecondaryWindow(interaction)));
        }

        /// <summary>
        /// Only Checked and Unchecked call this handler, and they are raised for true and false
        /// respectively, so IsChecked has a value here. The whole group list is set to that state.
        /// </summary>
        void OnSelectAllTestGroupClicked(RoutedEventArgs e)
        {
            ViewModel?.CheckableGroups.SetCheckState(((CheckBox)e.Source).IsChecked.Value);
            e.Handled = true;
        }

        void OnSelectAllDevicesClicked(RoutedEventArgs e)
        {
            ViewModel?.CheckableDevices.SetCheckState(((CheckBox)e.Source).IsChecked.Value);
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from the element under the mouse until it reaches this control
        /// or runs out of parents. If any ancestor is a row holding a NewTestGroupRowModel, the
        /// pending group is not saved. For example, a click in the add row's address ComboBox
        /// leaves editing open, while a click anywhere else saves without adding another row.
        /// </summary>
        private void ApplicationControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel.IsGroupEditing)
            {
                DependencyObject dep = Mouse.DirectlyOver as DependencyObject;
                bool savegroup = true;
                while ((dep != null) && (dep != sender))
                {
                    //don't save if the add group row has been clicked
                    if (dep is DataGridRow dr)
                    {
                        if (dr.Item is NewTestGroupRowModel)
                        {
                            savegroup = false;
                            break;
                        }
                    }

                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (savegroup) SaveNewGroup(false);
            }
        }

        /// <summary>
        /// Opens the add-multiple-groups popup from the menu item's drop-down part. Marking the
        /// event handled keeps the click from being processed further by the menu.
        /// </summary>
        private void AddTestGroupMenuItem_DropDownClick(object sender, RoutedEventArgs e)
        {
            AddMultipleTestGroupPopup.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// ClickEvent handler for the menuitems within the popup.
        /// </summary>
        private void TestGroupSortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's position in the sort menu picks the sort: 0 and 1 sort grid
            // column 1 ascending and descending, and 2 and 3 do the same for grid column 2. An
            // index not in the switch, including -1 when the item is not found, changes nothing.
            var mi = e.OriginalSource as MenuItem;
            var index = TestGroupSortMenuItem.Items.IndexOf(mi.DataContext as SortContainer<BaseTestGroupRowModel>);

            switch (index)
            {
                case 0:
                    UpdateDatagridColumnSort(1, ListSortDirection.Ascending, TestGroupDataGrid);
                    break;
                case 1:
                    UpdateDatagridColumnSort(1, ListSortDirection.Descending, TestGroupDataGrid);
                    break;
                case 2:
                    UpdateDatagridColumnSort(2, ListSortDirection.Ascending, TestGroupDataGrid);
                    break;
                case 3:
                    UpdateDatagridColumnSort(2, ListSortDirection.Descending, TestGroupDataGrid);
                    break;
            }
        }

        /// <summary>
        /// Cancels the add-group row. The command is subscribed here so that it executes.
        /// </summary>
        private void TestGroupRowCancelClicked(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CancelGroupAddMode.Execute().Subscribe();
        }

        private void TextGotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus means the first keystroke replaces the existing value.
            if (sender is TextBox textbox) textbox.SelectAll();
        }

        /// <summary>
        /// A left-button double-click opens the edit flow that matches the row type. A group row
        /// passes its Address to EditGroup, a device row passes the row itself to EditDevice, and
        /// any other item is ignored.
        /// </summary>
        private void DataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var dataItem = (sender as DataGridCell)?.DataContext;
                if (dataItem is TestGroupRowModel groupItem)
                {
                    ViewModel?.EditGroup.Execute(groupItem.Address)
                        .ObserveOnDispatcher()
                        .Subscribe();
                }
                else if (dataItem is EELDeviceRowModel device)
                {
                    ViewModel?.EditDevice.Execute(device)
                        .ObserveOnDispatcher()
                        .Subscribe();
                }
            }
        }

        /// <summary>
        /// Enter in a group cell saves the new group with addanother set to true, so the view model
        /// can start another add row. It only does this while a group is being edited.
        /// </summary>
        private void TestGroupDataGridCell_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (ViewModel?.IsGroupEditing ?? false)
                {
                    SaveNewGroup(true);
                }
            }
        }

        /// <summary>
        /// Translates a header click into a position in the test-group sort menu and executes that
        /// container's Select command. A header that is not sortable gives -1 and does nothing.
        /// </summary>
        private void TestGroupColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (sender is DataGridColumnHeader columnHeader)
            {
                int index = GetSortMenuItemIndex(columnHeader);

                if (index >= 0 && TestGroupSortMenuItem.Items[index] is SortContainer<BaseTestGroupRowModel> scontainer)
                {
                    scontainer.Select.Execute().Subscribe();
                }
            }
        }

        /// <summary>
        /// Restricts the count stepper to numeric input. The length limit comes from
        /// DataHelper.IntLength(63), or from DataHelper.IntLength(1440) when the text box belongs
        /// to a group row or the new-group row.
        /// </summary>
        private void CountStepper_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.OriginalSource is TextBox textbox)
            {
                int maxlength = DataHelper.IntLength(63);

                if (textbox.DataContext is TestGroupRowModel || textbox.DataContext is NewTestGroupRowModel)
                    maxlength = DataHelper.IntLength(1440);

                // Once the text already has maxlength characters and nothing is selected, further
                // input is blocked. With a selection, the typed text replaces it, so only the
                // non-numeric check applies.
                if (textbox.Text.Length > maxlength - 1 && textbox.SelectionLength == 0)
                    e.Handled = true;
                else
                    e.Handled = DataHelper.HasNonNumericCharacters.IsMatch(e.Text);

            }
        }

        /// <summary>
        /// Shows a modal window owned by this control's window and returns its outcome through
        /// interaction.SetOutput. Nothing is shown unless the first window parameter is non-null.
        /// </summary>
        private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow()");

            if (interaction == null)
            {
                Log.Error("Parameter interaction is null");
                return;
            }

            if (interaction.Input.WindowParameters.FirstOrDefault() != null)
            {
                switch (interaction.Input.WindowType)
                {
                    case SecondaryWindow.PasteConflict:
                        // Shows the paste-conflict dialog for the view model passed as the first
                        // parameter. If the dialog is accepted with at least one final entry,
                        // those entries are the output; otherwise the output is false.
                        var entryconflictvm = interaction.Input.WindowParameters.FirstOrDefault() as MultipleEntryConflictViewModel;
                        var win = new MultipleEntryConflictWindow()
                        {
                            ViewModel = entryconflictvm,
                            Owner = Window.GetWindow(this)
                        };
                        var result = win.ShowDialog();
                        if (result == true)
                        {
                            if (win.ViewModel.FinalEntries.Any())
                            {
                                interaction.SetOutput(win.ViewModel.FinalEntries);
                            }
                            else
                            {
                                Log.Warn("HandleDisplaySecondaryWindow - unable to parse output");
                                interaction.SetOutput(false);
                            }
                        }
                        else { interaction.SetOutput(false); }
                        break;
					case SecondaryWindow.EditGroup:
                        // The first parameter is the group and the last is the dialog's view
                        // model. The output is ShowDialog's nullable bool result.
                        var groupitem = interaction.Input.WindowParameters.FirstOrDefault() as CBus.Models.Group;
                        var vm = interaction.Input.WindowParameters.LastOrDefault() as AddEditGroupViewModel;
                        var addeditgroupwin = new AddEditGroupWindow(true, groupitem)
                        {
                            ViewModel = vm,
                            Owner = Window.GetWindow(this)
                        };
                        var groupresult = addeditgroupwin.ShowDialog();
                        interaction.SetOutput(groupresult);
                        break;
                    case SecondaryWindow.EditEELDevice:
                        // The last parameter is used as the edit window's view model. The output
                        // is the dialog's nullable bool result.
                        var eelsubchannel = interaction.Input.WindowParameters.FirstOrDefault() as SubChannel;
                        var eelvm = interaction.Input.WindowParameters.LastOrDefault() as EditEELDeviceViewModel;
                        var editeeldevicewin = new EditEELDeviceWindow()
                        {
                            ViewModel = eelvm,
                            Owner = Window.GetWindow(this)
                        };
                        var eelresult = editeeldevicewin.ShowDialog();
                        interaction.SetOutput(eelresult);
                        break;
                }
            }

            Log.Trace("Exited HandleDisplaySecondaryWindow()");
        }

        /// <summary>
        /// The lock together with the savinggroup flag allows only one save in flight. A request
        /// made while a save is running is dropped rather than queued, and nothing is saved while
        /// ViewModel is null. addanother is passed straight to the SaveNewGroup command.
        /// </summary>
        private void SaveNewGroup(bool addanother)
        {
            lock (this)
            {
                if (savinggroup == false && ViewModel != null)
                {
                    savinggroup = true;
                    ViewModel
                        .SaveNewGroup.Execute(addanother)
                        .ObserveOnDispatcher()
                        .Subscribe(_ => { }, _ => savinggroup = false, () => savinggroup = false);
                }
            }
        }

        /// <summary>
        /// Only the row holding the new-group model gets a Loaded handler. LoadingRow fires each
        /// time a row container is prepared, so the handler is attached again whenever that row is
        /// regenerated.
        /// </summary>
        private void TestGroupDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e.Row.Item is NewTestGroupRowModel) e.Row.Loaded += TestGroupDataGrid_Row_Loaded;
        }

        private void TestGroupDataGrid_Row_Loaded(object sender, RoutedEventArgs e)
        {
            var newrow = sender as DataGridRow;
            if (newrow is null) return;

            // The handler detaches itself so it runs once for each load of the row.
            newrow.Loaded -= TestGroupDataGrid_Row_Loaded;

            // When the add row appears in edit mode, its address ComboBox drop-down is opened so
            // the user can pick an address straight away.
            if (newrow.Item is NewTestGroupRowModel && ViewModel.IsGroupEditing)
            {
                if (newrow != null)
                {
                    FrameworkElement cellcontent = TestGroupAddressColumn.GetCellContent(newrow.Item);
                    var combobox = cellcontent.FindChild<ComboBox>();
                    if (combobox != null)
                    {
                        combobox.IsDropDownOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Escape cancels add mode. Delete removes the checked groups when allowed. Tab goes to
        /// HandleGroupsDataGridTab, and Enter saves the pending group. Any other key is left to the
        /// grid.
        /// </summary>
        private void TestGroupDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ViewModel?.CancelGroupAddMode?.Execute().Subscribe();
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                if (candeletegroups)
                {
                    ViewModel?.DeleteGroups?.Execute().Subscribe();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Tab)
            {
                HandleGroupsDataGridTab(e);
            }
            else if (e.Key == Key.Enter)
            {
                //don't know how to deal with combobox behaviour whilst it is open,
                //so only save if combobox is not open
                if (Keyboard.FocusedElement is ComboBoxItem)
                {
                    return;
                }

                if (ViewModel?.IsGroupEditing ?? false)
                {
                    // The key is always Enter in this branch, so the group is saved with
                    // addanother set to true.
                    SaveNewGroup(e.Key == Key.Enter);
                }
            

            }
        }

        /// <summary>
        /// Only a plain Tab is handled, and Shift+Tab keeps the default behaviour. If the first
        /// selected cell is in the last row and in the last or second-last column, Tab on the add
        /// row saves and requests another, and Tab on an ordinary last row enters add mode. With no
        /// selected cell, the default cell info has a null Column, so nothing happens.
        /// </summary>
        private void HandleGroupsDataGridTab(KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) { }
            else
            {
                var cellinfo = TestGroupDataGrid.SelectedCells;
                var gen = TestGroupDataGrid.ItemContainerGenerator;

                var cellInfo = cellinfo.FirstOrDefault();
                var selectedrow = gen.ContainerFromItem(cellInfo.Item);
                bool lastrow = gen.Items.LastOrDefault() == cellInfo.Item;

                var cellcolumn = cellInfo.Column;
                if (cellcolumn is not null)
                {
                    bool lastcolumn = cellcolumn.DisplayIndex == TestGroupDataGrid.Columns.Count - 1;
                    bool isdelete = cellcolumn.DisplayIndex == TestGroupDataGrid.Columns.Count - 2;

                    if (lastrow && ( lastcolumn || isdelete))
                    {
                        if (cellInfo.Item is NewTestGroupRowModel)
                        {
                            SaveNewGroup(true);
                            e.Handled = true;
                        }
                        else
                        {
                            if (canentergroupaddmode) ViewModel?.EnterGroupAddMode.Execute().Subscribe();
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In edit mode, selecting a cell of the new-group row moves focus into that cell's TextBox
        /// so typing goes there. When group selection is enabled, selecting any non-checkbox cell
        /// of a group row checks only that row. For example, clicking group B's name unchecks A and
        /// C and checks B.
        /// </summary>
        private void TestGroupDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (ViewModel.IsGroupEditing)
            {
                foreach (DataGridCellInfo newcell in e.AddedCells)
                {
                    if (newcell.Item is TestGroupRowModel) continue;
                    if (newcell.Item is NewTestGroupRowModel)
                    {
                        FrameworkElement cellcontent = newcell.Column.GetCellContent(newcell.Item);
                        var textbox = cellcontent.FindChild<TextBox>();
                        if (textbox != null)
                        {
                            textbox.Focus();
                        }
                    }
                }
            }

            if (ViewModel.IsTestGroupSelectionEnabled)
            {
                foreach (DataGridCellInfo newcell in e.AddedCells)
                {
                    if (newcell.Column == TestGroupCheckBoxColumn) continue;

                    if (newcell.Item is TestGroupRowModel row)
                    {
                        foreach (BaseTestGroupRowModel testgroup in ViewModel.Groups)
                        {
                            testgroup.IsChecked = (testgroup == row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When device selection is enabled, clicking a non-checkbox cell of a device row clears
        /// every device check first. It then checks only that row, so cell selection acts as single
        /// selection.
        /// </summary>
        private void DevicesDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (ViewModel.IsDeviceSelectionEnabled)
            {
                foreach (DataGridCellInfo newcell in e.AddedCells)
                {
                    if (newcell.Column == DevicesCheckBoxColumn) continue;

                    if (newcell.Item is EELDeviceRowModel row)
                    {
                        ViewModel.CheckableDevices.SetCheckState(false);
                        row.IsChecked = true;
                    }
                }
            }
        }

        private void DevicesDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (candeletedevices)
                {
                    // Delete is only acted on, and marked handled, when DeleteDevices can execute.
                    // Otherwise the grid gets the key.
                    ViewModel?.DeleteDevices?.Execute().Subscribe();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only columns 1 and 2 can be sorted here, and only if the grid has that column. Both
        /// columns' header arrows are cleared, then the view's sort descriptions are replaced by a
        /// single one on the chosen column's SortMemberPath.
        /// </summary>
        private void UpdateDatagridColumnSort(int columnNumber, ListSortDirection sortDirection, DataGrid dataGrid)
        {
            if (dataGrid.Columns.Count > columnNumber && (columnNumber == 1 || columnNumber == 2))
            {
                var column = dataGrid.Columns[columnNumber];

                dataGrid.Columns[1].SortDirection = null;
                dataGrid.Columns[2].SortDirection = null;

                dataGrid.Items.SortDescriptions.Clear();
                dataGrid.Items.SortDescriptions.Add(new SortDescription(column.SortMemberPath, sortDirection));
                column.SortDirection = sortDirection;
            }
        }

        /// <summary>
        /// Pairs each device template column with the view model's ascending and descending sort
        /// containers for it. The view model must be set before this runs. Containers are later
        /// matched by equality, so each container should appear in only one pair.
        /// </summary>
        void ConfigureDeviceSorting(Action<IDisposable> d)
        {
            Log.Trace("Entered ConfigureDeviceSorting");

            devicescolumnsortcontainers = new Dictionary<DataGridTemplateColumn, EELDeviceSortColumnContainers>()
            {
                {CDGAddressColumn,
                          new EELDeviceSortColumnContainers(ViewModel.CDGAddressColumnAscending, ViewModel.CDGAddressColumnDescending)},

                {CDGNameColumn,
                          new EELDeviceSortColumnContainers(ViewModel.CDGNameColumnAscending, ViewModel.CDGNameColumnDescending)},

                {LineABColumn,
                          new EELDeviceSortColumnContainers(ViewModel.LineABColumnAscending, ViewModel.LineABColumnDescending)},

                {LineNameColumn,
                          new EELDeviceSortColumnContainers(ViewModel.LineNameColumnAscending, ViewModel.LineNameColumnDescending)},

                {ObjectIDColumn,
                          new EELDeviceSortColumnContainers(ViewModel.ObjectIDColumnAscending, ViewModel.ObjectIDColumnDescending)},

                {EELNameColumn,
                          new EELDeviceSortColumnContainers(ViewModel.EELNameColumnAscending, ViewModel.EELNameColumnDescending)},

                {LightSourceLifeColumn,
                          new EELDeviceSortColumnContainers(ViewModel.LightSourceLifeColumnAscending, ViewModel.LightSourceLifeColumnDescending)},

                {TestGroupColumn,
                          new EELDeviceSortColumnContainers(ViewModel.TestGroupColumnAscending, ViewModel.TestGroupColumnDescending)}

            };

            Log.Trace("Exited ConfigureDeviceSorting");
        }

        /// <summary>
        /// Returns a position in the test-group sort menu, using the same order as
        /// TestGroupSortMenuItem_Click. A column currently sorted ascending gives 1, the descending
        /// entry, and otherwise 0. A header whose content text is "Name" adds 2, so Name sorted
        /// ascending gives 3. A null or non-sortable header returns -1.
        /// </summary>
        private int GetSortMenuItemIndex(DataGridColumnHeader columnHeader)
        {
            int index = -1;
            if (columnHeader is not null && columnHeader.CanUserSort == true)
            {
                if (columnHeader.SortDirection == ListSortDirection.Ascending)
                {
                    index = 1; // descending
                }
                else
                {
                    index = 0; // ascending
                }

                if (columnHeader.Content.ToString() == "Name")
                {
                    // bump the index by two if we are clicking the Name column
                    index += 2;
                }
            }
            return index;
        }

        /// <summary>
        /// Finds the column pair that contains the clicked sort container. The lambda records
        /// through isascending whether it matched the ascending or the descending side. That
        /// column's SortMemberPath is then applied to the devices grid in the matching direction. A
        /// container found in no pair leaves sorting unchanged.
        /// </summary>
        private void DeviceSortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mi = e.OriginalSource as MenuItem;
            if (mi.DataContext is SortContainer<BaseDeviceEELRowModel> sortcontainer)
            {
                bool isascending = false;
                EELDeviceSortColumnContainers containers = devicescolumnsortcontainers.Values.FirstOrDefault(x =>
                {
                    var ascending = x.Ascending.Equals(sortcontainer);
                    var contains = ascending || x.Descending.Equals(sortcontainer);
                    if(contains)
                    {
                        isascending = ascending;
                    }

                    return contains;
                });

                if (containers is not null)
                {
                    // Wrapping each pair in a nullable lets FirstOrDefault return null when
                    // nothing matches, instead of a default pair with a null key.
                    var datagridcolumn = devicescolumnsortcontainers.Where(x => x.Value == containers)
                        .Select(c => new KeyValuePair<DataGridTemplateColumn, EELDeviceSortColumnContainers>?(c))
                        .FirstOrDefault();

                    if (datagridcolumn.HasValue)
                    {
                        var s = datagridcolumn.Value.Key.SortMemberPath;
                        UpdateSortDirection(datagridcolumn.Value.Key.SortMemberPath, isascending, DevicesDataGrid);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the sort arrow on every column, then applies a single sort description on
        /// sortpath and sets the arrow on the first column with that SortMemberPath. A null or
        /// empty path clears the arrows but leaves the existing sort descriptions in place.
        /// </summary>
        private void UpdateSortDirection(string sortpath, bool isascending, DataGrid dataGrid)
        {
            foreach (var column in dataGrid.Columns) column.SortDirection = null;

            if (!string.IsNullOrEmpty(sortpath))
            {
                DataGridColumn column = dataGrid.Columns.FirstOrDefault(x => x.SortMemberPath == sortpath);
                ListSortDirection sortDirection = (isascending)?ListSortDirection.Ascending:ListSortDirection.Descending;
                SortDescription sortdesc = new SortDescription(sortpath, sortDirection);
                dataGrid.Items.SortDescriptions.Clear();
                dataGrid.Items.SortDescriptions.Add(sortdesc);
                column.SortDirection = sortDirection;
            }
        }

        /// <summary>
        /// Opens the add-multiple-devices popup from the menu item's drop-down part and marks the
        /// click handled.
        /// </summary>
        private void AddDevicesMenuItem_DropDownClick(object sender, RoutedEventArgs e)
        {
            AddMultipleDevicePopup.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// A header click on a device column runs one of the two sort containers for that column.
        /// An unsorted or descending column selects ascending, and an ascending one selects
        /// descending, so clicks go none, ascending, descending, ascending and so on. Columns
        /// missing from the dictionary are not handled here.
        /// </summary>
        private void DevicesColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (sender is DataGridColumnHeader columnHeader)
            {
                if (columnHeader.Column is DataGridTemplateColumn column)
                {
                    var columncontainers = devicescolumnsortcontainers.GetValueOrDefault(column);
                    if (columncontainers != default)
                    {
                        if(columnHeader.SortDirection == null ||
                            columnHeader.SortDirection == ListSortDirection.Descending)
                        {
                            columncontainers.Ascending.Select.Execute().Subscribe();
                            e.Handled = true;
                        }
                        else
                        {
                            columncontainers.Descending.Select.Execute().Subscribe();
                            e.Handled = true;
                        }
                    }

                    
                }

            }
        }

        /// <summary>
        /// Works the same way as CountStepper_PreviewTextInput but with a single limit taken from
        /// DataHelper.IntLength(7300). At that length, input with no selection is blocked, and
        /// otherwise only non-numeric characters are rejected.
        /// </summary>
        private void CountStepper_PreviewInput(object sender, TextCompositionEventArgs e)
        {
            if (e.OriginalSource is TextBox textbox)
            {
                int maxlength = DataHelper.IntLength(7300);

                if (textbox.Text.Length > maxlength - 1 && textbox.SelectionLength == 0)
                    e.Handled = true;
                else
                    e.Handled = DataHelper.HasNonNumericCharacters.IsMatch(e.Text);

            }
        }
    }
}
