/*
 * Shows the duplicate item count from ControllerSyncStatusUpdateViewModel in a modal window that
 * closes on Continue and asks for confirmation on any other close.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveMarbles.ObservableEvents;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;
using Splat;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views
{
  /// <summary>
  /// Interaction logic for ControllerSyncDuplicateItemsWindow.xaml
  /// </summary>
  public partial class ControllerSyncDuplicateItemsWindow : BaseReactiveWindow<ControllerSyncStatusUpdateViewModel>
  {
    private IDialogService dialogservice;
    private bool operationcompleted = false;

    public ControllerSyncDuplicateItemsWindow()
    {
      InitializeComponent();
      dialogservice = Locator.Current.GetService<IDialogService>();
      this.WhenActivated(disposables => ViewActivated(disposables));
      // Subscribed in the constructor rather than on activation, so it lasts as long as the
      // window; the flag is set before DialogResult because that assignment closes the window and
      // raises Closing.
      ContinueButton.Events().Click.Subscribe(dialog =>
      {
        operationcompleted = true;
        DialogResult = true;
      });
  }

    private void window_Closing(CancelEventArgs x)
    {
      if (!operationcompleted)
      {
        // Cancel is the default; a Cancel answer stops the close, and any other answer lets it
        // proceed.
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

    public void ViewActivated(Action<IDisposable> d)
    {
      // A two-way binding, so text in DuplicateCount can flow back to the view model.
      d(this.Bind(
      ViewModel,
      vm => vm.DuplicateItemCount,
      view => view.DuplicateCount.Text));
      d(this.Events().Closing.Subscribe(x => window_Closing(x)));
    }
  }
}
