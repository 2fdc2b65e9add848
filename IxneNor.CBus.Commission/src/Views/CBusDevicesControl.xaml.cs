/*
 * Code-behind for a WPF workspace with two tree lists: devices in the project and devices found on
 * the network. On activation it binds view-model text, progress values, commands and enabled
 * states to the controls. It keeps each column header's sort arrow in step with the view model's
 * selected sort item, in both directions. It lets the two panes share one grid through expanders
 * and a splitter. The header and available heights it measures feed the expand, collapse and drag
 * handlers. It also answers the view model's requests to show secondary windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Joins;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveUI;
using Splat;
using JaldeMex.BrandIdentity.Controls.Extensions;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using JaldeMex.BrandIdentity.Controls;
using DynamicData.Binding;
using ReactiveMarbles.ObservableEvents;
using ActiproSoftware.Windows.Controls.Grids;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for CBusDevicesControl.xaml
/// </summary>
public partial class CBusDevicesControl : BaseReactiveView < CBusDevicesViewModel >
    {
        /// <summary>
        /// Extra pixels added to each measured header panel height. The total is used as that
        /// pane's collapsed row size.
        /// </summary>
        private int HeaderPaddingAndMarginHeight = 10;
        /// <summary>
        /// Starts at 43 and is replaced with measured values in ViewActivated and the header
        /// SizeChanged handlers.
        /// </summary>
        private int ProjectHeaderHeight = 43;
        private int NetworkHeaderHeight = 43;
        private int SplitterHeight = 30;
        /// <summary>
        /// Height the project row gets when the network pane is collapsed: the inner grid's height
        /// minus the network header and the splitter.
        /// </summary>
        private int ProjectAvailableHeight=0;
        private int NetworkAvailableHeight=0;
        /// <summary>
        /// Row heights saved by the splitter drag handler and restored when both panes are expanded
        /// again. Both start at 1*, which splits the panes equally.
        /// </summary>
        private GridLength savedProjectHeight = new GridLength(1, GridUnitType.Star);
        private GridLength savedNetworkHeight = new GridLength(1, GridUnitType.Star);
        /// <summary>
        /// Filled in ConfigureProjectDeviceSorting. It stays null until then, so header taps before
        /// that call would fail.
        /// </summary>
        private Dictionary<TreeListViewColumn, ProjectSortColumnContainers> projectcolumnsortcontainers;
        private Dictionary<TreeListViewColumn, NetworkSortColumnContainers> networkcolumnsortcontainers;
        /// <summary>
        /// Root items of the two tree lists. Their Children are bound to the view model's device
        /// collections in ViewActivated.
        /// </summary>
        public CBusDeviceRowModel ProjectRootNode = new CBusDeviceRowModel(null, null);
        public CBusNetworkDeviceRowModel NetworkRootNode = new CBusNetworkDeviceRowModel();
        /// <summary>
        /// Last value of DeleteProjectDevice.CanExecute, cached so the Delete key handler can check
        /// it synchronously.
        /// </summary>
        private bool candeletedevice;
        private ISchedulerService schedulerService;

        public CBusDevicesControl()
        {
            InitializeComponent();

            this.ProjectTreeListView.RootItem = ProjectRootNode;
            this.NetworkTreeListView.RootItem = NetworkRootNode;
            schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();
            // Registered in the constructor rather than on activation, so the handler stays in
            // place for the life of the control.
            Interactions
            .DisplaySecondaryWindow.RegisterHandler(interaction=> HandleDisplaySecondaryWindow(interaction));
            // Bindings are made on each activation and released through the disposables callback
            // on deactivation.
            this.WhenActivated(disposables =>
            {
                ViewActivated(disposables);
            });
        }

        /// <summary>
        /// Requires a non-null ViewModel. Several calls here and in the sorting setup dereference
        /// it with the null-forgiving operator.
        /// </summary>
        public void ViewActivated(Action<IDisposable> d)
        {
            Log.Trace("Entered ViewActivated");
            d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.WorkspaceTitle.Text));
            d(this.OneWayBind(ViewModel, vm => vm.ProjectDevicesTitle, v => v.DevicesInProjectTextBlock.Text));
            d(this.OneWayBind(ViewModel, vm => vm.NetworkDevicesCountStatus, v => v.DevicesInNetworkCountStatusRun.Text));
            d(this.OneWayBind(ViewModel, vm => vm.ProjectDevicesSortParameters.SortItems, v => v.SortProjectDevicesMenuItem.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.NetworkDevicesSortParameters.SortItems, v => v.SortNetworkDevicesMenuItem.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.ProjectDevicesSearchTerm, v => v.FilterDevicesInProjectTextBox.Text));
            d(this.BindCommand(ViewModel, vm => vm.OpenCloseNetwork, v => v.OpenCloseNetworkMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.ScanNetwork, v => v.ScanNetworkMenuItem));
            d(this.OneWayBind(ViewModel, vm => vm.CanScan, v => v.ScanNetworkMenuItem.IsEnabled));
            d(this.BindCommand(ViewModel, vm => vm.CancelScanNetwork, v => v.CancelScanNetworkMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.UnravelNetwork, v => v.NetworkDeviceUnravelMenuItem));
            d(this.OneWayBind(ViewModel, vm => vm.Canunravel, v => v.NetworkDeviceUnravelMenuItem.IsEnabled));
            d(this.BindCommand(ViewModel, vm => vm.UnravelNetwork, v => v.NetworkContextMenuUnravel));
            d(this.OneWayBind(ViewModel, vm => vm.Canunravel, v => v.NetworkContextMenuUnravel.IsEnabled));
            d(this.OneWayBind(ViewModel, vm => vm.NetworkErrorMessage, v => v.DevicesInNetworkErrorMessageTextBlock.Text));
            d(this.OneWayBind(ViewModel, vm => vm.NetworkStatusMessage, v => v.DevicesInNetworkStatusMessageTextBlock.Text));
            d(this.OneWayBind(ViewModel, vm => vm.ProjectDevices, v => v.ProjectRootNode.Children));
            d(this.OneWayBind(ViewModel, vm => vm.NetworkDevices, v => v.NetworkRootNode.Children));
            d(this.OneWayBind(ViewModel, vm => vm.NetworkScanProgress, v => v.NetworkScanProgressBar.Value));
            d(this.OneWayBind(ViewModel, vm => vm.NetworkUnravelProgress, v => v.NetworkUnravelProgressBar.Value));
            // Maps the checked count to the select-all checkbox's three states; see
            // ProjectDevicesToCheckedState.
            d(this.OneWayBind(ViewModel, vm=>vm.CheckedProjectDevicesCount, v => v.SelectAllProjectDevicesCheckBox.IsChecked, ProjectDevicesToCheckedState));
            
            d(this.BindCommand(ViewModel, vm => vm.MakeNetwork, v => v.NetworkContextMenuMakeBridgeNetwork));

            d(this.Bind(ViewModel, vm => vm.SelectedNetworkDevice, v => v.NetworkTreeListView.SelectedItem));
            d(this.Bind(ViewModel, vm => vm.SelectedProjectDevice, v => v.ProjectTreeListView.SelectedItem));
            d(ViewModel.CheckableNetworkDevices.BindToCheckBox(SelectAllNetworkDevicesCheckBox));
            d(this.BindCommand(ViewModel, vm => vm.DeleteProjectDevice, v => v.DeleteProjectDeviceMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.DeleteProjectDevice, v => v.DeleteProjectDeviceContextMenu));
            d(this.BindCommand(ViewModel, vm => vm.ReaddressProjectDevice, v => v.ReaddressProjectDeviceContextMenu));
            d(this.BindCommand(ViewModel, vm => vm.ConvertUnit, v => v.ConvertUnitContextMenu));
            d(this.BindCommand(ViewModel, vm => vm.ReaddressNetworkDevice, v => v.ReaddressNetworkDeviceContextMenu));
            d(this.OneWayBind(ViewModel, vm => vm.CanReadressNetworkdevice, v => v.ReaddressNetworkDeviceContextMenu.IsEnabled));
            d(this.BindCommand(ViewModel, vm => vm.ReaddressToMatchNetwork, v => v.ReaddressToMatchNetworkContextMenu));
            d(this.OneWayBind(ViewModel, vm => vm.CanReadresstoMatchNetwork, v => v.ReaddressToMatchNetworkContextMenu.IsEnabled));
            
            d(this.BindCommand(ViewModel, vm => vm.ReaddressToMatchProject, v => v.ReaddressToMatchProjectContextMenu));
            d(this.OneWayBind(ViewModel, vm => vm.CanReadresstoMatchProject, v => v.ReaddressToMatchProjectContextMenu.IsEnabled));
            
            d(this.BindCommand(ViewModel, vm => vm.ConfirmChannelDimmingMode, v => v.ConfirmChannelDimmingModeContextMenu));
            d(this.OneWayBind(ViewModel, vm => vm.IsNetworkDimmerDeviceSelected, v => v.ConfirmChannelDimmingModeContextMenu.Visibility,
                isdimmer => isdimmer? Visibility.Visible: Visibility.Collapsed));

            d(this.BindCommand(ViewModel, vm => vm.NetworkProperties, v => v.NetworkPropetiesContextMenu));
            d(this.OneWayBind(ViewModel, vm => vm.CanshowNetworkProperties, v => v.NetworkPropetiesContextMenu.IsEnabled));
            d(this.BindCommand(ViewModel, vm => vm.DeploySelectedDevices, v => v.DeploySelectedDevicesMenuItem));
            d(this.OneWayBind(ViewModel, vm => vm.CanDeploySelected, v => v.DeploySelectedDevicesMenuItem.IsEnabled));
            d(this.BindCommand(ViewModel, vm => vm.DeployAllDevices, v => v.DeployAllDevicesMenuItem));

            d(this.BindCommand(ViewModel, vm => vm.ExtractSelectedDevices, v => v.ExtractNetworkDeviceMenuItem));
            d(this.OneWayBind(ViewModel, vm => vm.CanExtractSelected, v => v.ExtractNetworkDeviceMenuItem.IsEnabled));
            d(this.BindCommand(ViewModel, vm => vm.ExtractAllDevices, v => v.ExtractAllNetworkDevicesMenuItem));

            var SELifeGreenBrush = FindResource("SELifeGreenBrush") as Brush; 
            var SEBlackBrush = FindResource("SEBlackBrush") as Brush; 
            // A status ordered after Closed counts as open. Every such status shows the close
            // label, the error icon and the green brush. Only Opening shows the header progress
            // bar.
            d(this.WhenAnyValue(v => v.ViewModel!.NetworkStatus).Subscribe(c =>
                {
                    OpenCloseNetworkMenuItem.Header =
                        c > CBusDevicesViewModel.NetworkStatusEnum.Closed
                            ? Networks.DeviceWorkspace_CloseNetwork
                            : Networks.DeviceWorkspace_OpenNetwork;
                    OpenCloseNetworkMenuItem.ToolTip =
                        c > CBusDevicesViewModel.NetworkStatusEnum.Closed
                            ? Networks.DeviceWorkspace_CloseNetwork
                            : Networks.DeviceWorkspace_OpenNetwork;
                    OpenCloseNetworkMenuItem.SetFontIcon(
                        c > CBusDevicesViewModel.NetworkStatusEnum.Closed
                            ? "hub_connection_error"
                            : "hub_connection");

                    OpenCloseNetworkMenuItem.Foreground = c > CBusDevicesViewModel.NetworkStatusEnum.Closed
                        ? SELifeGreenBrush
                        : SEBlackBrush;

                    DevicesInNetworkHeaderProgressBar.Visibility = c == CBusDevicesViewModel.NetworkStatusEnum.Opening
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            ));
            


            // Each time the Refresh command instance is set or replaced, it runs straight away;
            // the first value runs it on activation.
            d(this.WhenAnyValue(v => v.ViewModel!.Refresh).Subscribe(c => c.Execute().Subscribe()));
            d(SelectAllProjectDevicesCheckBox.Events().PreviewMouseDown.Subscribe(e => OnSelectAllProjectDevicesClicked(e)));


            // Both calls must come before any header tap, because the tap handlers read the
            // dictionaries built here.
            ConfigureProjectDeviceSorting(d);
            ConfigureNetworkDeviceSorting(d);
            // While Refresh runs, the spinner and the network loading bar show and the project
            // tree is collapsed.
            d(this.WhenAnyObservable(x => x.ViewModel!.Refresh.IsExecuting).Subscribe(executing =>
            {
                BusyIndicatorSpinner.Visibility = executing ? Visibility.Visible : Visibility.Collapsed;
                ProjectTreeListView.Visibility = executing ? Visibility.Collapsed : Visibility.Visible;
                NetworkDevicesLoadingProgressBar.Visibility = executing ? Visibility.Visible : Visibility.Collapsed;
            }));

            // Marshalled to the dispatcher before touching controls, so the view model may change
            // this flag from another thread.
            d(this.WhenAnyValue(x => x.ViewModel!.IsAddDeviceinProgress).ObserveOn(schedulerService.Dispatcher).Subscribe(IsAddDeviceinProgress =>
            {
                BusyIndicatorSpinner.Visibility = IsAddDeviceinProgress ? Visibility.Visible : Visibility.Hidden;
            }));

            // Swaps Scan for Cancel Scan while scanning. Each progress bar shows only during its
            // own operation.
            d(this.WhenAnyValue(x => x.ViewModel!.NetworkStatus).Subscribe(status =>
            {
                NetworkScanProgressBar.Visibility = status== CBusDevicesViewModel.NetworkStatusEnum.Scanning ? Visibility.Visible : Visibility.Hidden;
                NetworkUnravelProgressBar.Visibility = status== CBusDevicesViewModel.NetworkStatusEnum.Unravelling ? Visibility.Visible : Visibility.Hidden;
                ScanNetworkMenuItem.Visibility = status == CBusDevicesViewModel.NetworkStatusEnum.Scanning ? Visibility.Collapsed : Visibility.Visible;
                CancelScanNetworkMenuItem.Visibility = status == CBusDevicesViewModel.NetworkStatusEnum.Scanning ? Visibility.Visible : Visibility.Collapsed;
            }));

          
            d(NetworkTreeListView.Events().ContextMenuOpening.Subscribe(e =>
            {
                // Raises a change notification for the selected network device just before the
                // context menu opens, so anything derived from that property is re-evaluated
                // first.
                ViewModel?.RaisePropertyChanged(nameof(ViewModel.SelectedNetworkDevice));
            }));

            d(this.NetworkTreeListView.Events().MouseDoubleClick.Subscribe(async e =>
                {
                    await ViewModel!.UpdatePropertyEditorWithNetworkDevice();
                }
            ));

            // Initial measurements. They depend on layout having already given the panels an
            // ActualHeight; the SizeChanged handlers refresh them later. For example, a 600 px
            // inner grid with a 43 px network header and a 30 px splitter gives
            // ProjectAvailableHeight 527.
            ProjectHeaderHeight = (int)ProjectHeaderDockPanel.ActualHeight +HeaderPaddingAndMarginHeight;
            NetworkHeaderHeight=(int)NetworkHeaderDockPanel.ActualHeight +HeaderPaddingAndMarginHeight;
            SplitterHeight =(int)SplitterRowDefinition.ActualHeight;
            ProjectAvailableHeight =(int)WorkspaceInnerGrid.ActualHeight - NetworkHeaderHeight-SplitterHeight;
            NetworkAvailableHeight =(int)WorkspaceInnerGrid.ActualHeight - ProjectHeaderHeight-SplitterHeight ;
            Log.Trace("Entered ViewActivated");

        }
        /// <summary>
        /// Acts as a select-all toggle. If any device is unchecked, all are checked; if all are
        /// checked, all are unchecked. For example, 3 of 5 checked sets all 5 to true, and 5 of 5
        /// sets all to false.
        /// </summary>
        private void OnSelectAllProjectDevicesClicked(MouseButtonEventArgs e)
        {
            var isallitemsselected = ViewModel!.CheckedProjectDevicesCount != ViewModel.ProjectDevicesCount;
            foreach (var catrow in ViewModel.ProjectDevices)
            {
                catrow.IsChecked = isallitemsselected;
            }
            this.ProjectTreeListView.Focus();
            // Marks the mouse-down handled so the checkbox's own toggle does not also run.
            e.Handled = true;
        }

        /// <summary>
        /// Converter for the select-all checkbox. It returns false for none checked or an empty
        /// list, true when all are checked, and null (indeterminate) otherwise, such as 2 of 5.
        /// </summary>
        private bool? ProjectDevicesToCheckedState(int selectedcount)
        {
            if (selectedcount == 0 || ViewModel!.ProjectDevicesCount == 0)
            {
                return false;
            }

            if (selectedcount == ViewModel.ProjectDevicesCount)
            {
                return true;
            }

            return null;
        }
        /// <summary>
        /// Called when either pane expands. If the other pane is open, it restores the split saved
        /// by the splitter. If not, the expanding pane gets the available height and the other
        /// keeps only its header. Both are star values, so the rows share space in that ratio, such
        /// as 527* to 43*.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Returns early while either expander field is still null.
            if (ProjectExpander is null || NetworkExpander==null)
                return;
            bool isproexpanded = ProjectExpander.IsExpanded;
            bool isnetexpanded = NetworkExpander.IsExpanded;
            if (sender == ProjectExpander)
            {
                if (isnetexpanded)
                {
                    ProjectRowDefinition.Height = savedProjectHeight;
                    NetworkRowDefinition.Height = savedNetworkHeight;
                }
                else
                {
                    ProjectRowDefinition.Height = new GridLength(ProjectAvailableHeight, GridUnitType.Star);
                    NetworkRowDefinition.Height = new GridLength(NetworkHeaderHeight, GridUnitType.Star);
                }
            }
            else if (sender == NetworkExpander)
            {
                if (isproexpanded)
                {
                    ProjectRowDefinition.Height = savedProjectHeight;
                    NetworkRowDefinition.Height = savedNetworkHeight;
                }
                else
                {
                    ProjectRowDefinition.Height = new GridLength(ProjectHeaderHeight, GridUnitType.Star);
                    NetworkRowDefinition.Height = new GridLength(NetworkAvailableHeight, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// Keeps at least one pane open. Collapsing a pane while the other is open shrinks it to
        /// its header height. Collapsing the last open pane expands the other instead, which runs
        /// Expander_Expanded with that pane as sender.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            bool isproexpanded = ProjectExpander.IsExpanded;
            bool isnetexpanded = NetworkExpander.IsExpanded;
            if (sender == ProjectExpander)
            {
                if (isnetexpanded)
                {
                    ProjectRowDefinition.Height = new GridLength(ProjectHeaderHeight, GridUnitType.Star);
                    NetworkRowDefinition.Height = new GridLength(NetworkAvailableHeight, GridUnitType.Star);
                }
                else
                {
                    NetworkExpander.IsExpanded = true;
                }
            }
            else if (sender == NetworkExpander)
            {
                if (isproexpanded)
                {
                    ProjectRowDefinition.Height = new GridLength( ProjectAvailableHeight, GridUnitType.Star);
                    NetworkRowDefinition.Height = new GridLength(NetworkHeaderHeight, GridUnitType.Star);
                }
                else
                {
                    ProjectExpander.IsExpanded = true;
                }
            }
        }
        /// <summary>
        /// Only marks the click handled, which stops it from bubbling to parent elements.
        /// </summary>
        private void SafeZonesButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

        }

        /// <summary>
        /// A taller project header means less room for the network pane when the project pane is
        /// collapsed. It also raises the project row's minimum so the header is never clipped.
        /// </summary>
        private void ProjectHeaderDockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
               ProjectHeaderHeight = (int)ProjectHeaderDockPanel.ActualHeight +HeaderPaddingAndMarginHeight;
               NetworkAvailableHeight =(int)WorkspaceInnerGrid.ActualHeight - ProjectHeaderHeight - SplitterHeight;
               ProjectRowDefinition.MinHeight =ProjectHeaderHeight;
        }

        /// <summary>
        /// Mirrors the project header handler: it updates the space the project pane gets when the
        /// network pane is collapsed, and the network row's minimum height.
        /// </summary>
        private void NetworkHeaderDockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
              NetworkHeaderHeight = (int)NetworkHeaderDockPanel.ActualHeight +HeaderPaddingAndMarginHeight;
               ProjectAvailableHeight = (int)WorkspaceInnerGrid.ActualHeight - NetworkHeaderHeight - SplitterHeight;
               NetworkRowDefinition.MinHeight = NetworkHeaderHeight;
        }
        /// <summary>
        /// Runs on each splitter drag step. It saves the current row heights for the next time both
        /// panes are expanded, then expands or collapses each pane by its rendered height.
        /// </summary>
        private void HorizontalGridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            savedProjectHeight = new GridLength(ProjectRowDefinition.Height.Value, GridUnitType.Star);
            savedNetworkHeight = new GridLength(NetworkRowDefinition.Height.Value, GridUnitType.Star);

            // Threshold is the larger of 120 px and one pixel above the header. With a 43 px
            // header a pane must exceed 120 px to stay expanded; with a 150 px header the
            // threshold becomes 151.
            var hysteresis = 60 * 2;
            var maxminedheight = Math.Max(hysteresis, ProjectHeaderHeight + 1);
            if (ProjectExpander.ActualHeight > maxminedheight)
            {
                ProjectExpander.IsExpanded = true;
            }
            else
            {
                ProjectExpander.IsExpanded = false;
            }
            if (NetworkExpander.ActualHeight > Math.Max(hysteresis, NetworkHeaderHeight + 1))
            {
                NetworkExpander.IsExpanded = true;
            }
            else
            {
                NetworkExpander.IsExpanded = false;
            }

        }

        /// <summary>
        /// Toggles the row's model directly and marks the event handled, so the checkbox does not
        /// toggle a second time. Focus returns to the tree so its keyboard handling, such as
        /// Delete, keeps working.
        /// </summary>
        private void ProjectTreeListCheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb is not null && cb.DataContext is CBusDeviceRowModel dr)
            { 
                e.Handled = true;
                dr.IsChecked = !dr.IsChecked;
            }
            ProjectTreeListView.Focus();
        }
        /// <summary>
        /// Same toggle as for project rows, but focus is left where it is.
        /// </summary>
        private void NetworkTreeListCheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb is not null && cb.DataContext is CBusNetworkDeviceRowModel dr)
            {
                e.Handled = true;
                dr.IsChecked = !dr.IsChecked;
            }
        }
        /// <summary>
        /// Clicking a column that is unsorted or descending selects its ascending sort item;
        /// clicking an ascending column selects descending. The bindings made in
        /// ConfigureProjectDeviceSorting then push the new direction back to every column. Columns
        /// without a sort entry are ignored.
        /// </summary>
        private void OnProjectDeviceHeaderTapped(TreeListViewColumnEventArgs e)
        {
            Log.Trace("Entered OnProjectDeviceHeaderTapped");
            var projecttreerowcolumnsortcont = projectcolumnsortcontainers.GetValueOrDefault(e.Column);
            if (projecttreerowcolumnsortcont != null)
            {
                if (e.Column.SortDirection is null || e.Column.SortDirection.GetValueOrDefault() != ColumnSortDirection.Ascending)
                {
                    ViewModel!.ProjectDevicesSortParameters.SelectedItem = projecttreerowcolumnsortcont.Ascending;
                }
                else
                {
                    ViewModel!.ProjectDevicesSortParameters.SelectedItem = projecttreerowcolumnsortcont.Descending;
                }
            }
            Log.Trace("Exited OnProjectDeviceHeaderTapped");
        }
        /// <summary>
        /// Network counterpart of OnProjectDeviceHeaderTapped, writing to the network sort
        /// parameters.
        /// </summary>
        private void OnNetworkDeviceHeaderTapped(TreeListViewColumnEventArgs e)
        {
            Log.Trace("Entered OnNetworkDeviceHeaderTapped");
            var networktreerowcolumnsortcont = networkcolumnsortcontainers.GetValueOrDefault(e.Column);
            if (networktreerowcolumnsortcont != null)
            {
                if (e.Column.SortDirection is null || e.Column.SortDirection.GetValueOrDefault() != ColumnSortDirection.Ascending)
                {
                    ViewModel!.NetworkDevicesSortParameters.SelectedItem = networktreerowcolumnsortcont.Ascending;
                }
                else
                {
                    ViewModel!.NetworkDevicesSortParameters.SelectedItem = networktreerowcolumnsortcont.Descending;
                }
            }
            Log.Trace("Exited OnNetworkDeviceHeaderTapped");
        }

        /// <summary>
        /// Pairs each sortable project column with its ascending and descending sort items. Each
        /// column's SortDirection is then bound to the selected item. Only the column whose pair
        /// contains the selection shows an arrow; all others get null.
        /// </summary>
        private void ConfigureProjectDeviceSorting(Action<IDisposable> d)
        {
            Log.Trace("Entered ConfigureProjectDeviceSorting");
            projectcolumnsortcontainers = new Dictionary<TreeListViewColumn, ProjectSortColumnContainers>
            {
                {this.ProjectColumnAddress, new ProjectSortColumnContainers(ViewModel!.ProjectAddressAscending, ViewModel.ProjectAddressDescending)},
                {this.ProjectColumnTagName, new ProjectSortColumnContainers(ViewModel.ProjectTagNameAscending, ViewModel.ProjectTagNameDescending)},
                {this.ProjectColumnUnitType, new ProjectSortColumnContainers(ViewModel.ProjectUnitTypeAscending, ViewModel.ProjectUnitTypeDescending)},
                {this.ProjectColumnCatalogue, new ProjectSortColumnContainers(ViewModel.ProjectCatalogNumberAscending, ViewModel.ProjectCatalogNumberDescending)},
                {this.ProjectColumnDescription, new ProjectSortColumnContainers(ViewModel.ProjectDescriptionAscending, ViewModel.ProjectDescriptionDescending)},
                {this.ProjectColumnFirmware, new ProjectSortColumnContainers(ViewModel.ProjectFirmwareVersionAscending, ViewModel.ProjectFirmwareVersionDescending)},
                {this.ProjectColumnSerial, new ProjectSortColumnContainers(ViewModel.ProjectSerialNumberAscending, ViewModel.ProjectSerialNumberDescending)},
                {this.ProjectColumnExistsOnNetwork, new ProjectSortColumnContainers(ViewModel.ProjectExistsOnNetworkAscending, ViewModel.ProjectExistsOnNetworkDescending)},
                {this.ProjectColumnApplication1, new ProjectSortColumnContainers(ViewModel.ProjectApplication1Ascending, ViewModel.ProjectApplication1Descending)},
                {this.ProjectColumnApplication2, new ProjectSortColumnContainers(ViewModel.ProjectApplication2Ascending, ViewModel.ProjectApplication2Descending)},
                {this.ProjectColumnApplication3, new ProjectSortColumnContainers(ViewModel.ProjectApplication3Ascending, ViewModel.ProjectApplication3Descending)},
                {this.ProjectColumnApplication4, new ProjectSortColumnContainers(ViewModel.ProjectApplication4Ascending, ViewModel.ProjectApplication4Descending)},
            };
            foreach (var column in projectcolumnsortcontainers)
            {
                d(this.WhenAnyValue(x => x.ViewModel.ProjectDevicesSortParameters.SelectedItem).Select(item => SortDirection<CBusDeviceRowModel>(item, column.Value.Ascending, column.Value.Descending)).BindTo(column.Key, c => c.SortDirection));
            }

            // Keeps the cached flag current for the Delete key handler.
            d(this.WhenAnyObservable(x => x.ViewModel!.DeleteProjectDevice.CanExecute).Subscribe(val =>
                candeletedevice = val));

            d(ProjectTreeListView.Events().ColumnHeaderTapped.Subscribe(e => OnProjectDeviceHeaderTapped(e)));

            // Attached with += rather than through the disposables, so it is removed in
            // Grid_Unloaded instead of on deactivation.
            ProjectTreeListView.PreviewKeyUp += OnProjectDeviceKeyUp;
            Log.Trace("Exited ConfigureProjectDeviceSorting");
        }
        /// <summary>
        /// Delete runs the delete command only when the cached CanExecute flag is true. The flag is
        /// cleared after each run, so another Delete does nothing until CanExecute emits true
        /// again.
        /// </summary>
        private void OnProjectDeviceKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (candeletedevice)
                {
                    ViewModel!.DeleteProjectDevice.Execute().Subscribe();
                    candeletedevice = false;
                }
            }
        }

        /// <summary>
        /// Same column-to-sort-item wiring as for project devices, with the network columns,
        /// including voltage and device status.
        /// </summary>
        private void ConfigureNetworkDeviceSorting(Action<IDisposable> d)
        {
            Log.Trace("Entered ConfigureNetworkDeviceSorting");
            networkcolumnsortcontainers = new Dictionary<TreeListViewColumn, NetworkSortColumnContainers>
            {
                {this.NetworkColumnAddress, new NetworkSortColumnContainers(ViewModel!.NetworkAddressAscending, ViewModel.NetworkAddressDescending)},
                {this.NetworkColumnPartName, new NetworkSortColumnContainers(ViewModel.NetworkPartNameAscending, ViewModel.NetworkPartNameDescending)},
                {this.NetworkColumnUnitType, new NetworkSortColumnContainers(ViewModel.NetworkUnitTypeAscending, ViewModel.NetworkUnitTypeDescending)},
                {this.NetworkColumnDescription, new NetworkSortColumnContainers(ViewModel.NetworkDescriptionAscending, ViewModel.NetworkDescriptionDescending)},
                {this.NetworkColumnCatalogue, new NetworkSortColumnContainers(ViewModel.NetworkCatalogNumberAscending, ViewModel.NetworkCatalogNumberDescending)},
                {this.NetworkColumnFirmware, new NetworkSortColumnContainers(ViewModel.NetworkFirmwareVersionAscending, ViewModel.NetworkFirmwareVersionDescending)},
                {this.NetworkColumnSerial, new NetworkSortColumnContainers(ViewModel.NetworkSerialNumberAscending, ViewModel.NetworkSerialNumberDescending)},
                {this.NetworkColumnExistsInProject, new NetworkSortColumnContainers(ViewModel.NetworkExistsInProjectAscending, ViewModel.NetworkExistsInProjectDescending)},
                {this.NetworkColumnApplication1, new NetworkSortColumnContainers(ViewModel.NetworkApplication1Ascending, ViewModel.NetworkApplication1Descending)},
                {this.NetworkColumnApplication2, new NetworkSortColumnContainers(ViewModel.NetworkApplication2Ascending, ViewModel.NetworkApplication2Descending)},
                {this.NetworkColumnApplication3, new NetworkSortColumnContainers(ViewModel.NetworkApplication3Ascending, ViewModel.NetworkApplication3Descending)},
                {this.NetworkColumnApplication4, new NetworkSortColumnContainers(ViewModel.NetworkApplication4Ascending, ViewModel.NetworkApplication4Descending)},
                {this.NetworkColumnVoltage, new NetworkSortColumnContainers(ViewModel.NetworkVoltageAscending, ViewModel.NetworkVoltageDescending)},
                {this.NetworkColumnDeviceStatus, new NetworkSortColumnContainers(ViewModel.StatusAscending, ViewModel.StatusDescending)},

            };
            foreach (var column in networkcolumnsortcontainers)
            {
                d(this.WhenAnyValue(x => x.ViewModel!.NetworkDevicesSortParameters.SelectedItem).Select(item => SortDirection<CBusNetworkDeviceRowModel>(item, column.Value.Ascending, column.Value.Descending)).BindTo(column.Key, c => c.SortDirection));
            }



            d(NetworkTreeListView.Events().ColumnHeaderTapped.Subscribe(e => OnNetworkDeviceHeaderTapped(e)));
            Log.Trace("Exited ConfigureNetworkDeviceSorting");
        }
        /// <summary>
        /// Maps the selected sort item to a column direction by comparison with the column's own
        /// pair. For example, a selection equal to this column's descending item gives Descending,
        /// and a selection that belongs to another column gives null.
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
            return null;
        }

        /// <summary>
        /// Shows the secondary window named by the request, after checking the parameter count and
        /// types. Unravel results open modeless with a null output. The two dimming windows open
        /// modally. For the dimming conflict, the dialog result is the output. For confirming
        /// channel dimming mode, the output is true. Any exception is logged, not rethrown.
        /// </summary>
        private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow()");

            try
            {

                // Expects a single int parameter, the number of network devices. The output is set
                // to null whether or not the window was shown.
                if (interaction.Input.WindowType is SecondaryWindow.UnravelResult)
                {
                    if (interaction.Input.WindowParameters.Length == 1)
                    {
                        var Args = interaction.Input.WindowParameters[0];
                        
                        if (Args is int numberofnetworkdevices)
                        { 
                            // Owner ties the window to the host window that contains this control.
                            var win = new UnravelResultWindow()
                            {
                                ViewModel = new UnravelResultsViewModel(null,numberofnetworkdevices),
                                Owner = Window.GetWindow(this)
                            };
                            win.Show();
                        }
                    }
                    interaction.SetOutput(null);
                }
                // Expects one parameter that is already a prepared view model. ShowDialog blocks
                // until the window closes and returns its bool? result.
                if (interaction.Input.WindowType is SecondaryWindow.DimmerModeConflict)
                {
                    if (interaction.Input.WindowParameters.Length == 1)
                    {
                        if (interaction.Input.WindowParameters.FirstOrDefault() is DimmingModeConflictViewModel dimmingModeConflictViewModel)
                        {
                            var win = new DimmingModeConflictWindow()
                            {
                                ViewModel = dimmingModeConflictViewModel,
                                Owner = Window.GetWindow(this)
                            };
                            var retresult = win.ShowDialog();
                            interaction.SetOutput(retresult);
                        }
                    }
                }
                // Expects two parameters: an int device address, then the network device row whose
                // address, part name and unit type fill the dialog.
                if (interaction.Input.WindowType is SecondaryWindow.ConfirmChannelDimmingMode)
                {
                    if (interaction.Input.WindowParameters.Length == 2)
                    {
                        var Args = interaction.Input.WindowParameters[0];
                        if (Args is int deviceaddress &&
                            interaction.Input.WindowParameters[1] is CBusNetworkDeviceRowModel networkDeviceRowModel)
                        {

                            var win = new ConfirmChannelDimmingModeWindow()
                            {
                                ViewModel = new ConfirmChannelDimmingModeViewModel(deviceaddress,
                                    networkDeviceRowModel.Address,
                                    networkDeviceRowModel.PartName, 
                                    networkDeviceRowModel.UnitType),
                                Owner = Window.GetWindow(this)
                            };
                            var retresult = win.ShowDialog();
                            interaction.SetOutput(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            Log.Trace("Exited HandleDisplaySecondaryWindow()");
        }

        /// <summary>
        /// Detaches the key handler attached in ConfigureProjectDeviceSorting.
        /// </summary>
        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
          ProjectTreeListView.PreviewKeyUp -= OnProjectDeviceKeyUp;
        }
    }
