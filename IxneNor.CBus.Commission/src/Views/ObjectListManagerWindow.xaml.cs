/*
 * Code-behind for a WPF window whose four tree-list grids (object list items, groups, devices, EEL
 * devices) and two combo boxes are driven by the view model through ReactiveUI bindings. The
 * constructor gives each grid an empty root node, ties window closing to the view model's
 * confirm-and-save, and defers all binding to activation. On activation, the view model's
 * collections become the root nodes' children, selections and search texts bind both ways,
 * commands bind to buttons, and busy flags drive each grid's busy overlay. Per-grid dictionaries
 * map each sortable column to its pair of view-model sort containers, and the selected container
 * is turned back into column sort arrows. Header taps, checkbox presses and Ctrl-clicks go the
 * other way: they pick a sort container or toggle an item's IsChecked, refresh the grid, and ask
 * the view model to recompute its select-all state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;

using ActiproSoftware.Windows.Controls.Grids;

using DynamicData;

using ReactiveMarbles.ObservableEvents;

using ReactiveUI;

using JaldeMex.BrandIdentity.Controls.Extensions;

using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;

using Windows = System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MouseLeftButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for ObjectListManagerWindow.xaml
    /// </summary>
    public partial class ObjectListManagerWindow : BaseReactiveWindow<ObjectListManagerViewModel>
    {
        /// <summary>
        /// Set as the object grid's RootItem in the constructor; on activation its Children is
        /// replaced by the view model's ObjectListItems, so the grid's rows come from that
        /// collection.
        /// </summary>
        private ObjectListItemModel ObjectListItemRootNode = new ObjectListItemModel();
        private GridItemModel GroupsRootNode = new GridItemModel();
        private ObjectListDeviceChannelModel DeviceRootNode = new ObjectListDeviceChannelModel();
        private ObjectListDeviceChannelSubChannelModel EELDeviceRootNode = new ObjectListDeviceChannelSubChannelModel();

        /// <summary>
        /// Maps each sortable column to its ascending and descending sort containers. It is filled
        /// in ConfigureGroupsSorting during activation, and the matching header-tap handler looks
        /// columns up here, so activation must run before any header tap is handled.
        /// </summary>
        private Dictionary<TreeListViewColumn, GroupsSortColumnContainers> groupscolumnsortcontainers;
        private Dictionary<TreeListViewColumn, DevicesSortColumnContainers> devicecolumnsortcontainers;
        private Dictionary<TreeListViewColumn, EELDevicesSortColumnContainers> eeldevicecolumnsortcontainers;
        private Dictionary<TreeListViewColumn, ObjectsSortColumnContainers> objectlistcolumnsortcontainers;

        public ObjectListManagerWindow()
        {
            InitializeComponent();

            // Root items are attached here, before activation, so that the later OneWayBind calls
            // only need to replace each root's Children.
            ObjectListItemsDataGrid.RootItem = ObjectListItemRootNode;
            GroupsDataGrid.RootItem = GroupsRootNode;
            DeviceDataGrid.RootItem = DeviceRootNode;
            EELDeviceDataGrid.RootItem = EELDeviceRootNode;

            // ConfirmAndSaveObjectList is started on every Closing event; the CancelEventArgs is
            // passed along but is not changed in this class.
            this.Events()
                .Closing
                .Subscribe(async x => await ObjectListManagerWindow_Closing(x));
            // Everything registered through the callback lives for one activation and is disposed
            // when the view deactivates, so the bindings are rebuilt on each activation.
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        public void ViewActivated(Action<IDisposable> d)
        {
            // The localized title format receives the device name and is applied again whenever
            // DeviceName changes.
            d(this.WhenAnyValue(x => x.ViewModel.DeviceName)
                .Subscribe(n =>
                {
                    Title = string.Format(CBus.Language.Networks.ObjectListManager_Title, n);
                })
            );

            d(this.OneWayBind(ViewModel,
                               vm => vm.ObjectListItems,
                               v => v.ObjectListItemRootNode.Children));

            d(this.Bind(ViewModel,
                               vm => vm.SelectedObjectItem,
                               v => v.ObjectListItemsDataGrid.SelectedItem));

            // Both the delete button and the remove button run the same RemoveAssignedApplication
            // command.
            d(this.BindCommand(ViewModel,
                                vm => vm.RemoveAssignedApplication,
                                v => v.ObjectItemDeleteButton));

            d(this.BindCommand(ViewModel,
                                vm => vm.RemoveAssignedApplication,
                                v => v.ObjectItemRemoveButton));

            d(this.BindCommand(ViewModel,
                                vm => vm.AssignApplication,
                                v => v.ObjectItemAddButton));

            d(this.OneWayBind(ViewModel,
                              vm => vm.NetworkLists,
                              v => v.NetworkCombobox.ItemsSource));

            d(this.Bind(ViewModel,
                        vm => vm.SelectedNetwork,
                        v => v.NetworkCombobox.SelectedItem));

            d(this.OneWayBind(ViewModel,
                              vm => vm.ApplicationLists,
                              v => v.ApplicationCombobox.ItemsSource));

            d(this.Bind(ViewModel,
                        vm => vm.SelectedApplication,
                        v => v.ApplicationCombobox.SelectedItem));

            d(this.OneWayBind(ViewModel,
                              vm => vm.GroupLists,
                              v => v.GroupsRootNode.Children));

            d(this.Bind(ViewModel,
                               vm => vm.SelectedGroup,
                               v => v.GroupsDataGrid.SelectedItem));

            d(this.Bind(ViewModel,
                               vm => vm.GroupSearchText,
                               v => v.SearchTextBox.Text));

            d(this.Bind(ViewModel,
                               vm => vm.ObjectSearchText,
                               v => v.ObjectSearchTextBox.Text));

            d(this.OneWayBind(ViewModel,
                              vm => vm.GroupsHeader,
                              v => v.GroupsHeader.Text));

            d(this.OneWayBind(ViewModel,
                              vm => vm.DeviceLists,
                              v => v.DeviceRootNode.Children));

            d(this.Bind(ViewModel,
                               vm => vm.SelectedDevice,
                               v => v.DeviceDataGrid.SelectedItem));

            d(this.OneWayBind(ViewModel,
                              vm => vm.EELDeviceLists,
                              v => v.EELDeviceRootNode.Children));

            d(this.Bind(ViewModel,
                               vm => vm.SelectedEELDevice,
                               v => v.EELDeviceDataGrid.SelectedItem));

            d(this.BindCommand(ViewModel,
                               vm => vm.SaveObjectLists,
                               v => v.OkButton));

            // Bind with custom converters: from view model to view it sets the grid's busy overlay
            // and returns the grid itself as the bound value; from view to view model it reads the
            // overlay state back. The three bindings that follow use the same pattern for the
            // other grids.
            d(this.Bind(ViewModel, vm => vm.IsBusy,
                  view => view.ObjectListItemsDataGrid,
                  vmValue => { ObjectListItemsDataGrid.SetBusyOverlayIsBusy(vmValue); return ObjectListItemsDataGrid; },
                  view => { return ObjectListItemsDataGrid.GetBusyOverlayIsBusy(); }));

            d(this.Bind(ViewModel, vm => vm.IsGroupGridBusy,
                  view => view.GroupsDataGrid,
                  vmValue => { GroupsDataGrid.SetBusyOverlayIsBusy(vmValue); return GroupsDataGrid; },
                  view => { return GroupsDataGrid.GetBusyOverlayIsBusy(); }));

            d(this.Bind(ViewModel, vm => vm.IsDeviceGridBusy,
                  view => view.DeviceDataGrid,
                  vmValue => { DeviceDataGrid.SetBusyOverlayIsBusy(vmValue); return DeviceDataGrid; },
                  view => { return DeviceDataGrid.GetBusyOverlayIsBusy(); }));

            d(this.Bind(ViewModel, vm => vm.IsEELDeviceGridBusy,
                  view => view.EELDeviceDataGrid,
                  vmValue => { EELDeviceDataGrid.SetBusyOverlayIsBusy(vmValue); return EELDeviceDataGrid; },
                  view => { return EELDeviceDataGrid.GetBusyOverlayIsBusy(); }));

            // True maps to Visible and false to Hidden, so the text block keeps its layout space
            // while it is not shown.
            d(this.OneWayBind(ViewModel, vm => vm.ErrorDeviceTooltipVisible,
                  view => view.InfoTextBlock.Visibility,
                  (infovisible) => { return (infovisible) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden; }));

            // The sorting setup reads sort containers from ViewModel directly, so it runs here,
            // once ViewModel is available, and not in the constructor.
            ConfigureGroupsSorting(d);
            ConfigureObjectListSorting(d);
            ConfigureDevicesSorting(d);
            ConfigureEELDevicesSorting(d);

            // Item1 is the total count and Item2 the checked count. With 3 of 10 checked the title
            // reads "<Objects> (3/10)"; with none checked it reads "<Objects> (10)".
            d(this.WhenAnyValue(x => x.ViewModel.ObjectListItemsCount, x => x.ViewModel.ObjectListCheckedItemsCount)
                .Subscribe(c =>
                {
                    if (c.Item2 > 0)
                    {
                        ObjectItemTitle.Text = $"{CBus.Language.Networks.ObjectListManager_Objects} ({c.Item2}/{c.Item1})";
                    }
                    else
                    {
                        ObjectItemTitle.Text = $"{CBus.Language.Networks.ObjectListManager_Objects} ({c.Item1})";
                    }
                }));

            d(this.WhenAnyValue(x => x.ViewModel.NetworkCount)
               .Subscribe(c => 
               { 
                   NetworkTitle.Text = $"{CBus.Language.Networks.CBusNetworks} ({c})"; 
               }));

            d(this.WhenAnyValue(x => x.ViewModel.ApplicationCount)
               .Subscribe(c =>
               {
                   ApplicationsTitle.Text = $"{CBus.Language.Networks.ApplicationsWorkspace_Title} ({c})";
               }));

            // Only true is forwarded. Assigning DialogResult to a window opened with ShowDialog
            // closes it, which in turn raises Closing and the confirm-and-save above.
            d(this.WhenAnyValue(x => x.ViewModel.DialogResult)
               .Where(x => x == true)
               .Subscribe(c =>
               {
                   DialogResult = true;
               }));

            // When loading ends, an unchecked selected item is deselected, and the items view is
            // refreshed so rows show current IsChecked values. The three subscriptions that follow
            // do the same for the other grids and their own busy flags.
            d(this.WhenAnyValue(x => x.ViewModel.IsBusy)
                .Where(x => x == false)
                .Subscribe(c =>
                {
                    var selecteditem = ObjectListItemsDataGrid.SelectedItem as ObjectListItemModel;
                    if (selecteditem != null)
                    {
                        if (!selecteditem.IsChecked)
                        {
                            ObjectListItemsDataGrid.SelectedItem = null;
                        }
                    }
                    ObjectListItemsDataGrid.Items?.Refresh();
                }));

            d(this.WhenAnyValue(x => x.ViewModel.IsGroupGridBusy)
                .Where(x => x == false)
                .Subscribe(c =>
                {
                    var selecteditem = GroupsDataGrid.SelectedItem as GridItemModel;
                    if (selecteditem != null)
                    {
                        if (!selecteditem.IsChecked)
                        {
                            GroupsDataGrid.SelectedItem = null;
                        }
                    }
                    GroupsDataGrid.Items?.Refresh();
                }));

            d(this.WhenAnyValue(x => x.ViewModel.IsDeviceGridBusy)
                .Where(x => x == false)
                .Subscribe(c =>
                {
                    var selecteditem = DeviceDataGrid.SelectedItem as ObjectListDeviceChannelModel;
                    if (selecteditem != null)
                    {
                        if (!selecteditem.IsChecked)
                        {
                            DeviceDataGrid.SelectedItem = null;
                        }
                    }
                    DeviceDataGrid.Items?.Refresh();
                }));

            d(this.WhenAnyValue(x => x.ViewModel.IsEELDeviceGridBusy)
                .Where(x => x == false)
                .Subscribe(c =>
                {
                    var selecteditem = EELDeviceDataGrid.SelectedItem as ObjectListDeviceChannelSubChannelModel;
                    if (selecteditem != null)
                    {
                        if (!selecteditem.IsChecked)
                        {
                            EELDeviceDataGrid.SelectedItem = null;
                        }
                    }
                    EELDeviceDataGrid.Items?.Refresh();
                }));
        }

        /// <summary>
        /// Awaits the view model's confirm-and-save; no cancellation decision is made here.
        /// </summary>
        private async System.Threading.Tasks.Task ObjectListManagerWindow_Closing(CancelEventArgs x)
        {
            await ViewModel.ConfirmAndSaveObjectList();
        }

        #region ColumnHeaderTapped

        /// <summary>
        /// Builds the column map, then for each column subscribes to
        /// GroupsSortParameters.SelectedItem and pushes the column's SortDirection. A column gets a
        /// direction only when the selected container is one of its own, so one column at a time
        /// shows an arrow. For example, choosing GroupNameDescending yields Descending on
        /// GroupNameColumn and null on GroupAddressColumn.
        /// </summary>
        private void ConfigureGroupsSorting(Action<IDisposable> d)
        {
            Log.Trace($"Entered {nameof(ConfigureGroupsSorting)}");

            groupscolumnsortcontainers = new Dictionary<TreeListViewColumn, GroupsSortColumnContainers>
            {
                { GroupAddressColumn, new GroupsSortColumnContainers(ViewModel.GroupAddressAscending, ViewModel.GroupAddressDescending) },
                { GroupNameColumn, new GroupsSortColumnContainers(ViewModel.GroupNameAscending, ViewModel.GroupNameDescending) }
            };

            // The foreach variable is fresh on each iteration in C#, so each lambda keeps its own
            // column's containers.
            foreach (var column in groupscolumnsortcontainers)
            {
                d(this.WhenAnyValue(x => x.ViewModel.GroupsSortParameters.SelectedItem)
                        .Select(item => SortDirection(item, column.Value.Ascending, column.Value.Descending))
                        .BindTo(column.Key, c => c.SortDirection));
            }

            Log.Trace($"Exited {nameof(ConfigureGroupsSorting)}");
        }

        /// <summary>
        /// Same scheme as the groups grid, over three object-list columns driven by
        /// ObjectSortParameters.
        /// </summary>
        private void ConfigureObjectListSorting(Action<IDisposable> d)
        {
            Log.Trace($"Entered {nameof(ConfigureObjectListSorting)}");

            objectlistcolumnsortcontainers = new Dictionary<TreeListViewColumn, ObjectsSortColumnContainers>
            {
                { ObjectListColumnNetwork, new ObjectsSortColumnContainers(ViewModel.ObjectNetworkAscending, ViewModel.ObjectNetworkDescending) },
                { ObjectListColumnApplication, new ObjectsSortColumnContainers(ViewModel.ObjectApplicationAscending, ViewModel.ObjectApplicationDescending) },
                { ObjectListColumnName, new ObjectsSortColumnContainers(ViewModel.ObjectNameAscending, ViewModel.ObjectNameDescending) }
            };

            foreach (var column in objectlistcolumnsortcontainers)
            {
                d(this.WhenAnyValue(x => x.ViewModel.ObjectSortParameters.SelectedItem)
                        .Select(item => SortDirection(item, column.Value.Ascending, column.Value.Descending))
                        .BindTo(column.Key, c => c.SortDirection));
            }

            Log.Trace($"Exited {nameof(ConfigureObjectListSorting)}");
        }

        /// <summary>
        /// Same scheme over four device and channel columns driven by DeviceSortParameters.
        /// </summary>
        private void ConfigureDevicesSorting(Action<IDisposable> d)
        {
            Log.Trace($"Entered {nameof(ConfigureDevicesSorting)}");

            devicecolumnsortcontainers = new Dictionary<TreeListViewColumn, DevicesSortColumnContainers>
            {
                { DeviceIDColumn, new DevicesSortColumnContainers(ViewModel.DeviceIDAscending, ViewModel.DeviceIDDescending) },
                { DeviceNameColumn, new DevicesSortColumnContainers(ViewModel.DeviceNameAscending, ViewModel.DeviceNameDescending) },
                { ChannelIDColumn, new DevicesSortColumnContainers(ViewModel.ChannelIDAscending, ViewModel.ChannelIDDescending) },
                { ChannelNameColumn, new DevicesSortColumnContainers(ViewModel.ChannelNameAscending, ViewModel.ChannelNameDescending) }
            };

            foreach (var column in devicecolumnsortcontainers)
            {
                d(this.WhenAnyValue(x => x.ViewModel.DeviceSortParameters.SelectedItem)
                        .Select(item => SortDirection(item, column.Value.Ascending, column.Value.Descending))
                        .BindTo(column.Key, c => c.SortDirection));
            }

            Log.Trace($"Exited {nameof(ConfigureDevicesSorting)}");
        }

        /// <summary>
        /// Same scheme over five EEL columns driven by EELDeviceSortParameters.
        /// </summary>
        private void ConfigureEELDevicesSorting(Action<IDisposable> d)
        {
            Log.Trace($"Entered {nameof(ConfigureEELDevicesSorting)}");

            eeldevicecolumnsortcontainers = new Dictionary<TreeListViewColumn, EELDevicesSortColumnContainers>
            {
                { EELDeviceNameColumn, new EELDevicesSortColumnContainers(ViewModel.EELDeviceNameAscending, ViewModel.EELDeviceNameDescending) },
                { EELChannelNameColumn, new EELDevicesSortColumnContainers(ViewModel.EELChannelNameAscending, ViewModel.EELChannelNameDescending) },
                { EELSubChannelIDColumn, new EELDevicesSortColumnContainers(ViewModel.EELSubChannelIDAscending, ViewModel.EELSubChannelIDDescending) },
                { EELSubChannelNameColumn, new EELDevicesSortColumnContainers(ViewModel.EELSubChannelNameAscending, ViewModel.EELSubChannelNameDescending) },
                { EELTestGroupNameColumn, new EELDevicesSortColumnContainers(ViewModel.EELTestGroupNameAscending, ViewModel.EELTestGroupNameDescending) }
            };

            foreach (var column in eeldevicecolumnsortcontainers)
            {
                d(this.WhenAnyValue(x => x.ViewModel.EELDeviceSortParameters.SelectedItem)
                        .Select(item => SortDirection(item, column.Value.Ascending, column.Value.Descending))
                        .BindTo(column.Key, c => c.SortDirection));
            }

            Log.Trace($"Exited {nameof(ConfigureEELDevicesSorting)}");
        }

        #endregion ColumnHeaderTapped

        /// <summary>
        /// Compares the selected container with a column's two containers using ==. It returns null
        /// when the item matches neither, including when the item is null, which clears that
        /// column's arrow.
        /// </summary>
        private ColumnSortDirection? SortDirection<T>(SortContainer<T> item, SortContainer<T> ascending, SortContainer<T> descending)
        {
            if (item == ascending)
            {
                return ColumnSortDirection.Ascending;
            }
            else if (item == descending)
            {
                return ColumnSortDirection.Descending;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Marks the press handled so it stops routing, and toggles the model through
        /// UpdateIsChecked instead. The grid is then refreshed so the row re-reads IsChecked, and
        /// the view model recalculates the groups select-all state. Presses on items of other types
        /// are left alone.
        /// </summary>
        private void GroupsCheckBox_Click(object sender, MouseLeftButtonEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is GridItemModel checkedItem)
            {
                e.Handled = true;
                checkedItem.UpdateIsChecked(!checkedItem.IsChecked);
                GroupsDataGrid.Items.Refresh();
                ViewModel.UpdateGroupsSelectAllState();
            }
        }

        /// <summary>
        /// A single handler serves both device grids and picks the branch by the checkbox's
        /// DataContext type, testing the channel model before the sub-channel model. If neither
        /// type matches, the event is not marked handled and routes on as usual.
        /// </summary>
        private void DeviceCheckBox_PreviewMouseDown(object sender, MouseLeftButtonEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ObjectListDeviceChannelModel checkedItem)
            {
                e.Handled = true;
                checkedItem.UpdateIsChecked(!checkedItem.IsChecked);
                DeviceDataGrid.Items.Refresh();
                ViewModel.UpdateDevicesSelectAllState();
            }
            else if (sender is CheckBox checkBox1 && checkBox1.DataContext is ObjectListDeviceChannelSubChannelModel checkedItem1)
            {
                e.Handled = true;
                checkedItem1.UpdateIsChecked(!checkedItem1.IsChecked);
                EELDeviceDataGrid.Items.Refresh();
                ViewModel.UpdateEELDevicesSelectAllState();
            }
        }

        /// <summary>
        /// Same toggle, refresh and select-all update as the groups checkbox, applied to object
        /// list items.
        /// </summary>
        private void ObjectListCheckBox_PreviewMouseDown(object sender, MouseLeftButtonEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ObjectListItemModel checkedItem)
            {
                e.Handled = true;
                checkedItem.UpdateIsChecked(!checkedItem.IsChecked);
                ObjectListItemsDataGrid.Items.Refresh();
                ViewModel.UpdateSelectAllObjectItemState();
            }
        }

        /// <summary>
        /// Columns missing from the map give the default value and are ignored. An unsorted or
        /// descending column moves to ascending, and an ascending one moves to descending, so taps
        /// cycle ascending, descending, ascending and never return to unsorted. The arrow itself is
        /// set by the subscription in ConfigureGroupsSorting and not here.
        /// </summary>
        private void GroupsDataGrid_ColumnHeaderTapped(object sender, TreeListViewColumnEventArgs e)
        {
            Log.Trace($"Entered {nameof(GroupsDataGrid_ColumnHeaderTapped)}");

            GroupsSortColumnContainers components = groupscolumnsortcontainers.GetValueOrDefault(e.Column);
            if (components != default(GroupsSortColumnContainers))
            {
                if (e.Column.SortDirection is null || e.Column.SortDirection == ColumnSortDirection.Descending)
                {
                    ViewModel.GroupsSortParameters.SelectedItem = components.Ascending;
                }
                else
                {
                    ViewModel.GroupsSortParameters.SelectedItem = components.Descending;
                }
            }

            Log.Trace($"Exited {nameof(GroupsDataGrid_ColumnHeaderTapped)}");
        }

        /// <summary>
        /// Same tap cycle for the object list grid, writing to ObjectSortParameters.
        /// </summary>
        private void ObjectListItemsDataGrid_ColumnHeaderTapped(object sender, TreeListViewColumnEventArgs e)
        {
            Log.Trace($"Entered {nameof(ObjectListItemsDataGrid_ColumnHeaderTapped)}");

            ObjectsSortColumnContainers components = objectlistcolumnsortcontainers.GetValueOrDefault(e.Column);
            if (components != default(ObjectsSortColumnContainers))
            {
                if (e.Column.SortDirection is null || e.Column.SortDirection == ColumnSortDirection.Descending)
                {
                    ViewModel.ObjectSortParameters.SelectedItem = components.Ascending;
                }
                else
                {
                    ViewModel.ObjectSortParameters.SelectedItem = components.Descending;
                }
            }

            Log.Trace($"Exited {nameof(ObjectListItemsDataGrid_ColumnHeaderTapped)}");
        }

        /// <summary>
        /// Same tap cycle for the device grid, writing to DeviceSortParameters.
        /// </summary>
        private void DeviceDataGrid_ColumnHeaderTapped(object sender, TreeListViewColumnEventArgs e)
        {
            Log.Trace($"Entered {nameof(DeviceDataGrid_ColumnHeaderTapped)}");

            DevicesSortColumnContainers components = devicecolumnsortcontainers.GetValueOrDefault(e.Column);
            if (components != default(DevicesSortColumnContainers))
            {
                if (e.Column.SortDirection is null || e.Column.SortDirection == ColumnSortDirection.Descending)
                {
                    ViewModel.DeviceSortParameters.SelectedItem = components.Ascending;
                }
                else
                {
                    ViewModel.DeviceSortParameters.SelectedItem = components.Descending;
                }
            }

            Log.Trace($"Exited {nameof(DeviceDataGrid_ColumnHeaderTapped)}");
        }

        /// <summary>
        /// Same tap cycle for the EEL device grid, writing to EELDeviceSortParameters.
        /// </summary>
        private void EELDeviceDataGrid_ColumnHeaderTapped(object sender, TreeListViewColumnEventArgs e)
        {
            Log.Trace($"Entered {nameof(EELDeviceDataGrid_ColumnHeaderTapped)}");

            EELDevicesSortColumnContainers components = eeldevicecolumnsortcontainers.GetValueOrDefault(e.Column);
            if (components != default(EELDevicesSortColumnContainers))
            {
                if (e.Column.SortDirection is null || e.Column.SortDirection == ColumnSortDirection.Descending) 
                {
                    ViewModel.EELDeviceSortParameters.SelectedItem = components.Ascending;
                }
                else
                {
                    ViewModel.EELDeviceSortParameters.SelectedItem = components.Descending;
                }
            }

            Log.Trace($"Exited {nameof(EELDeviceDataGrid_ColumnHeaderTapped)}");
        }

        /// <summary>
        /// Acts only when the modifiers are exactly Ctrl or Ctrl+Shift; adding Alt, or a plain or
        /// Shift-only click, falls through. It toggles the currently selected item and deselects it
        /// if that leaves it unchecked, so a selected row stays checked. The event is then marked
        /// handled and select-all is recomputed.
        /// </summary>
        private void ObjectListItemsDataGrid_PreviewMouseLeftButtonUp(object sender, MouseLeftButtonEventArgs e)
        {
            if ((Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)) && ObjectListItemsDataGrid.SelectedItem is ObjectListItemModel clickedItem)
            {
                clickedItem.UpdateIsChecked(!clickedItem.IsChecked);
                ObjectListItemsDataGrid.Items.Refresh();

                if (!clickedItem.IsChecked)
                    ObjectListItemsDataGrid.SelectedItem = null;

                e.Handled = true;

                ViewModel.UpdateSelectAllObjectItemState();
            }
        }

        /// <summary>
        /// Same Ctrl-click toggle for the groups grid, updating the groups select-all state.
        /// </summary>
        private void GroupsDataGrid_PreviewMouseLeftButtonUp(object sender, MouseLeftButtonEventArgs e)
        {
            if ((Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)) && GroupsDataGrid.SelectedItem is GridItemModel clickedItem)
            {
                clickedItem.UpdateIsChecked(!clickedItem.IsChecked);
                GroupsDataGrid.Items.Refresh();

                if (!clickedItem.IsChecked)
                    GroupsDataGrid.SelectedItem = null;

                e.Handled = true;

                ViewModel.UpdateGroupsSelectAllState();
            }
        }

        /// <summary>
        /// Same Ctrl-click toggle for the device grid, updating the devices select-all state.
        /// </summary>
        private void DeviceDataGrid_PreviewMouseLeftButtonUp(object sender, MouseLeftButtonEventArgs e)
        {
            if ((Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)) && DeviceDataGrid.SelectedItem is ObjectListDeviceChannelModel clickedItem)
            {
                clickedItem.UpdateIsChecked(!clickedItem.IsChecked);
                DeviceDataGrid.Items.Refresh();

                if (!clickedItem.IsChecked)
                    DeviceDataGrid.SelectedItem = null;

                e.Handled = true;

                ViewModel.UpdateDevicesSelectAllState();
            }
        }

        /// <summary>
        /// Same Ctrl-click toggle for the EEL device grid, updating the EEL select-all state.
        /// </summary>
        private void EELDeviceDataGrid_PreviewMouseLeftButtonUp(object sender, MouseLeftButtonEventArgs e)
        {
            if ((Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)) && EELDeviceDataGrid.SelectedItem is ObjectListDeviceChannelSubChannelModel clickedItem)
            {
                clickedItem.UpdateIsChecked(!clickedItem.IsChecked);
                EELDeviceDataGrid.Items.Refresh();

                if (!clickedItem.IsChecked)
                    EELDeviceDataGrid.SelectedItem = null;

                e.Handled = true;

                ViewModel.UpdateEELDevicesSelectAllState();
            }
        }
    }
}
