/*
 * Text box control that limits input to digits. Typed text is rejected when the handler judges it
 * non-numeric, and clipboard commands are blocked when the clipboard holds a non-digit character.
 * On focus loss or mouse leave, the text is replaced by the handler's padded form.
 */
using IxneNor.CBus.Commission.Classes;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxneNor.CBus.Commission.Views
{
	/// <summary>
	/// Interaction logic for CustomNumericTextBox.xaml.
	/// </summary>
	public partial class CustomNumericTextBox : BaseReactiveView<UserControl>
	{
		private NumericFieldPropertyEditorControlHandler NumericFieldcontrolHandler;

		public CustomNumericTextBox()
		{
			InitializeComponent();
			NumericFieldcontrolHandler = new NumericFieldPropertyEditorControlHandler();
		}
		private void GenericNumericFieldTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Trace("Entered GenericNumericFieldTextBox_PreviewExecuted");
			try
			{
				if (ApplicationCommands.Copy==e.Command || ApplicationCommands.Cut==e.Command || ApplicationCommands.Paste==e.Command)
				{
					string text = Clipboard.GetText();
					if (text != null)
					{
						// Any non-digit character marks the command handled, so it does not run;
						// e.g. "12a" blocks it, while "123" or an empty clipboard lets it through.
						e.Handled = Regex.IsMatch(text, "[^0-9]+");
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are only traced, so a clipboard failure leaves Handled unset and the
				// command runs normally.
				Log.Trace("Exception calling GenericNumericFieldTextBox_PreviewExecuted", ex);
			}
			finally
			{
				Log.Trace("Exited GenericNumericFieldTextBox_PreviewExecuted");
			}
		}
		void GenericNumericFieldTextBox_MouseLeave(object sender, MouseEventArgs e)
		{
			if (sender is TextBox text)
			{
				text.Text = NumericFieldcontrolHandler.SerialNumberPadLeft(text.Text);
			}
		}
		private void GenericNumericFieldTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (e != null)
				e.Handled = NumericFieldcontrolHandler.IsNotNumeric(e.Text);
		}
		private void GenericNumericFieldTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (sender is TextBox text)
			{
				text.Text = NumericFieldcontrolHandler.SerialNumberPadLeft(text.Text);
			}
		}

	}
}
