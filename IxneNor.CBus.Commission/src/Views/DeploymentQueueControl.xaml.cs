using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views;

/// <summary>Interaction logic for DeploymentQueueControl.xaml.</summary>
public partial class DeploymentQueueControl : BaseReactiveView<DeploymentQueueViewModel>
{
  public DeploymentQueueControl()
  {
    InitializeComponent();
    // The view model exists before activation, so every binding in ViewActivated has a target.
    ViewModel = new DeploymentQueueViewModel();

    // Establish item listSource bindings for DataGrids
    this.WhenActivated(ViewActivated);
  }

  private void ViewActivated(Action<IDisposable> d)
  {
    Log.Trace("Entered ViewActivated");
    if (d is null) { throw new ArgumentNullException(nameof(d)); }

    // Bindings for grids with tabs. Both need to bind TabIndex to VM (another buggy hassle)
    d(this.WhenAnyValue(x => x.DeploymentQueueMdiContainer.SelectedWindow)
      .Select(window => WindowToTabIndex(window))
      .BindTo(this, v => v.ViewModel!.SelectedTabIndex));
    d(this.OneWayBind(this.ViewModel, vm => vm.ActiveJobs, v => v.ActiveDeploymentDataGrid.ItemsSource));
    d(this.OneWayBind(this.ViewModel, vm => vm.CompletedJobs, v => v.CompletedDeploymentDataGrid.ItemsSource));
    d(this.OneWayBind(this.ViewModel, vm => vm.ActiveTitle, v => v.ActiveDocument.Title));
    d(this.OneWayBind(this.ViewModel, vm => vm.CompletedTitle, v => v.CompletedDocument.Title));

    // Bind TextBoxes
    d(this.Bind(this.ViewModel, vm => vm.SearchTerm, v => v.SearchTextBox.Text));

    // Bind control bar (commands) menu items
    d(this.BindCommand(this.ViewModel, vm => vm.RetryCommand, v => v.MenuRetry));
    d(this.BindCommand(this.ViewModel, vm => vm.RetryAllCommand, v => v.MenuItemRetryAll));
    d(this.BindCommand(this.ViewModel, vm => vm.RemoveSelectedCommand, v => v.MenuRemove));
    d(this.BindCommand(this.ViewModel, vm => vm.RemoveAllFailedCommand, v => v.MenuItemRemoveAllFailed));
    d(this.BindCommand(this.ViewModel, vm => vm.RemoveAllWaitingCommand, v => v.MenuItemRemoveAllWaiting));
    d(this.BindCommand(this.ViewModel, vm => vm.RemoveAllCompletedCommand, v => v.MenuItemRemoveAllCompleted));

    // Bind context menu options
    d(this.BindCommand(this.ViewModel, vm => vm.ContextMenuRetryCommand, v => v.RetryInProgressContextMenu));
    // One command serves the Remove entries of both grids; the view model decides which grid's
    // selection it acts on.
    d(this.BindCommand(this.ViewModel, vm => vm.ContextRemoveSelectedCommand, v => v.RemoveInProgressContextMenu));
    d(this.BindCommand(this.ViewModel, vm => vm.ContextRemoveSelectedCommand, v => v.RemoveCompletedContextMenu));

    // Bind test menu options
    d(this.BindCommand(this.ViewModel, vm => vm.TestAddDummyCommand, v => v.MenuItemTestDummy));
    d(this.BindCommand(this.ViewModel, vm => vm.TestAddFailingCommand, v => v.MenuItemTestFailing));

    Log.Trace("Exited ViewActivated");
  }

  /// <summary>
  /// DataGrid SelectionChanged event handler: called only when user interaction occurs.
  /// Sets ViewModel.SelectedDevicesFromActiveGrid to the collection of SelectedItems (must be changed by user).
  /// </summary>
  /// <param name="sender">DataGrid.</param>
  /// <param name="e">SelectionChangedEventArgs.</param>
  private void ActiveDeploymentDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // Crazy datagrid behavior (WPF): when the item source of the datagrid frequently updates,
    // the active ViewModel.SelectedDevicesFromActiveGrid must be manually rebuilt in the ADDED/REMOVED logic below.

    List<DeploymentQueueRowModel> vmSelectedItems;
    // The view model's list is edited in place, so the property must hold a List of rows; any
    // other collection type makes this cast throw.
    vmSelectedItems = (List<DeploymentQueueRowModel>)ViewModel!.SelectedDevicesFromActiveGrid!;

    // Add any new selection in the data grid to the ViewModel list
    foreach (DeploymentQueueRowModel item in e.AddedItems)
    {
      // After the source refreshes, AddedItems can repeat rows already held, so the check keeps
      // each row only once.
      if (!vmSelectedItems.Contains(item))
      {
        vmSelectedItems.Add(item);
      }
    }

    // Remove any new deselection in the data grid from the ViewModel list
    foreach (DeploymentQueueRowModel item in e.RemovedItems)
    {
      if (vmSelectedItems.Contains(item))
      {
        vmSelectedItems.Remove(item);
      }
    }

    // Set new updated selected items in the active grid to the ViewModel collection.
    ViewModel.SelectedDevicesFromActiveGrid = new List<DeploymentQueueRowModel>();
    // Assigning a fresh list first means this line always replaces a different reference, even
    // though the list itself was already edited above.
    ViewModel.SelectedDevicesFromActiveGrid = vmSelectedItems;
  }

  /// <summary>
  /// Mirrors the active grid handler, keeping SelectedDevicesFromCompletedGrid in step with the
  /// completed grid's selection.
  /// </summary>
  private void CompletedDeploymentDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {

    // Crazy datagrid behavior (WPF): when the item source of the datagrid frequently updates,
    // the ViewModel.SelectedDevicesFromCompletedGrid must be manually rebuilt in the ADDED/REMOVED logic below.

    List<DeploymentQueueRowModel> vmSelectedItems;
    vmSelectedItems = (List<DeploymentQueueRowModel>)ViewModel!.SelectedDevicesFromCompletedGrid!;

    // Add any new selection in the data grid to the ViewModel list
    foreach (DeploymentQueueRowModel item in e.AddedItems)
    {
      if (!vmSelectedItems.Contains(item))
      {
        vmSelectedItems.Add(item);
      }
    }

    // Remove any new deselection in the data grid from the ViewModel list
    foreach (DeploymentQueueRowModel item in e.RemovedItems)
    {
      if (vmSelectedItems.Contains(item))
      {
        vmSelectedItems.Remove(item);
      }
    }

    // Set new updated selected items in the completed grid to the ViewModel collection.
    ViewModel.SelectedDevicesFromCompletedGrid = new List<DeploymentQueueRowModel>();
    // The temporary empty list makes this assignment a change of reference, as in the active grid
    // handler.
    ViewModel.SelectedDevicesFromCompletedGrid = vmSelectedItems;

  }

  /// <summary>
  /// Maps the selected tab to 0 for active jobs and 1 for completed jobs.
  /// </summary>
  private int WindowToTabIndex(ActiproSoftware.Windows.Controls.Docking.DockingWindow window)
  {
    Log.Trace("Entered (WindowToTabIndex)");
    try
    {
      if (window == ActiveDocument)
      {
        return 0;
      }
      if (window == CompletedDocument)
      {
        return 1;
      }

      // Any other window, including none selected, yields -1, which the view model receives as
      // SelectedTabIndex.
      return -1;
    }
    finally
    {
      Log.Trace("Exited (WindowToTabIndex)");
    }
  }
}
