/*
 * Shows a linked key-input widget's settings as two combo boxes, one for the widget index and one
 * for the widget type. When the view activates, it takes its view model from the DataContext when
 * that holds a matching target, then binds each box's items one way and its selected value both
 * ways. Preview mouse and key handlers on the combo box items stop input on items flagged as
 * disabled.
 */
using ReactiveUI.Wpf;

using ReactiveUI;
using IxneNor.CBus.Core;
using System;
using System.Reactive.Disposables;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for NccKeyInputLinkedWidgetControl.xaml
    /// </summary>
    public partial class NccKeyInputLinkedWidgetControl : BaseReactiveView<NccKeyInputWidgetLinked>
    {
        public NccKeyInputLinkedWidgetControl()
        {
            Log.Trace("Entered NccKeyInputLinkedWidgetControl");
            InitializeComponent();

            this.WhenActivated(this.ViewActivated);

            Log.Trace("Exited NccKeyInputLinkedWidgetControl");
        }

        /// <summary>
        /// If DataContext is not a dynamic property model whose Target is an
        /// NccKeyInputWidgetLinked, ViewModel keeps whatever value it already had, and the bindings
        /// below use that.
        /// </summary>
        private void ViewActivated(Action<IDisposable> d)
        {
            Log.Trace("Entered ViewActivated");
            if (DataContext is PropertyEditorDynamicPropertyModel dynamicPropertyModel
                && dynamicPropertyModel.Target is NccKeyInputWidgetLinked nccKeyInputWidgetLinked)
            {
                ViewModel = nccKeyInputWidgetLinked;
            }

            // Each binding goes to d, so it is disposed when the view deactivates.
            d(this.OneWayBind(ViewModel, vm => vm.WidgetIndexItems, v => v.WidgetIndexComboBox.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.WidgetIndexSelected, v => v.WidgetIndexComboBox.SelectedValue));
            d(this.OneWayBind(ViewModel, vm => vm.WidgetTypeItems, v => v.WidgetTypeComboBox.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.WidgetTypeSelected, v => v.WidgetTypeComboBox.SelectedValue));

            Log.Trace("Exited ViewActivated");
        }

        /// <summary>
        /// Only items whose Content is a selection pair with IsDisabled exactly true are blocked.
        /// Other content types, and false or null flags, pass through untouched.
        /// </summary>
        private void HandleDisabledComboBoxItemEvent(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBoxItem comboBoxItem
                && comboBoxItem.Content is NccKeyInputWidgetTypeKeyValueSelectionPair nccKeyInputWidgetTypeKeyValueSelectionPair
                && nccKeyInputWidgetTypeKeyValueSelectionPair.IsDisabled is true)
            {
                // A handled preview event does not reach later handlers, and neither does its
                // paired bubbling event, so the press cannot select the disabled item.
                e.Handled = true;
            }
        }

        /// <summary>
        /// All four handlers share one check, so mouse and key presses are blocked on both down and
        /// up.
        /// </summary>
        private void ComboBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleDisabledComboBoxItemEvent(sender, e);
        }

        private void ComboBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HandleDisabledComboBoxItemEvent(sender, e);
        }

        private void ComboBoxItem_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            HandleDisabledComboBoxItemEvent(sender, e);
        }

        private void ComboBoxItem_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandleDisabledComboBoxItemEvent(sender, e);
        }
    }
}
