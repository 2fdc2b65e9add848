/*
 * Presents one upgradable firmware device as a WPF control bound to its view model, showing the
 * device's firmware package path, force-upgrade option, progress, status and final outcome. The
 * constructor does all the wiring. ReactiveUI bindings cover the values the user edits and the
 * controls that lock while the view model reports execution. WhenAnyValue subscriptions, moved
 * onto the dispatcher scheduler, update the labels, the progress value and the result visuals. The
 * result handler chooses a success or error icon and brush and takes its message from
 * GetResultText. A preview click on the package box marks the device as selected.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Views
{
  /// <summary>
  /// Interaction logic for views/firmwareupdater/FirmwareUpdaterDeviceControl
  /// </summary>
  public partial class FirmwareUpdaterDeviceControl : BaseReactiveView<IUpgradableFirmwareDevice>
  {
    /// <summary>
    /// Holds the scheduler service whose Dispatcher scheduler every ObserveOn below relies on, so
    /// view-model changes raised off the UI thread are applied to controls on it.
    /// </summary>
    private readonly ISchedulerService schedulerservice;
    public FirmwareUpdaterDeviceControl()
    {
      // Resolved before the subscriptions further down, because each of their ObserveOn calls
      // reads this field when the constructor reaches it.
      schedulerservice = Splat.Locator.Current.GetService<ISchedulerService>();

      // Creates the named XAML elements that every binding and subscription below refers to, so it
      // must run before them.
      InitializeComponent();

      // The converter passes the path string to the Uri constructor, which throws for a relative
      // path, so ProductImage must hold an absolute file path or URI.
      this.OneWayBind(ViewModel, viewmodel => viewmodel.ProductImage, view => view.ProductImage.Source, file => new BitmapImage(new Uri(file)));
      // Two-way binding, so a path typed into the box is written back to FirmwarePackage as well
      // as shown from it.
      this.Bind(ViewModel, viewmodel => viewmodel.FirmwarePackage, view => view.FirmwareTextBox.Text);

      // Firmware package selection control
      // Bind whether the FirmwareTextBox is editable
      this.OneWayBind(ViewModel, viewmodel => viewmodel.IsExecuting, view => view.FirmwareTextBox.IsEnabled, executing => !executing);

      // Bind the action of selecting firmware package to SelectFirmwareButton
      this.BindCommand(ViewModel, viewmodel => viewmodel.SelectFirmwarePackage, view => view.SelectFirmwareButton);


      // Force upgrade control
      // Bind to ForceUpgradeCheckBox
      this.Bind(ViewModel, viewmodel => viewmodel.ForceUpgrade, view => view.ForceUpgradeCheckBox.IsChecked);

      // Bind whether the ForceUpgradeCheckBox is editable
      this.OneWayBind(ViewModel, viewmodel => viewmodel.IsExecuting, view => view.ForceUpgradeCheckBox.IsEnabled, executing => !executing);

      // Bind ForceUpgradeText to ForceUpgradeCheckBox
      this.OneWayBind(ViewModel, viewmodel => viewmodel.ForceUpgradeText, view => view.ForceUpgradeCheckBox.Content);


      // Visibility of ForceUpgrade checkbox
      // Bind whether the force upgrade option is supported
      this.OneWayBind(ViewModel, viewmodel => viewmodel.IsForceUpgradeOptionSupported, view => view.ForceUpgradeCheckBox.Visibility, supported => supported ? Visibility.Visible : Visibility.Collapsed);


      // Firmware Upgrade Progress Bar bindings
      this.OneWayBind(ViewModel, viewmodel => viewmodel.ProgressMaximum, view => view.UpgradeProgressBar.Maximum);
      // Only the range is bound here; the bar's Value is pushed by the Progress subscription
      // further down, and it is shown only while executing.
      this.OneWayBind(ViewModel, viewmodel => viewmodel.ProgressMinimum, view => view.UpgradeProgressBar.Minimum);


      // Display if busy or not
      // Bind whether the UpgradeDeviceControl view is busy or not
      this.OneWayBind(ViewModel, viewmodel => viewmodel.IsExecuting, view => view.Cursor, executing => executing ? Cursors.Wait : Cursors.Arrow);
      // WhenAnyValue on ViewModel.Title emits when Title changes and again when the ViewModel
      // itself is replaced, so the label follows a swapped view model.
      this.WhenAnyValue(x => x.ViewModel.Title).ObserveOn(schedulerservice.Dispatcher).Subscribe(title => DeviceNameTextBlock.Text = title);
      this.WhenAnyValue(x => x.ViewModel.CurrentFirmwareVersion).ObserveOn(schedulerservice.Dispatcher).Subscribe(version => CurrentVersionTextBlock.Text = version);
      this.WhenAnyValue(x => x.ViewModel.CurrentNccVersion).ObserveOn(schedulerservice.Dispatcher).Subscribe(version => CurrentNccVersionTextBlock.Text = version);

      // Progress is pushed through ObserveOn rather than OneWayBind, so progress reported from a
      // background upgrade still reaches the bar on the dispatcher.
      this.WhenAnyValue(x => x.ViewModel.Progress).ObserveOn(schedulerservice.Dispatcher).Subscribe(progress => UpgradeProgressBar.Value = progress);
      this.WhenAnyValue(x => x.ViewModel.ProgressText).ObserveOn(schedulerservice.Dispatcher).Subscribe(text => UpgradeStatusTextBlock.Text = text);
      // The progress bar and status text are collapsed whenever IsExecuting is false, so progress
      // and status text are visible only during an upgrade.
      this.WhenAnyValue(x => x.ViewModel.IsExecuting).ObserveOn(schedulerservice.Dispatcher).Subscribe(executing =>
        {
          UpgradeProgressBar.Visibility = executing ? Visibility.Visible : Visibility.Collapsed;
          UpgradeStatusTextBlock.Visibility = executing ? Visibility.Visible : Visibility.Collapsed;
        });

      // A null Result hides both result elements, and a Result of None hides them as well; any
      // other outcome shows the icon and the message.
      this.WhenAnyValue(x => x.ViewModel.Result).ObserveOn(schedulerservice.Dispatcher).Subscribe(result =>
        {
          if (result == null)
          {
            Log.Debug("result is null");
            UpgradeResultIconTextBlock.Visibility = Visibility.Collapsed;
            UpgradeResultTextBlock.Visibility = Visibility.Collapsed;
          }
          else
          {
            // The None check is repeated for the icon and the text so that the two always appear
            // and disappear together.
            UpgradeResultIconTextBlock.Visibility =
              result.Result == UpgradeResult.None ? Visibility.Collapsed : Visibility.Visible;
            UpgradeResultTextBlock.Visibility =
              result.Result == UpgradeResult.None ? Visibility.Collapsed : Visibility.Visible;
            // Successful, SuccessfulManualRebootRequired and SuccessfulConfigUpdateRequired count as success for
            // both brush and icon, so keep this set identical in the next statement. Every other
            // value, including ExpectedVersionMismatch, gets the error look. FindResource throws
            // if either brush key is missing.
            UpgradeResultIconTextBlock.Foreground = result.Result
                                                     is UpgradeResult.Successful
                                                     or UpgradeResult.SuccessfulManualRebootRequired
                                                     or UpgradeResult.SuccessfulConfigUpdateRequired
                                                  ? (SolidColorBrush)FindResource("SESuccessBrush")
                                                  : (SolidColorBrush)FindResource("SEErrorBrush");
            // The icon text is a glyph name, ok-stroke for the three success outcomes and
            // error-plain for everything else, using the same set as the brush above.
            UpgradeResultIconTextBlock.Text = result.Result is UpgradeResult.Successful
                                           or UpgradeResult.SuccessfulManualRebootRequired
                                           or UpgradeResult.SuccessfulConfigUpdateRequired
                                            ? "notification_ok_stroke"
                                            : "notification_error_plain";
            // For example, RestartFailed gives the icon the error brush and glyph, and its text
            // comes from the shared no-command-response message.
            UpgradeResultTextBlock.Text = GetResultText(result.Result);
          }
        });

      // Clicking the package box selects this device, and IsSelected is written only when it is
      // still false, so repeated clicks raise no further change. Any exception, for example from a
      // missing ViewModel, is logged instead of escaping the input handler.
      FirmwareTextBox.Events().PreviewMouseLeftButtonDown.Subscribe(args =>
        {
          try
          {
            if (FirmwareTextBox.IsMouseOver)
            {
              if(!ViewModel.IsSelected)
              {
                ViewModel.IsSelected = true;
              }
            }
          }
          catch (Exception ex)
          {
            Log.Error(ex, @"Error previewing left mouse button down event");
          }
          // Handled stays false so the TextBox still receives the click and can take focus and
          // place its caret.
          args.Handled = false;
        });
    }

    /// <summary>
    /// Maps an outcome to localized text. Several outcomes share one message, and None or any
    /// unlisted value yields an empty string. ExpectedVersionMismatch is shown through the failed
    /// format with the version mismatch message.
    /// </summary>
    private static string GetResultText(UpgradeResult result)
    {
      // Outcomes whose messages read as a failure step are formatted into Result_Failed. For
      // example, IncompatibleFirmwarePackage and CorruptFirmwarePackage both give Result_Failed
      // filled with the firmware-package message. FileNotFound, FileZeroBytes,
      // SignatureVerificationFailed and IncompatibleDevice use their own text without that
      // wrapper, and the two file cases come from the common language table.
      return result switch
      {
        UpgradeResult.Successful                             => CBus.Language.Firmware.Result_Successful,
        UpgradeResult.SuccessfulManualRebootRequired                => CBus.Language.Firmware.Result_Successful_PowerCycleRequired,
        UpgradeResult.SuccessfulConfigUpdateRequired       => CBus.Language.Firmware.Result_Successful_ConfigUpdateRequired,
        UpgradeResult.Failed                   => CBus.Language.Firmware.Result_Failed_Unexpected,
        UpgradeResult.DeviceConnection            => CBus.Language.Firmware.Result_Failed_DeviceConnection,
        UpgradeResult.FileNotFound       => CBus.Language.Common.File_NotFound_Generic,
        UpgradeResult.FileZeroBytes                 => CBus.Language.Common.File_ZeroSize_Generic,
        UpgradeResult.IncompatibleFirmwarePackage
                                                            or UpgradeResult.CorruptFirmwarePackage => string.Format(CBus.Language.Firmware.Result_Failed, CBus.Language.Firmware.Result_Failed_FirmwarePackage),
        UpgradeResult.SwitchModeFailed                  => string.Format(CBus.Language.Firmware.Result_Failed, CBus.Language.Firmware.Result_Failed_SwitchMode),
        UpgradeResult.ExternalProcessFailed   => string.Format(CBus.Language.Firmware.Result_Failed, CBus.Language.Firmware.Result_Failed_ExternalProcess),
        UpgradeResult.MemoryEraseFailed                 => string.Format(CBus.Language.Firmware.Result_Failed, CBus.Language.Firmware.Result_Failed_MemoryErase),
        UpgradeResult.WriteFileFailed         => string.Format(CBus.Language.Firmware.Result_Failed, CBus.Language.Firmware.Result_Failed_WriteFileToDevice),
        UpgradeResult.IdentifyDeviceFailed
                                                            or UpgradeResult.RestartFailed        => string.Format(CBus.Language.Firmware.Result_Failed, CBus.Language.Firmware.Result_Failed_NoCommandResponse),
        UpgradeResult.ExpectedVersionMismatch           => string.Format(CBus.Language.Firmware.Result_Failed, CBus.Language.Firmware.Result_Failed_VersionMismatch),
        UpgradeResult.ExternalProcessSecurityFailure    => string.Format(CBus.Language.Firmware.Result_Failed, CBus.Language.Firmware.Result_Failed_ProcessSecurityValidation),
        UpgradeResult.SignatureVerificationFailed  => CBus.Language.Firmware.Result_Failed_FirmwareSignatureValidation,
        UpgradeResult.IncompatibleDevice           => CBus.Language.Firmware.Result_Failed_IncompatibleDevice,
        _ => string.Empty
      };
    }
  }
}
