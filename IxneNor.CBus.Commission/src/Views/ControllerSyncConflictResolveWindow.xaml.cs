/*
 * Shows a modal window for resolving controller sync conflicts, with project items and controller
 * items in two side-by-side lists plus the device name, IP address and duplicate count from
 * ControllerSyncConflictResolveViewModel. Bindings and subscriptions are made on activation and
 * released with it. The window closes itself when the view model's DialogResult becomes true, asks
 * the user to confirm any other close, and keeps the two lists' vertical scroll positions in step.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using JaldeMex.BrandIdentity.Common;
using JaldeMex.BrandIdentity.Common.Helpers;
using JaldeMex.BrandIdentity.Controls;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;
using Splat;
using ActiproSoftware.Windows.Controls.Docking;
using ReactiveMarbles.ObservableEvents;

namespace IxneNor.CBus.Commission.Views
{
  /// <summary>
  /// Interaction logic for ControllerSyncConflictResolveWindow.xaml
  /// </summary>
  public partial class ControllerSyncConflictResolveWindow : BaseReactiveWindow<ControllerSyncConflictResolveViewModel>
  {
    /// <summary>
    /// Set just before DialogResult closes the window, so Window_Closing can tell a finished sync
    /// from a user cancel and skip the prompt.
    /// </summary>
    private bool operationcompleted = false;
    private IDialogService dialogservice;
    /// <summary>
    /// Found on first scroll and then cached; a failed lookup leaves the field null, so it is tried
    /// again on the next event.
    /// </summary>
    private ScrollViewer projectsv;
    private ScrollViewer controllersv;
    public ControllerSyncConflictResolveWindow()
    {
      InitializeComponent();
      dialogservice = Locator.Current.GetService<IDialogService>();
      this.WhenActivated(disposables => ViewActivated(disposables));
    }

    public void ViewActivated(Action<IDisposable> d)
    {
      d(this.BindCommand(ViewModel,
                             vm => vm.Continue,
                             v => v.ContinueButton));
      d(this.OneWayBind(ViewModel, vm => vm.ProjectItems, v => v.ProjectList.ItemsSource));
      d(this.OneWayBind(ViewModel, vm => vm.ControllerItems, v => v.ControllerList.ItemsSource));
      d(this.OneWayBind(ViewModel, vm => vm.DeviceName, v => v.DeviceName.Text));
      d(this.OneWayBind(ViewModel, vm => vm.IpAddress, v => v.IpAddress.Text));
      d(this.OneWayBind(ViewModel, vm => vm.DuplicateItemCount, v => v.DuplicateItemCount.Text));
      // A pull replaces the details text and shows NoteTextBlock, while a push only changes the
      // note description.
      if (ViewModel.IsPullOperation)
      {
        ResolveConflictsDetails.Text = CBus.Language.PropertyEditor.ControllerSyncConflictResolveWindow_ResolveConflictsDetailsRetrieve;
        NoteTextBlock.Visibility = Visibility.Visible;
      }
      else
      {
        NoteTextBlockDesc.Text = CBus.Language.PropertyEditor.ControllerSyncConflictResolveWindow_NoteInfoPush;
      }

      // The flag must be set before DialogResult, because assigning DialogResult closes the window
      // and raises Closing, which would otherwise prompt.
      d(ViewModel.WhenAnyValue(x => x.DialogResult).Where(x => x).Subscribe(_ =>
      {
        operationcompleted = true;
        DialogResult = true;
      }));

      // Only true values pass the filter, and no shown code hides the note again.
      d(ViewModel.WhenAnyValue(x => x.ErrorDeviceTypeConflictExist).Where(x => x).Subscribe(_ =>
      {
        NoteTextBlockPush.Visibility = Visibility.Visible;
      }));

      d(this.Events().Closing.Subscribe(x => Window_Closing(x)));
    }

    private void Window_Closing(CancelEventArgs x)
    {
      if (!operationcompleted)
      {
        // The dialog defaults to Cancel; a Cancel answer keeps the window open, while OK or any
        // other reason lets it close.
        var result = dialogservice.ShowCustomDialog(
               CBus.Language.Common.Confirmation,
               CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_CancelControllerSync,
               CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_CancelControllerSyncMsg,
               new DialogButton[]
               {
                                DialogButton.Ok,
                                DialogButton.Cancel
               }, DialogButton.Cancel, DialogType.Warning);

        if (result.Reason == DialogReason.Cancel)
        {
          x.Cancel = true;
        }
      }
    }

    /// <summary>
    /// Copies this list's vertical offset onto the controller list so both lists show the same
    /// position.
    /// </summary>
    private void ProjectList_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (controllersv == null)
      {
        controllersv = ControllerList.GetVisualChild<ScrollViewer>("DG_ScrollViewer");
      }

      // A zero VerticalChange means only the horizontal offset, extent or viewport changed, so
      // nothing is copied.
      if (controllersv != null && e.VerticalChange != 0)
      {
        controllersv.ScrollToVerticalOffset(e.VerticalOffset);
      }
    }

    /// <summary>
    /// Mirrors ProjectList_ScrollChanged in the other direction.
    /// </summary>
    private void ControllerList_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (projectsv == null)
      {
        projectsv = ProjectList.GetVisualChild<ScrollViewer>("DG_ScrollViewer");
      }

      if (projectsv != null && e.VerticalChange != 0)
      {
        projectsv.ScrollToVerticalOffset(e.VerticalOffset);
      }
    }
  }
}
