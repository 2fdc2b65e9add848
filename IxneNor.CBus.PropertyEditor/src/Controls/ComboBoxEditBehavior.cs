/*
 * Attaches to a WPF ComboBox whose DataContext implements IInlineEditableStringComboBox. It checks
 * the typed text against the view model on every key press and when focus is lost. When focus
 * leaves and the text is valid, it writes that text back to the view model's item at
 * SelectedLabelIndex. A ReactiveUI subscription on ItemsSource resets the selected value and the
 * shown text from the view model whenever the item list changes. OnAttached and OnDetaching must
 * pair, since detaching removes all three handlers and disposes that subscription.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Microsoft.Xaml.Behaviors;
using ReactiveUI;

namespace IxneNor.CBus.PropertyEditor.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using IxneNor.CBus.PropertyEditor.Model.Devices;

    /// <summary>
    /// attachable behavior for ComboBox. updates the usercontrol's selected property when an item is selected from collapsed comboBox.
    /// </summary>
    public class ComboBoxEditBehavior : Behavior<ComboBox>
    {
        #region Fields 
        /// <summary>
        /// Keeps the ItemsSource subscription so OnDetaching can end it; it is null until
        /// OnAttached runs, which is why disposal uses the null-conditional call.
        /// </summary>
        private System.IDisposable comboboxSubsscription;

        #endregion
        #region Methods

        /// <inheritdoc />
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.PreviewKeyDown += this.OnPreviewKeyDown;
            this.AssociatedObject.PreviewKeyUp += this.OnPreviewKeyUp;
            this.AssociatedObject.LostFocus += this.OnLostFocus;
            // WhenAnyValue emits the current ItemsSource on subscribe as well as on each later
            // change, so this sync runs once right away; a DataContext of any other type is left
            // untouched.
            comboboxSubsscription = this.AssociatedObject.WhenAnyValue(x => x.ItemsSource).Subscribe(x => {
                var combobox = this.AssociatedObject;
                if (combobox.DataContext is IInlineEditableStringComboBox viewmodel)
                {
                    combobox.SelectedValue = viewmodel.SelectedLabelIndex;
                   // The text becomes the DisplayValue of the item whose SelectedValue equals
                   // SelectedLabelIndex; with no match FirstOrDefault gives null and the text is
                   // set to null.
                   combobox.Text
                        = viewmodel
                        .ComboBoxItemSource
                        .FirstOrDefault(a => a.SelectedValue == viewmodel.SelectedLabelIndex)
                        ?.DisplayValue;
                }
            });
        }

        /// <inheritdoc />
        protected override void OnDetaching()
        {
            this.AssociatedObject.PreviewKeyDown -= this.OnPreviewKeyDown;
            this.AssociatedObject.PreviewKeyUp -= this.OnPreviewKeyUp;
            this.AssociatedObject.LostFocus -= this.OnLostFocus;
            comboboxSubsscription?.Dispose();
            base.OnDetaching();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key down fires before the key changes the text, so this checks the text as it was;
            // the key-up handler checks the text after the change.
            var combobox = this.AssociatedObject;
            var viewmodel = combobox.DataContext as IInlineEditableStringComboBox;
            viewmodel.IsValid = viewmodel.IsValidValue(combobox.Text);
            this.UpdateControlErrorState(viewmodel.IsValid, viewmodel.Error);
        }

        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            var combobox = this.AssociatedObject;
            var viewmodel = combobox.DataContext as IInlineEditableStringComboBox;
            viewmodel.IsValid = viewmodel.IsValidValue(combobox.Text);
            this.UpdateControlErrorState(viewmodel.IsValid, viewmodel.Error);
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var combobox = this.AssociatedObject;
            var viewmodel = combobox.DataContext as IInlineEditableStringComboBox;
            viewmodel.IsValid = viewmodel.IsValidValue(combobox.Text);
            // The write-back below depends on the IsValid just set here, so invalid text never
            // reaches the view model.
            this.UpdateControlErrorState(viewmodel.IsValid, viewmodel.Error);
            // UPdate selected value
            if (viewmodel.IsValid)
            {
                // The item replaced is the one at the view model's SelectedLabelIndex, not the
                // combo box's current SelectedItem.
                var selected = viewmodel.SelectedLabelIndex;
                var editableItemString = combobox.Text;
                viewmodel.UpdateItem(selected, editableItemString);
            }
        }

        private void UpdateControlErrorState(bool isValidValue, string errorMessage)
        {
            var combobox = this.AssociatedObject;
            // FindResource searches up the element tree and application resources, and throws if
            // either key is not found.
            var errorBrush = combobox.FindResource("SERedBrush") as Brush;
            var defaultBrush = combobox.FindResource("LightGray") as Brush;
            // Valid text clears the tooltip and restores the grey border; invalid text shows the
            // view model's Error as a tooltip and a red border.
            combobox.ToolTip = isValidValue ? null : new ToolTip { Content = errorMessage };
            combobox.BorderBrush = isValidValue ? defaultBrush : errorBrush;
        }

        #endregion
    }
}
