/*
 * Drives a WPF view of one DALI line that shows two tree lists, project devices above and network
 * devices below, separated by a grid splitter and wrapped in expanders. On activation it binds
 * view-model text, commands and collections to the controls and links column-header taps to the
 * view model's sort selections. Header and available heights are measured at activation and again
 * on SizeChanged; the expander and splitter handlers read them to set the two rows' star heights.
 * A handler registered at construction opens secondary windows for view-model interactions. The
 * window type and a positional parameter array decide which window opens and what output comes
 * back.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData.Binding;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.Views
{
	/// <summary>
	/// Interaction logic for DaliDevicesControl.xaml
	/// </summary>
	public partial class DaliDevicesControl : BaseReactiveView<DaliLineViewModel>
	{
		/// <summary>
		/// Extra pixels added to a header dock panel's ActualHeight to get the height of a
		/// header-only row.
		/// </summary>
		private int HeaderPaddingAndMarginHeight = 10;

		/// <summary>
		/// Starting values only; ViewActivated and the SizeChanged handlers replace them with
		/// measured values, cast down to int.
		/// </summary>
		private int ProjectHeaderHeight = 43;
		private int NetworkHeaderHeight = 43;
		private int SplitterHeight = 30;

		/// <summary>
		/// Height left for one list when the other shows only its header, for example inner grid
		/// 600 minus network header 43 minus splitter 30 gives 527. The value is used as a star
		/// weight, not in pixels.
		/// </summary>
		private int ProjectAvailableHeight = 0;
		private int NetworkAvailableHeight = 0;

		/// <summary>
		/// Star weights captured during a splitter drag and restored when both expanders are open;
		/// they start at 1* each, which is an even split.
		/// </summary>
		private GridLength savedProjectHeight = new GridLength(1, GridUnitType.Star);
		private GridLength savedNetworkHeight = new GridLength(1, GridUnitType.Star);

		/// <summary>
		/// Maps each sortable column to its ascending and descending sort entries. These maps stay
		/// null until the Configure…Sorting methods run during activation, and the header-tap
		/// handlers look columns up in them.
		/// </summary>
		Dictionary<TreeListViewColumn, DaliProjectSortColumnContainers> projectcolumnsortcontainers;
		Dictionary<TreeListViewColumn, DaliNetworkSortColumnContainers> networkcolumnsortcontainers;

		/// <summary>
		/// Root items of the two tree lists; ViewActivated binds the view-model device collections
		/// to their Children, so the trees show those children.
		/// </summary>
		public DaliDeviceRowModel ProjectRootNode = new DaliDeviceRowModel();
		public DaliNetworkDeviceRowModel NetworkRootNode = new DaliNetworkDeviceRowModel();

		public DaliDevicesControl()
		{
			// Must run first, because the named controls used below are only assigned by
			// InitializeComponent.
			InitializeComponent();

			ProjectTreeListView.RootItem = ProjectRootNode;
			NetworkTreeListView.RootItem = NetworkRootNode;

			ProjectTreeListView.HasTreeLines = true;

			// Registered in the constructor rather than on activation, so this handler stays in
			// place when the view deactivates.
			Interactions.DisplaySecondaryWindow.RegisterHandler(interaction => HandleDisplaySecondaryWindow(interaction));

			// ViewActivated runs on every activation, and each subscription passed to d is
			// disposed when the view deactivates.
			this.WhenActivated(ViewActivated);
		}

		/// <summary>
		/// Sets up all bindings and subscriptions for one activation, then configures sorting for
		/// both lists and measures the header heights. It reads ViewModel directly in several
		/// places, so it expects the view model to be set by the time it runs.
		/// </summary>
		public void ViewActivated(Action<IDisposable> d)
		{
			Log.Trace("Entered ViewActivated");
			// FindResource throws if the key is missing; the as-cast gives null if the resource is
			// not a Brush. Both brushes are used only for the auto-identify item's foreground.
			var SELifeGreenBrush = FindResource("SELifeGreenBrush") as Brush;
			var SEBlackBrush = FindResource("SEBlackBrush") as Brush;

			d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.WorkspaceTitle.Text));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectDevicesTitle, v => v.DevicesInProjectTextBlock.Text));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkDevicesCountStatus, v => v.DevicesInNetworkCountStatusRun.Text));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectDevicesSortParameters.SortItems, v => v.SortProjectDevicesMenuItem.ItemsSource));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkDevicesSortParameters.SortItems, v => v.SortNetworkDevicesMenuItem.ItemsSource));
			d(this.Bind(ViewModel, vm => vm.ProjectDevicesSearchTerm, v => v.FilterDevicesInProjectTextBox.Text));
			// QuickScanNetwork is bound to two menu items, this one and DaliQuickScanMenuItem
			// below.
			d(this.BindCommand(ViewModel, vm => vm.QuickScanNetwork, v => v.DefaultScanOrCloseNetworkMenuItem));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkErrorMessage, v => v.DevicesInNetworkErrorMessageTextBlock.Text));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkStatusMessage, v => v.DevicesInNetworkStatusMessageTextBlock.Text));
			d(this.BindCommand(ViewModel, vm => vm.ProjectDeviceReaddressOne, v => v.DaliReaddressProjectDeviceMenuItem));
			// The same readdress command drives both the menu item and this second control.
			d(this.BindCommand(ViewModel, vm => vm.ProjectDeviceReaddressOne, v => v.DaliReaddressProjectDevice));
			d(this.BindCommand(ViewModel, vm => vm.ExtendedScanNetwork, v => v.DaliExtendedScanMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.QuickScanNetwork, v => v.DaliQuickScanMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.RefreshNetwork, v => v.DaliRefreshMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.FullScanNetwork, v => v.DaliFullScanMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.CancelScanNetwork, v => v.CancelScanMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.ExtractAll, v => v.ExtractAllNetworkDeviceMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.ExtractSelected, v => v.ExtractSelectedNetworkDevicesMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.RefreshFaultInfoNetwork, v => v.DaliRefreshFaultInfoNetworkMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.ResetAll, v => v.DaliResetAllMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.NetworkDeviceReaddressOne, v => v.DaliReaddressNetworkDeviceMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.NetworkDeviceResetAddress, v => v.DaliResetNetworkDeviceAddressMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.NetworkDeviceReplace, v => v.DaliReplaceNetworkDeviceMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.ResetDevice, v => v.DaliResetDeviceMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.DiscoverFaults, v => v.DaliDiscoverFaultsMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.AddressUnaddressedNetwork, v => v.DaliAddressUnaddressedMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.Deploy, v => v.DeployAllProjectDevicesMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.DeploySelected, v => v.DeploySelectedProjectDevicesMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.Identify, v => v.DaliIdentifyMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.StopIdentify, v => v.DaliStopIdentifyMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.AutoIdentify, v => v.DaliAutoIdentifyMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.SwapTwo, v => v.DaliSwapMenuItem));
			// One flag sets three properties of the same item: its colour, its check mark, and
			// whether it can be checked at all.
			d(this.OneWayBind(ViewModel, vm => vm.IsAutoIdentifyEnabled, v => v.DaliAutoIdentifyMenuItem.Foreground, x => x ? SELifeGreenBrush : SEBlackBrush));
			d(this.OneWayBind(ViewModel, vm => vm.IsAutoIdentifyEnabled, v => v.DaliAutoIdentifyMenuItem.IsChecked));
			d(this.OneWayBind(ViewModel, vm => vm.IsAutoIdentifyEnabled, v => v.DaliAutoIdentifyMenuItem.IsCheckable));
			// Made visible before the CanExecute subscription below, which then decides which of
			// Reconcile and UnReconcile is shown.
			NetworkContextMenuReconcile.Visibility = System.Windows.Visibility.Visible;
			d(this.BindCommand(ViewModel, vm => vm.StopIdentify, v => v.NetworkContextMenuStopIdentify));
			d(this.BindCommand(ViewModel, vm => vm.Reconcile, v => v.NetworkContextMenuReconcile));
			d(this.BindCommand(ViewModel, vm => vm.Reconcile, v => v.ProjectContextMenuReconcile));
			d(this.BindCommand(ViewModel, vm => vm.UnReconcile, v => v.ProjectContextMenuUnReconcile));
			d(this.BindCommand(ViewModel, vm => vm.UnReconcileNetwork, v => v.NetworkContextMenuUnReconcile));
			// Shows exactly one of the two project menu items: UnReconcile when that command can
			// execute, Reconcile otherwise.
			d(this.WhenAnyObservable(v => v.ViewModel.UnReconcile.CanExecute).Subscribe(x =>
			{
				ProjectContextMenuUnReconcile.Visibility = x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
				ProjectContextMenuReconcile.Visibility = x ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			}));
			// The same swap for the network context menu, driven by UnReconcileNetwork.
			d(this.WhenAnyObservable(v => v.ViewModel.UnReconcileNetwork.CanExecute).Subscribe(x =>
			{
					NetworkContextMenuUnReconcile.Visibility = x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
					NetworkContextMenuReconcile.Visibility = x ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			}));
			d(this.BindCommand(ViewModel, vm => vm.FiftyFiftyTransaction, v => v.ProjectContextMenuFiftyIdentify));
			d(this.BindCommand(ViewModel, vm => vm.FiftyFiftyTransaction, v => v.NetworkContextMenuFiftyIdentify));
			d(this.BindCommand(ViewModel, vm => vm.FiftyFiftyTransaction, v => v.DaliFiftyFiftyTransactionMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.RemoveDevices, v => v.DeleteProjectDeviceMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.RemoveNetworkDevices, v => v.DaliRemoveDeviceMenuItem));
			d(this.BindCommand(ViewModel, vm => vm.NetworkProperties, v => v.NetworkPropetiesContextMenu));
			// Binding replaces the root nodes' Children, so the trees always show the view model's
			// current collections.
			d(this.OneWayBind(ViewModel, vm => vm.ProjectDevices, v => v.ProjectRootNode.Children));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkDevices, v => v.NetworkRootNode.Children));
			// The checked-channel count becomes the tri-state value of the select-all box through
			// ProjectDevicesToCheckedState.
			d(this.OneWayBind(ViewModel, vm => vm.CheckedProjectChannelsCount, v => v.SelectAllProjectDevicesCheckBox.IsChecked, ProjectDevicesToCheckedState));
			d(ViewModel.CheckableNetworkDevices.BindToCheckBox(SelectAllNetworkDevicesCheckBox));
			// Only this parent group column is bound two-way. Hiding it in the grid writes back to
			// the view model, and the sixteen group columns below follow through their one-way
			// bindings.
			d(this.Bind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup1.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup2.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup3.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup4.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup5.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup6.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup7.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup8.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup9.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup10.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup11.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup12.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup13.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup14.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup15.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.ProjectGroupDataVisibility, v => v.ProjectColumnDaliGroup16.IsVisible));
			// Same arrangement for the network list: the parent group column is two-way and the
			// sixteen group columns follow it.
			d(this.Bind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup1.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup2.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup3.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup4.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup5.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup6.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup7.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup8.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup9.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup10.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup11.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup12.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup13.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup14.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup15.IsVisible));
			d(this.OneWayBind(ViewModel, vm => vm.NetworkGroupDataVisibility, v => v.NetworkColumnDaliGroup16.IsVisible));

			// Runs Refresh once for each value the property takes, including the value current at
			// activation. Subscribing to Execute() is what starts the command. That inner
			// subscription is not passed to d.
			d(this.WhenAnyValue(v => v.ViewModel.Refresh).Subscribe(c => c.Execute().Subscribe()));

			// Previewed so the handler runs before the check box toggles itself. The handler marks
			// the event handled, so the box's state comes only from the binding above.
			d(SelectAllProjectDevicesCheckBox.Events().PreviewMouseDown.Subscribe(e => OnSelectAllProjectChannelsClicked(e)));
			// Builds the column maps and sort bindings, so this must run after ViewModel is
			// available and before any header tap.
			ConfigureProjectDeviceSorting(d);
			ConfigureNetworkDeviceSorting(d);

			// While Refresh runs, the project tree is collapsed and both loading indicators are
			// shown in its place.
			d(this.WhenAnyObservable(v => v.ViewModel.Refresh.IsExecuting).Subscribe(executing =>
			{
				ProjectTreeListView.Visibility = executing ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
				ProjectDevicesLoading.Visibility = executing ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
				NetworkDevicesLoadingProgressBar.Visibility = executing ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			}));

			// Progress bars use Hidden, which keeps their layout space, while menu items use
			// Collapsed. During a scan the three scan items give way to the cancel item.
			d(this.WhenAnyValue(v => v.ViewModel.NetworkStatus).Subscribe(status =>
			{
				NetworkScanProgressBar.Visibility = status == DaliLineViewModel.NetworkStatusEnum.Scanning ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
				NetworkUnravelProgressBar.Visibility = status == DaliLineViewModel.NetworkStatusEnum.Unravelling ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
				DaliQuickScanMenuItem.Visibility = status == DaliLineViewModel.NetworkStatusEnum.Scanning ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
				DaliExtendedScanMenuItem.Visibility = status == DaliLineViewModel.NetworkStatusEnum.Scanning ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
				DaliFullScanMenuItem.Visibility = status == DaliLineViewModel.NetworkStatusEnum.Scanning ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
				CancelScanMenuItem.Visibility = status == DaliLineViewModel.NetworkStatusEnum.Scanning ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			}));
			// Double-clicking anywhere in the network tree asks the view model to show the
			// selected network device in the property editor.
			d(NetworkTreeListView.Events().MouseDoubleClick.Subscribe(async e =>
			{
				await ViewModel.UpdatePropertyEditorWithNetworkDevice();
			}));

			// If layout has not run yet, ActualHeight is 0 and each header height is just the
			// padding; the SizeChanged handlers correct the values later.
			ProjectHeaderHeight = (int)ProjectHeaderDockPanel.ActualHeight + HeaderPaddingAndMarginHeight;
			NetworkHeaderHeight = (int)NetworkHeaderDockPanel.ActualHeight + HeaderPaddingAndMarginHeight;
			SplitterHeight = (int)SplitterRowDefinition.ActualHeight;

			// Each list's available height subtracts the other list's header, because that header
			// stays visible when the other list is collapsed.
			ProjectAvailableHeight = (int)WorkspaceInnerGrid.ActualHeight - NetworkHeaderHeight - SplitterHeight;
			NetworkAvailableHeight = (int)WorkspaceInnerGrid.ActualHeight - ProjectHeaderHeight - SplitterHeight;

			Log.Trace("Exited ViewActivated");
		}

		/// <summary>
		/// Toggles every project channel at once. If all are checked (for example 5 of 5), newstate
		/// is false and everything is unchecked. Otherwise, for example 3 of 5, everything is
		/// checked. Multi-device parents are unchecked and only their children take the new state.
		/// MultiChannel rows throw InvalidOperationException, and any type not listed throws
		/// NotImplementedException.
		/// </summary>
		private void OnSelectAllProjectChannelsClicked(MouseButtonEventArgs e)
		{
			var newstate = (ViewModel.CheckedProjectChannelsCount == ViewModel.ProjectChannelsCount) ? false : true;

			foreach (var device in ViewModel.ProjectDevices)
			{
				switch (device.DeviceType)
				{
					case DaliProjectDeviceType.MultiDevice:
						{
							// The parent row is always cleared; only the children carry the
							// selection.
							device.IsChecked = false;

							foreach (DaliDeviceRowModel subdevice in device.Children)
							{
								subdevice.IsChecked = newstate;
							}
							break;
						}
					case DaliProjectDeviceType.SingleDeviceWithChannel:
						{
							device.IsChecked = newstate;
							break;
						}
					case DaliProjectDeviceType.SingleChannel:
						{
							device.IsChecked = newstate;
							break;
						}
					case DaliProjectDeviceType.MultiChannel:
						{
							throw new InvalidOperationException();
						}
					default:
						{
							throw new NotImplementedException();
						}
				}
			}
			// Marks the click handled so the check box does not toggle on its own; its state then
			// follows the new count through the binding.
			e.Handled = true;
		}

		/// <summary>
		/// Turns a checked count into the select-all state. It returns false when nothing is
		/// checked or there are no channels, true when all are checked, and null (indeterminate)
		/// otherwise, for example 2 of 7. A count above the total also gives null.
		/// </summary>
		private bool? ProjectDevicesToCheckedState(int selectedcount)
		{
			if (selectedcount == 0 || ViewModel.ProjectChannelsCount == 0)
			{
				return false;
			}
			else if (selectedcount == ViewModel.ProjectChannelsCount)
			{
				return true;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// If the other list is also open, both rows get back the star weights saved by the last
		/// splitter drag. Otherwise the expanded list takes its available height as its weight and
		/// the collapsed one its header height, for example 527* against 43*. Returns early while
		/// either expander field is still null, so events raised before both are connected do
		/// nothing.
		/// </summary>
		private void Expander_Expanded(object sender, RoutedEventArgs e)
		{
			if (ProjectExpander == null || NetworkExpander == null)
			{
				return;
			}

			var projectstate = ProjectExpander.IsExpanded;
			var networkstate = NetworkExpander.IsExpanded;

			if (sender == ProjectExpander)
			{
				if (networkstate)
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
				if (projectstate)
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
		/// The collapsed list shrinks to its header weight and the open one takes its available
		/// height. If the other list is already collapsed, it is expanded instead, so one of the
		/// two lists always stays open. This handler has no null check on the expanders.
		/// </summary>
		private void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
			var projectstate = ProjectExpander.IsExpanded;
			var networkstate = NetworkExpander.IsExpanded;

			if (sender == ProjectExpander)
			{
				if (networkstate)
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
				if (projectstate)
				{
					ProjectRowDefinition.Height = new GridLength(ProjectAvailableHeight, GridUnitType.Star);
					NetworkRowDefinition.Height = new GridLength(NetworkHeaderHeight, GridUnitType.Star);
				}
				else
				{
					ProjectExpander.IsExpanded = true;
				}
			}
		}

		/// <summary>
		/// Only marks the click handled, so it goes no further up the tree.
		/// </summary>
		private void SafeZonesButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Keeps the cached heights current when the project header resizes. The network list's
		/// available height depends on this header. MinHeight stops the project row from shrinking
		/// below its header.
		/// </summary>
		private void ProjectHeaderDockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ProjectHeaderHeight = (int)ProjectHeaderDockPanel.ActualHeight + HeaderPaddingAndMarginHeight;
			NetworkAvailableHeight = (int)WorkspaceInnerGrid.ActualHeight - ProjectHeaderHeight - SplitterHeight;
			ProjectRowDefinition.MinHeight = ProjectHeaderHeight;
		}

		/// <summary>
		/// Mirror of the project handler: it updates the project list's available height and the
		/// network row's minimum height.
		/// </summary>
		private void NetworkHeaderDockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			NetworkHeaderHeight = (int)NetworkHeaderDockPanel.ActualHeight + HeaderPaddingAndMarginHeight;
			ProjectAvailableHeight = (int)WorkspaceInnerGrid.ActualHeight - NetworkHeaderHeight - SplitterHeight;
			NetworkRowDefinition.MinHeight = NetworkHeaderHeight;
		}

		/// <summary>
		/// Saves the current row values as star weights before touching IsExpanded. If a change of
		/// IsExpanded raises the Expanded handler while the other list is open, that handler then
		/// restores the proportions just dragged to. Each expander is then opened or closed by
		/// comparing its height with max(120, header + 1). With a 43 header the threshold is 120;
		/// with a 150 header it is 151.
		/// </summary>
		private void HorizontalGridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
		{
			savedProjectHeight = new GridLength(ProjectRowDefinition.Height.Value, GridUnitType.Star);
			savedNetworkHeight = new GridLength(NetworkRowDefinition.Height.Value, GridUnitType.Star);

			// This threshold is applied to both expanders, not only the project one.
			var ProjectExpanderMinHeight = 120;

			if (ProjectExpander.ActualHeight > System.Math.Max(ProjectExpanderMinHeight, ProjectHeaderHeight + 1))
			{
				ProjectExpander.IsExpanded = true;
			}
			else
			{
				ProjectExpander.IsExpanded = false;
			}

			if (NetworkExpander.ActualHeight > System.Math.Max(ProjectExpanderMinHeight, NetworkHeaderHeight + 1))
			{
				NetworkExpander.IsExpanded = true;
			}
			else
			{
				NetworkExpander.IsExpanded = false;
			}
		}

		/// <summary>
		/// Flips the row model directly and marks the event handled, so the check box's own toggle
		/// does not also change it.
		/// </summary>
		private void ProjectTreeListCheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is CheckBox cb && cb.DataContext is DaliDeviceRowModel row)
			{
				e.Handled = true;
				row.IsChecked = !row.IsChecked;
			}
		}

		/// <summary>
		/// Network counterpart of the project row check box handler.
		/// </summary>
		private void NetworkTreeListCheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is CheckBox cb && cb.DataContext is DaliNetworkDeviceRowModel row)
			{
				e.Handled = true;
				row.IsChecked = !row.IsChecked;
			}
		}

		/// <summary>
		/// Clicking a sortable column header selects ascending when the column is unsorted or
		/// descending, and descending when it is ascending, so repeated clicks alternate. The new
		/// selection reaches each column's SortDirection through the bindings made in
		/// ConfigureProjectDeviceSorting. Taps on columns not in the map do nothing.
		/// </summary>
		private void OnProjectDeviceHeaderTapped(TreeListViewColumnEventArgs e)
		{
			Log.Trace("Entered OnProjectDeviceHeaderTapped");
			var column = projectcolumnsortcontainers.GetValueOrDefault(e.Column);
			// A column missing from the map gives the default value, and the tap is ignored.
			if (column != default)
			{
				if (e.Column.SortDirection == null || e.Column.SortDirection == ColumnSortDirection.Descending)
				{
					ViewModel.ProjectDevicesSortParameters.SelectedItem = column.Ascending;
				}
				else
				{
					ViewModel.ProjectDevicesSortParameters.SelectedItem = column.Descending;
				}
			}
			Log.Trace("Exited OnProjectDeviceHeaderTapped");
		}

		/// <summary>
		/// Same as OnProjectDeviceHeaderTapped, using the network map and the network sort
		/// parameters.
		/// </summary>
		private void OnNetworkDeviceHeaderTapped(TreeListViewColumnEventArgs e)
		{
			Log.Trace("Entered OnNetworkDeviceHeaderTapped");
			var column = networkcolumnsortcontainers.GetValueOrDefault(e.Column);
			if (column != default)
			{
				if (e.Column.SortDirection == null || e.Column.SortDirection == ColumnSortDirection.Descending)
				{
					ViewModel.NetworkDevicesSortParameters.SelectedItem = column.Ascending;
				}
				else
				{
					ViewModel.NetworkDevicesSortParameters.SelectedItem = column.Descending;
				}
			}
			Log.Trace("Exited OnNetworkDeviceHeaderTapped");
		}

		/// <summary>
		/// Pairs each project column with its view-model sort entries, then binds every column's
		/// sort arrow to the selected sort item and subscribes to header taps. It reads ViewModel,
		/// so it must run after the view model is set.
		/// </summary>
		private void ConfigureProjectDeviceSorting(Action<IDisposable> d)
		{
			Log.Trace("Entered ConfigureProjectDeviceSorting");

			projectcolumnsortcontainers = new()
			{
				{ ProjectColumnShortAddress, new(ViewModel.ProjectAddressAscending, ViewModel.ProjectAddressDescending) },
				{ ProjectColumnObjectId, new(ViewModel.ProjectObjectIdAscending, ViewModel.ProjectObjectIdDescending) },
				{ ProjectColumnName, new(ViewModel.ProjectNameAscending, ViewModel.ProjectNameDescending) },
				{ ProjectColumnDeviceTypes, new(ViewModel.ProjectDeviceTypesAscending, ViewModel.ProjectDeviceTypesDescending) },
				{ ProjectColumnExistsOnNetwork, new(ViewModel.ProjectExistsOnNetworkAscending, ViewModel.ProjectExistsOnNetworkDescending) },
				{ ProjectColumnDaliGroup1, new(ViewModel.ProjectDaliGroup1Ascending, ViewModel.ProjectDaliGroup1Descending) },
				{ ProjectColumnDaliGroup2, new(ViewModel.ProjectDaliGroup2Ascending, ViewModel.ProjectDaliGroup2Descending) },
				{ ProjectColumnDaliGroup3, new(ViewModel.ProjectDaliGroup3Ascending, ViewModel.ProjectDaliGroup3Descending) },
				{ ProjectColumnDaliGroup4, new(ViewModel.ProjectDaliGroup4Ascending, ViewModel.ProjectDaliGroup4Descending) },
				{ ProjectColumnDaliGroup5, new(ViewModel.ProjectDaliGroup5Ascending, ViewModel.ProjectDaliGroup5Descending) },
				{ ProjectColumnDaliGroup6, new(ViewModel.ProjectDaliGroup6Ascending, ViewModel.ProjectDaliGroup6Descending) },
				{ ProjectColumnDaliGroup7, new(ViewModel.ProjectDaliGroup7Ascending, ViewModel.ProjectDaliGroup7Descending) },
				{ ProjectColumnDaliGroup8, new(ViewModel.ProjectDaliGroup8Ascending, ViewModel.ProjectDaliGroup8Descending) },
				{ ProjectColumnDaliGroup9, new(ViewModel.ProjectDaliGroup9Ascending, ViewModel.ProjectDaliGroup9Descending) },
				{ ProjectColumnDaliGroup10, new(ViewModel.ProjectDaliGroup10Ascending, ViewModel.ProjectDaliGroup10Descending) },
				{ ProjectColumnDaliGroup11, new(ViewModel.ProjectDaliGroup11Ascending, ViewModel.ProjectDaliGroup11Descending) },
				{ ProjectColumnDaliGroup12, new(ViewModel.ProjectDaliGroup12Ascending, ViewModel.ProjectDaliGroup12Descending) },
				{ ProjectColumnDaliGroup13, new(ViewModel.ProjectDaliGroup13Ascending, ViewModel.ProjectDaliGroup13Descending) },
				{ ProjectColumnDaliGroup14, new(ViewModel.ProjectDaliGroup14Ascending, ViewModel.ProjectDaliGroup14Descending) },
				{ ProjectColumnDaliGroup15, new(ViewModel.ProjectDaliGroup15Ascending, ViewModel.ProjectDaliGroup15Descending) },
				{ ProjectColumnDaliGroup16, new(ViewModel.ProjectDaliGroup16Ascending, ViewModel.ProjectDaliGroup16Descending) }
			};

			// Each column gets its own subscription to the selected item. The matching column
			// shows its direction and every other column gets null, so at most one column shows an
			// arrow.
			foreach (var column in projectcolumnsortcontainers)
			{
				d(this.WhenAnyValue(x => x.ViewModel.ProjectDevicesSortParameters.SelectedItem)
					.Select(item => SortDirection(item, column.Value.Ascending, column.Value.Descending))
					.BindTo(column.Key, c => c.SortDirection));
			}

			d(ProjectTreeListView.Events().ColumnHeaderTapped.Subscribe(e => OnProjectDeviceHeaderTapped(e)));
			Log.Trace("Exited ConfigureProjectDeviceSorting");
		}

		/// <summary>
		/// Network counterpart of ConfigureProjectDeviceSorting, with fault status and
		/// exists-in-project columns in place of name.
		/// </summary>
		private void ConfigureNetworkDeviceSorting(Action<IDisposable> d)
		{
			Log.Trace("Entered ConfigureNetworkDeviceSorting");

			networkcolumnsortcontainers = new()
			{
				{ NetworkColumnAddress, new(ViewModel.NetworkAddressAscending, ViewModel.NetworkAddressDescending) },
				{ NetworkColumnObjectId, new(ViewModel.NetworkObjectIdAscending, ViewModel.NetworkObjectIdDescending) },
				{ NetworkColumnFaultStatus, new(ViewModel.NetworkFaultAscending, ViewModel.NetworkFaultDescending) },
				{ NetworkColumnDeviceTypes, new(ViewModel.NetworkDeviceTypesAscending, ViewModel.NetworkDeviceTypesDescending) },
				{ NetworkColumnExistsInProject, new(ViewModel.NetworkExistsInProjectAscending, ViewModel.NetworkExistsInProjectDescending) },
				{ NetworkColumnDaliGroup1, new(ViewModel.NetworkDaliGroup1Ascending, ViewModel.NetworkDaliGroup1Descending) },
				{ NetworkColumnDaliGroup2, new(ViewModel.NetworkDaliGroup2Ascending, ViewModel.NetworkDaliGroup2Descending) },
				{ NetworkColumnDaliGroup3, new(ViewModel.NetworkDaliGroup3Ascending, ViewModel.NetworkDaliGroup3Descending) },
				{ NetworkColumnDaliGroup4, new(ViewModel.NetworkDaliGroup4Ascending, ViewModel.NetworkDaliGroup4Descending) },
				{ NetworkColumnDaliGroup5, new(ViewModel.NetworkDaliGroup5Ascending, ViewModel.NetworkDaliGroup5Descending) },
				{ NetworkColumnDaliGroup6, new(ViewModel.NetworkDaliGroup6Ascending, ViewModel.NetworkDaliGroup6Descending) },
				{ NetworkColumnDaliGroup7, new(ViewModel.NetworkDaliGroup7Ascending, ViewModel.NetworkDaliGroup7Descending) },
				{ NetworkColumnDaliGroup8, new(ViewModel.NetworkDaliGroup8Ascending, ViewModel.NetworkDaliGroup8Descending) },
				{ NetworkColumnDaliGroup9, new(ViewModel.NetworkDaliGroup9Ascending, ViewModel.NetworkDaliGroup9Descending) },
				{ NetworkColumnDaliGroup10, new(ViewModel.NetworkDaliGroup10Ascending, ViewModel.NetworkDaliGroup10Descending) },
				{ NetworkColumnDaliGroup11, new(ViewModel.NetworkDaliGroup11Ascending, ViewModel.NetworkDaliGroup11Descending) },
				{ NetworkColumnDaliGroup12, new(ViewModel.NetworkDaliGroup12Ascending, ViewModel.NetworkDaliGroup12Descending) },
				{ NetworkColumnDaliGroup13, new(ViewModel.NetworkDaliGroup13Ascending, ViewModel.NetworkDaliGroup13Descending) },
				{ NetworkColumnDaliGroup14, new(ViewModel.NetworkDaliGroup14Ascending, ViewModel.NetworkDaliGroup14Descending) },
				{ NetworkColumnDaliGroup15, new(ViewModel.NetworkDaliGroup15Ascending, ViewModel.NetworkDaliGroup15Descending) },
				{ NetworkColumnDaliGroup16, new(ViewModel.NetworkDaliGroup16Ascending, ViewModel.NetworkDaliGroup16Descending) }
			};

			// As for the project list, only the column whose entries match the selected item gets
			// a direction; the rest are cleared.
			foreach (var column in networkcolumnsortcontainers)
			{
				d(this.WhenAnyValue(x => x.ViewModel.NetworkDevicesSortParameters.SelectedItem)
					.Select(item => SortDirection(item, column.Value.Ascending, column.Value.Descending))
					.BindTo(column.Key, c => c.SortDirection));
			}

			d(NetworkTreeListView.Events().ColumnHeaderTapped.Subscribe(e => OnNetworkDeviceHeaderTapped(e)));
			Log.Trace("Exited ConfigureNetworkDeviceSorting");
		}
		/// <summary>
		/// Maps the selected sort item to a direction for one column by comparing it with that
		/// column's two entries using ==. It returns null when the item belongs to another column
		/// or is null.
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
		/// Chooses a window by WindowType and reads its inputs from the positional WindowParameters
		/// array. Each case checks the array length and the runtime type of every slot, so a wrong
		/// count or a value that is not exactly a boxed int or the stated type logs an error and
		/// sets a null output. For a window type that matches none of the branches, no output is
		/// set here.
		/// </summary>
		private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> interaction)
		{
			Log.Trace("Entered HandleDisplaySecondaryWindow()");

			// For unravel results the output is always null. The window opens only when the single
			// parameter is an int.
			if (interaction.Input.WindowType == SecondaryWindow.UnravelResult)
			{
				if (interaction.Input.WindowParameters.Length == 1 && interaction.Input.WindowParameters[0] is int)
				{
					int result = (int)interaction.Input.WindowParameters[0];
					UnravelResultWindow unravelwindow = new()
					{
						ViewModel = new UnravelResultsViewModel(null, result),
						Owner = System.Windows.Window.GetWindow(this)
					};
					// Show returns at once, so the output below is set while the window is still
					// open.
					unravelwindow.Show(); //Non-Modal Window - User can interact with Main Window without closing this window
				}

				interaction.SetOutput(null);
			}

			// Expects five parameters: the project device rows, network address, line number,
			// device address and project name, in that order.
			if (interaction.Input.WindowType == SecondaryWindow.FiftyFiftyTransaction)
			{
				if (	interaction.Input.WindowParameters.Length == 5 
						&& interaction.Input.WindowParameters[0] is DaliFiftyReconcileProjectDeviceRowModel[] devices
						&& interaction.Input.WindowParameters[1] is int networkaddress
						&& interaction.Input.WindowParameters[2] is int linenumber
						&& interaction.Input.WindowParameters[3] is int deviceaddress
						&& interaction.Input.WindowParameters[4] is string projectname)
				{
					Log.Trace("Begin FiftyFiftyTransactionWindow interaction");

					FiftyFiftyTransactionWindow fiftyfiftywindow = new()
					{
						ViewModel = new FiftyFiftyTransactionViewModel(networkaddress, deviceaddress, linenumber, projectname, devices),
						Owner = System.Windows.Window.GetWindow(this)
					};

					// ShowDialog blocks until the window closes. Its return value is not used; the
					// output is the view model's Reconciled flag.
					var result = fiftyfiftywindow.ShowDialog();
					bool Reconcile = fiftyfiftywindow.ViewModel.Reconciled;
					interaction.SetOutput(Reconcile);
				}
				else
				{
					Log.Error("Wrong type of FiftyFifty WindowParameters.");
					interaction.SetOutput(null);
				}
			}
			// Expects nine parameters in a fixed order, ending with the DALI and C-Bus application
			// values, which are passed to the view model in the same order.
			if (interaction.Input.WindowType == SecondaryWindow.DaliProjectDeviceReaddress)
			{
				if (interaction.Input.WindowParameters.Length == 9
						&& interaction.Input.WindowParameters[0] is string friendlyName
						&& interaction.Input.WindowParameters[1] is int daliObject
						&& interaction.Input.WindowParameters[2] is int shortAddress
						&& interaction.Input.WindowParameters[3] is IObservableCollection<DaliDeviceRowModel> projectDevices
						&& interaction.Input.WindowParameters[4] is int vendor
						&& interaction.Input.WindowParameters[5] is int model
						&& interaction.Input.WindowParameters[6] is int protocol 
						&& interaction.Input.WindowParameters[7] is int daliApplication
						&& interaction.Input.WindowParameters[8] is int cbusApplication
						)
				{
					Log.Trace("Begin ReaddressDaliProjectDeviceShortAddressWindow interaction");

					ReaddressDaliProjectDeviceShortAddressWindow window = new()
					{
						ViewModel = new ReaddressDaliProjectDeviceShortAddressViewModel(friendlyName,
														daliObject,
														shortAddress,
														projectDevices,
														vendor, 
														model, 
														protocol,
														daliApplication,
														cbusApplication),
						Owner = System.Windows.Window.GetWindow(this)
					};

					var result = window.ShowDialog();
					
					// The output is ShowDialog's nullable bool.
					interaction.SetOutput(result);
				}
				else
				{
					Log.Error("Wrong Input.WindowParameters for DaliProjectDeviceReaddress");
					interaction.SetOutput(null);
				}
			}
			// Expects five parameters: vendor, model, DALI application, the network device
			// collection and the address to exclude.
			if (interaction.Input.WindowType == SecondaryWindow.DaliNetworkDeviceReaddress)
			{
				if (interaction.Input.WindowParameters.Length == 5
						&& interaction.Input.WindowParameters[0] is int networkVendor
						&& interaction.Input.WindowParameters[1] is int networkModel
						&& interaction.Input.WindowParameters[2] is int networkDaliApplication
						&& interaction.Input.WindowParameters[3] is IObservableCollection<DaliNetworkDeviceRowModel> networkDevices
						&& interaction.Input.WindowParameters[4] is int excludedAddress
						)
				{
					Log.Trace("Begin ReaddressDaliNetworkDeviceShortAddressWindow interaction");

					ReaddressDaliNetworkDeviceShortAddressWindow window = new()
					{
						ViewModel = new ReaddressDaliNetworkDeviceShortAddressViewModel(networkVendor,
														networkModel,
														networkDaliApplication,
														networkDevices,
														excludedAddress),
						Owner = System.Windows.Window.GetWindow(this)
					};

					var result = window.ShowDialog();
					
					// The output is a tuple of the dialog result and the address chosen in the
					// window, so callers must unpack both.
					interaction.SetOutput((result, window.ViewModel.SelectedAddress));
				}
				else
				{
					Log.Error("Wrong Input.WindowParameters for DaliNetworkDeviceReaddress");
					interaction.SetOutput(null);
				}
			}
			// Takes the same five-parameter layout as the network readaddress case, but opens the
			// replace window.
			if (interaction.Input.WindowType == SecondaryWindow.DaliNetworkDeviceReplace)
			{
				if (interaction.Input.WindowParameters.Length == 5
						&& interaction.Input.WindowParameters[0] is int replaceVendor
						&& interaction.Input.WindowParameters[1] is int replaceModel
						&& interaction.Input.WindowParameters[2] is int replaceDaliApplication
						&& interaction.Input.WindowParameters[3] is IObservableCollection<DaliNetworkDeviceRowModel> replaceNetworkDevices
						&& interaction.Input.WindowParameters[4] is int replaceExcludedAddress
						)
				{
					Log.Trace("Begin ReaddressDaliNetworkDeviceShortAddressWindow interaction");

					ReplaceDaliNetworkDeviceWindow window = new()
					{
						ViewModel = new ReplaceDaliNetworkDeviceViewModel(replaceVendor,
														replaceModel,
														replaceDaliApplication,
														replaceNetworkDevices,
														replaceExcludedAddress),
						Owner = System.Windows.Window.GetWindow(this)
					};

					var result = window.ShowDialog();
					
					// The output has the same tuple shape as in the network readaddress case.
					interaction.SetOutput((result, window.ViewModel.SelectedAddress));
				}
				else
				{
					Log.Error("Wrong Input.WindowParameters for DaliNetworkDeviceReplace");
					interaction.SetOutput(null);
				}
			}

			Log.Trace("Exited HandleDisplaySecondaryWindow()");
		}
	}
}
