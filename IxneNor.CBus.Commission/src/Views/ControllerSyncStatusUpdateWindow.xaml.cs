/*
 * Shows a status message and header from ControllerSyncStatusUpdateViewModel over a busy overlay,
 * then switches to a completed state when the view model reports the operation done. Whether a
 * close before completion may proceed is decided by the view model's ConfirmExistOperation.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.Commission.Views
{
  /// <summary>
  /// Interaction logic for ControllerSyncStatusUpdateWindow.xaml.
  /// </summary>
  public partial class ControllerSyncStatusUpdateWindow : BaseReactiveWindow<ControllerSyncStatusUpdateViewModel>
  {
    private IDialogService dialogservice;

    public ControllerSyncStatusUpdateWindow() 
    {
      InitializeComponent();
      dialogservice = Locator.Current.GetService<IDialogService>();
      this.WhenActivated(disposables => ViewActivated(disposables));
    }

    public void ViewActivated(Action<IDisposable> d)
    {
      d(this.Bind(
      ViewModel,
      vm => vm.StatusMessage,
      view => view.StatusMessage.Text));

      d(this.Bind(
      ViewModel,
      vm => vm.Header,
      view => view.StatusWindowHeader.Text));

      // These are reset on every activation; WhenAnyValue below emits the current value at once,
      // so a window activated after completion still switches to the completed state.
      OkStatusTextBlock.Visibility = Visibility.Collapsed;
      BusyOverlay.Visibility = Visibility.Visible;

      d(ViewModel.WhenAnyValue(x => x.IsOperationCompleted).Where(x => x).Subscribe(_ =>
      {
        BusyOverlay.Visibility = Visibility.Collapsed;
        OkStatusTextBlock.Visibility = Visibility.Visible;
        // After completion the cancel button reads OK, and closing no longer asks for
        // confirmation.
        CancelButton.Content = CBus.Language.Common.OK;
      }));
      d(this.Events().Closing.Subscribe(x => window_Closing(x)));
    }

    private void window_Closing(CancelEventArgs x)
    {
      if (!ViewModel.IsOperationCompleted)
      {
        // A false answer from the view model cancels the close.
        if (!ViewModel.ConfirmExistOperation())
        {
          x.Cancel = true;
        }
      }
    }
  }
}
