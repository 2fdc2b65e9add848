/*
 * Keeps four "all" checkboxes, one for each of the GA13 to GA16 associations, in step with a list
 * of dimmer channel logic items. On Loaded it takes the items from the "LogicChannels" child of
 * the CategoryEditorModel DataContext, subscribes to each item's PropertyChanged, and sets the
 * checked and enabled state of the four boxes. Unloaded removes those subscriptions. A change to
 * an association refreshes the checked states, a change to an enabled flag refreshes the enabled
 * states, and clicking an "all" box writes its value to every item in the Items list.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ReactiveUI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Commission.ViewModels;
using UserControl = System.Windows.Controls.UserControl;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for LogicCategoryEditorCustomControl.xaml
    /// </summary>
    public partial class LogicCategoryEditorCustomControl : BaseReactiveView<UserControl>
    {
        /// <summary>
        /// Holds exactly the items subscribed on Loaded, so Unloaded can detach the same instances;
        /// it also feeds the checkbox state calculations.
        /// </summary>
        private List<DimmerChannelLogic> logicItems = new();

        public LogicCategoryEditorCustomControl()
        {
            InitializeComponent();
            Loaded += LogicCategoryEditorControl_Loaded;
            Unloaded += LogicCategoryEditorControl_Unloaded;
        }

        private void LogicCategoryEditorControl_Loaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Loaded");

            var categoryEditor = DataContext as CategoryEditorModel;
            // Cleared on each load so a reload does not add the same items twice.
            logicItems.Clear();
            if (categoryEditor != null)
            {
                var predicate = categoryEditor.Children["LogicChannels"];
                // The cast assumes the property's Value is a sequence of DimmerChannelLogic items
                // and throws otherwise.
                IEnumerable<DimmerChannelLogic> children = (IEnumerable<DimmerChannelLogic>)((IPropertyModel)predicate).Value;
                foreach (var item in children)
                {
                    item.PropertyChanged += Lc_PropertyChanged;
                    logicItems.Add(item);
                }

                UpdateMasterCheckboxes();
                UpdateAllCheckBox();
            }
        }
        private void LogicCategoryEditorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Unloaded");

            foreach (var item in logicItems)
            {
                item.PropertyChanged -= Lc_PropertyChanged;
            }
        }

        private void Lc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invoke runs the update on the control's UI thread and blocks the raising thread
            // until it finishes, since the checkboxes may only be touched from that thread.
            Dispatcher.Invoke(() =>
            {
                if (e.PropertyName == $"{nameof(DimmerChannelLogic.LogicGA13Association)}" ||
                    e.PropertyName == $"{nameof(DimmerChannelLogic.LogicGA14Association)}" ||
                    e.PropertyName == $"{nameof(DimmerChannelLogic.LogicGA15Association)}" ||
                    e.PropertyName == $"{nameof(DimmerChannelLogic.LogicGA16Association)}")
                {
                    // The checked states are refreshed only while Items is bound to a
                    // DimmerChannelLogic sequence.
                    if (Items.ItemsSource is IEnumerable<DimmerChannelLogic>)
                    {
                        UpdateAllCheckBox();
                    }
                }
                else if (e.PropertyName == $"{nameof(DimmerChannelLogic.IsLogicGA13Enabled)}" ||
                    e.PropertyName == $"{nameof(DimmerChannelLogic.IsLogicGA14Enabled)}" ||
                    e.PropertyName == $"{nameof(DimmerChannelLogic.IsLogicGA15Enabled)}" ||
                    e.PropertyName == $"{nameof(DimmerChannelLogic.IsLogicGA16Enabled)}")
                {
                    UpdateMasterCheckboxes();
                }
            });
        }

        private void UpdateAllCheckBox()
        {
            // All associated gives true, some gives null, and none gives false. For example, with
            // 3 channels and 1 associated the result is null. An empty list gives true.
            AllCheckBox1.IsChecked = logicItems.All(c => c.LogicGA13Association) ? true : logicItems.Any(c => c.LogicGA13Association) ? null : false;
            AllCheckBox2.IsChecked = logicItems.All(c => c.LogicGA14Association) ? true : logicItems.Any(c => c.LogicGA14Association) ? null : false;
            AllCheckBox3.IsChecked = logicItems.All(c => c.LogicGA15Association) ? true : logicItems.Any(c => c.LogicGA15Association) ? null : false;
            AllCheckBox4.IsChecked = logicItems.All(c => c.LogicGA16Association) ? true : logicItems.Any(c => c.LogicGA16Association) ? null : false;
        }

        private void AllCheckBox1_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate box counts as unchecked, so null becomes false for every item.
            var changedValue = AllCheckBox1.IsChecked ?? false;
            // Each assignment raises PropertyChanged, which re-runs UpdateAllCheckBox through
            // Lc_PropertyChanged once per item.
            foreach (var obj in Items.ItemsSource)
            {
                var item = obj as DimmerChannelLogic;
                item.LogicGA13Association = changedValue;
            }
        }
        private void AllCheckBox2_Click(object sender, RoutedEventArgs e)
        {
            var changedValue = AllCheckBox2.IsChecked ?? false;
            foreach (var obj in Items.ItemsSource)
            {
                var item = obj as DimmerChannelLogic;
                item.LogicGA14Association = changedValue;
            }
        }
        private void AllCheckBox3_Click(object sender, RoutedEventArgs e)
        {
            var changedValue = AllCheckBox3.IsChecked ?? false;
            foreach (var obj in Items.ItemsSource)
            {
                var item = obj as DimmerChannelLogic;
                item.LogicGA15Association = changedValue;
            }
        }
        private void AllCheckBox4_Click(object sender, RoutedEventArgs e)
        {
            var changedValue = AllCheckBox4.IsChecked ?? false;
            foreach (var obj in Items.ItemsSource)
            {
                var item = obj as DimmerChannelLogic;
                item.LogicGA16Association = changedValue;
            }
        }

        /// <summary>
        /// A box is enabled only when every channel has that GA enabled; an empty list makes All
        /// return true, which enables all four.
        /// </summary>
        private void UpdateMasterCheckboxes()
        {
            AllCheckBox1.IsEnabled = logicItems.All(c => c.IsLogicGA13Enabled);
            AllCheckBox2.IsEnabled = logicItems.All(c => c.IsLogicGA14Enabled);
            AllCheckBox3.IsEnabled = logicItems.All(c => c.IsLogicGA15Enabled);
            AllCheckBox4.IsEnabled = logicItems.All(c => c.IsLogicGA16Enabled);
        }
    }
}
