/*
 * Editor view for a key-input widget's index and type. On activation it binds each combo box's
 * item list and selection to the view model, binds the add and remove buttons to commands, and
 * enables or disables both combo boxes according to the selected widget type. Preview handlers on
 * the combo box items swallow mouse and key input aimed at entries flagged as disabled. Those
 * entries stay visible in the list but cannot be picked.
 */
using System;
using System.Windows;
using System.Reactive.Disposables;
using NLog;
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.Views
{
    public partial class NccKeyInputWidgetIndexTypeControl : BaseReactiveCompositePropertyView<NccKeyInputWidgetIndexTypeSection, NccKeyInputWidgetKeySection>
    {
        public NccKeyInputWidgetIndexTypeControl()
        {
            Log.Trace("Entered NccKeyInputWidgetIndexTypeControl");
            InitializeComponent();

            this.WhenActivated(ViewActivated);

            Log.Trace("Exited NccKeyInputWidgetIndexTypeControl");            
        }

        public void ViewActivated(CompositeDisposable d)
        {
            Log.Trace("Entered ViewActivated");
            base.ViewActivated(d);

            this.OneWayBind(ViewModel, vm => vm.WidgetIndexItems, v => v.WidgetIndexComboBox.ItemsSource)
                .DisposeWith(d);
            // This is a two-way binding on SelectedValue. Picking an entry writes
            // WidgetIndexSelected, and changing that property in the view model moves the combo
            // box selection.
            this.Bind(ViewModel, 
                vm => vm.WidgetIndexSelected, 
                v => v.WidgetIndexComboBox.SelectedValue)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.WidgetTypeItems, v => v.WidgetTypeComboBox.ItemsSource)
                .DisposeWith(d);
            this.Bind(ViewModel, 
                vm => vm.WidgetTypeSelected, 
                v => v.WidgetTypeComboBox.SelectedValue)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.AddWidgetCommand, v => v.AddButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.RemoveWidgetCommand, v => v.RemoveButton)
                .DisposeWith(d);
            
            // WhenAnyValue emits the current value first, so the enabled state is correct right
            // after activation. Afterwards it updates on each change. For example, Unused disables
            // both combo boxes, and any other type enables both.
            ViewModel.WhenAnyValue(x => x.WidgetTypeSelected)                
                .Subscribe(w => 
                { 
                    WidgetIndexComboBox.IsEnabled = w != Core.NccKeyInputWidgetType.Unused;
                    WidgetTypeComboBox.IsEnabled = w != Core.NccKeyInputWidgetType.Unused;
                });

            Log.Trace("Exited ViewActivated");
        }

        /// <summary>
        /// Setting Handled stops the preview event before the item reacts to it, so a disabled pair
        /// cannot be selected. An item only counts as disabled when its content is a widget-type
        /// pair whose IsDisabled is exactly true. Every other item passes through untouched.
        /// </summary>
        private void HandleDisabledComboBoxItemEvent(System.Object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.ComboBoxItem item &&
                item.Content is NccKeyInputWidgetTypeKeyValueSelectionPair pair &&
                pair.IsDisabled == true)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// All four item handlers forward to the same check, covering both press and release for
        /// the mouse and the keyboard.
        /// </summary>
        private void ComboBoxItem_PreviewMouseDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HandleDisabledComboBoxItemEvent(sender, e);
        }

        private void ComboBoxItem_PreviewKeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
            HandleDisabledComboBoxItemEvent(sender, e);
        }

        private void ComboBoxItem_PreviewKeyUp(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
            HandleDisabledComboBoxItemEvent(sender, e);
        }

        private void ComboBoxItem_PreviewMouseUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HandleDisabledComboBoxItemEvent(sender, e);
        }
    }
}
