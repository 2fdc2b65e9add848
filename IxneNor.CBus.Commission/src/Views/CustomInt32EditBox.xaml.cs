/*
 * Numeric-only text box used as the property editor view for CustomInt32EditBoxVM. Three preview
 * handlers screen input before the text box receives it. Typed text goes through the shared
 * numeric check, the space key is swallowed, and paste commands are screened against the clipboard
 * contents.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using IxneNor.CBus.Commission.Classes;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for CustomInt32EditBox.xaml
    /// </summary>
    [ReactiveUiViewPropertyEditor(typeof(CustomInt32EditBoxVM))]
    public partial class CustomInt32EditBox : BaseReactiveView<System.Windows.Controls.UserControl>
    {
        /// <summary>
        /// Decides whether typed text is non-numeric; it is created in the constructor and reused
        /// for every keystroke.
        /// </summary>
        NumericFieldPropertyEditorControlHandler NumericFieldcontrolHandler;

        public CustomInt32EditBox()
        {
            InitializeComponent();
            NumericFieldcontrolHandler = new();
        }

        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    // Setting Handled to true drops the typed text; if the check throws, the catch
                    // below drops the text as well.
                    e.Handled = NumericFieldcontrolHandler.IsNotNumeric(e.Text);
                }

            }
            catch (Exception ex)
            {
                e.Handled = true;
            }
        }

        private void NumericTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e != null)
            {
                // Space is blocked at the key level because WPF text boxes do not report it
                // reliably through PreviewTextInput.
                if (e.Key == Key.Space)
                {
                    e.Handled = true;
                }

            }
        }

        /// <summary>
        /// Copy and Cut enter the branch below, but only Paste can set Handled, so Copy and Cut
        /// always run unchanged.
        /// </summary>
        void NumericTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Setting Handled cancels a paste whenever the clipboard holds any non-digit,
                // so "-5" or "1,000" are blocked. Empty clipboard text passes.
                if (e.Command == ApplicationCommands.Copy ||
                    e.Command == ApplicationCommands.Cut ||
                    e.Command == ApplicationCommands.Paste)
                {
                    // Get text in clipboard
                    string text = Clipboard.GetText();
                    
                    // Test for a match
                    if (text != null && e.Command == ApplicationCommands.Paste)
                    {
                        e.Handled =
                            Regex.IsMatch(text, "[^0-9]+");
                    }

                   
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and Handled keeps its current value; the exit trace in
                // the finally block runs on every call.
                Log.Trace("Exception calling NumericTextBox_PreviewExecuted", ex);
            }
            finally
            {
                Log.Trace("Exited NumericTextBox_PreviewExecuted");
            }

        }
    }
}
