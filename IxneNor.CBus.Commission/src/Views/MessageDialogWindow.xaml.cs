/*
 * Builds and runs a modal-style message box from plain arguments: a title, caption, message, icon
 * type, the set of buttons, which one is the default, and an optional check box. The constructor
 * fills the text, picks an icon glyph and brush, creates one button per requested value, and
 * applies the check box options. A button click turns the clicked button's enum value into a
 * DialogReason, stores it with the check box state in Result, and closes the window. Callers read
 * Result after the window closes; if no button was clicked, it keeps its initial None reason.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Views
{
    public partial class MessageDialogWindow : BaseWindow
    {
        /// <summary>
        /// Starts as None with IsChecked unset, which is what a caller sees if the window is closed
        /// without one of the created buttons.
        /// </summary>
        public DialogResult Result { get; set; } = new() { Reason = DialogReason.None };

        public MessageDialogWindow(string title, string caption, string message, DialogButton[] buttons,
            DialogButton defaultbutton, DialogType icon, DialogOptions options)
        {
            Log.Trace("Entered constructor");
            InitializeComponent();
            Title = title;
            CaptionTextBlock.Text = caption;
            MessageTextBox.Text = message;
            ResizeMode = ResizeMode.NoResize;
            // The window cannot be resized and grows to fit the message and button row.
            SizeToContent = SizeToContent.WidthAndHeight;

            // The icon is a glyph name shown in IconTextBlock, coloured with a brush from
            // application resources; the as cast gives null if the resource is missing or not a
            // SolidColorBrush. None clears the glyph but leaves the foreground as it was, while
            // values outside the enum also get the information brush.
            switch (icon)
            {
                case DialogType.None:
                    IconTextBlock.Text = string.Empty;
                    break;
                case DialogType.Information:
                    IconTextBlock.Text = "information_circle";
                    IconTextBlock.Foreground = Application.Current.Resources["SEInformationBrush"] as System.Windows.Media.SolidColorBrush;
                    break;
                case DialogType.Confirmation:
                    IconTextBlock.Text = "help";
                    IconTextBlock.Foreground = Application.Current.Resources["SESunflowerYellowBrush"] as System.Windows.Media.SolidColorBrush;
                    break;
                case DialogType.Warning:
                    IconTextBlock.Text = "general_danger_full";
                    IconTextBlock.Foreground = Application.Current.Resources["SEWarningBrush"] as System.Windows.Media.SolidColorBrush;
                    break;
                case DialogType.Error:
                    IconTextBlock.Text = "notification_error_plain";
                    IconTextBlock.Foreground = Application.Current.Resources["SEErrorBrush"] as System.Windows.Media.SolidColorBrush;
                    break;
                case DialogType.Success:
                    IconTextBlock.Text = "notification_ok_wired";
                    IconTextBlock.Foreground = Application.Current.Resources["SESuccessBrush"] as System.Windows.Media.SolidColorBrush;
                    break;
                case DialogType.Safety:
                    IconTextBlock.Text = "electric_danger";
                    IconTextBlock.Foreground = Application.Current.Resources["SEWarningBrush"] as System.Windows.Media.SolidColorBrush;
                    break;
                default:
                    IconTextBlock.Text = string.Empty;
                    IconTextBlock.Foreground = Application.Current.Resources["SEInformationBrush"] as System.Windows.Media.SolidColorBrush;
                    break;
            }

            CreateButtons(buttons, defaultbutton);

            // A null options argument behaves as default DialogOptions.
            options ??= new DialogOptions();

            // The box and its label share one visibility flag, so both show or both collapse.
            DialogCheckBox.Visibility = options.ShowCheckBox ? Visibility.Visible : Visibility.Collapsed;
            DialogCheckBoxText.Visibility = options.ShowCheckBox ? Visibility.Visible : Visibility.Collapsed;
            DialogCheckBoxText.Text = options.CheckBoxText;
            DialogCheckBox.IsChecked = options.IsChecked;
            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Adds one button per array entry in array order; a null array leaves the dialog with no
        /// buttons. An enum value with no text mapping gets an empty label, and any exception is
        /// logged and swallowed, keeping whatever buttons were added before it.
        /// </summary>
        private void CreateButtons(DialogButton[] buttons, DialogButton defaultbutton)
        {
            Log.Trace("Entered CreateButtons");
            try
            {
                if (buttons is null)
                {
                    return;
                }

                foreach (var button in buttons)
                {
                    var buttontext = button switch
                    {
                        DialogButton.Ok => Common.OK,
                        DialogButton.Cancel => Common.Cancel,
                        DialogButton.Yes => Common.Yes,
                        DialogButton.No => Common.No,
                        DialogButton.Abort => Common.Abort,
                        DialogButton.Retry => Common.Retry,
                        DialogButton.Ignore => Common.Ignore,
                        DialogButton.Replace => Common.Replace,
                        DialogButton.Save => Common.Save,
                        DialogButton.Discard => Common.Discard,
                        DialogButton.Continue => Common.Continue,
                        DialogButton.Exit => Common.Exit,
                        DialogButton.Apply => Common.Apply,
                        _ => string.Empty
                    };

                    var newbutton =
                        new Button
                        {
                            Content = buttontext,
                            IsDefault = defaultbutton == button,
                            Name = $"{button}Button",
                            Tag = button,
                            Width = 75
                        };

                    newbutton.Click += Button_Click;
                    ButtonStackPanel.Children.Add(newbutton);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in CreateButtons");
            }
            finally
            {
                Log.Trace("Exited CreateButtons");
            }
        }

        /// <summary>
        /// Maps the clicked button's Tag to a reason and records the check box state. For example,
        /// Yes clicked with the box ticked gives Reason Yes and IsChecked true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Log.Trace("Entered Button_Click");
            try
            {
                if (sender is not Button button)
                {
                    // A sender that is not a Button still closes the dialog, with an empty result.
                    Result = new DialogResult { Reason = DialogReason.None, IsChecked = false };
                }
                else
                {
                    var reason = (DialogButton)button.Tag switch
                    {
                        DialogButton.Ok => DialogReason.Ok,
                        DialogButton.Cancel => DialogReason.Cancel,
                        DialogButton.Yes => DialogReason.Yes,
                        DialogButton.No => DialogReason.No,
                        DialogButton.Abort => DialogReason.Abort,
                        DialogButton.Retry => DialogReason.Retry,
                        DialogButton.Ignore => DialogReason.Ignore,
                        DialogButton.Replace => DialogReason.Replace,
                        DialogButton.Save => DialogReason.Save,
                        DialogButton.Discard => DialogReason.Discard,
                        DialogButton.Continue => DialogReason.Continue,
                        DialogButton.Exit => DialogReason.Abort,
                        DialogButton.Apply => DialogReason.Apply,
                        _ => DialogReason.None
                    };
                    // An indeterminate check box counts as unchecked.
                    Result = new DialogResult { Reason = reason, IsChecked = DialogCheckBox.IsChecked ?? false };
                }
                // Result is assigned before Close so it is ready once the window has closed; if an
                // exception is thrown earlier, Close is skipped.
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in Button_Click");
            }
            finally
            {
                Log.Trace("Exited Button_Click");
            }
        }
    }
}
