/*
 * Modal window that shows key assignment tiles for one of four profiles and lets the user step
 * each tile through its widgets. During activation the tile collection is bound one-way and the
 * selected profile index drives which of four radio buttons is checked. The radio buttons' Checked
 * handlers write their zero-based index back to the view model, which closes the loop between the
 * two. The arrow buttons read the tile from their own DataContext and ask the view model to move
 * that tile's widget back or forward.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for NccKeyInputKeyAssignmentOverviewWindow.xaml
    /// </summary>
    public partial class NccKeyInputKeyAssignmentOverviewWindow : BaseReactiveWindow<NccKeyInputKeyAssignmentOverviewViewModel>
    {
        public NccKeyInputKeyAssignmentOverviewWindow()
        {
            InitializeComponent();

            this.WhenActivated(ViewActivated);
        }

        /// <summary>
        /// Each binding or subscription is passed to d, so it is disposed when the window
        /// deactivates.
        /// </summary>
        public void ViewActivated(Action<IDisposable> d)
        {
            d(this.OneWayBind(
                ViewModel,
                vm => vm.KeyAssignmentTiles,
                v => v.TileItemsCollectionContainer.Collection));

            // WhenAnyValue sends the current SelectedProfile at once and then on each change, so
            // the matching radio button is checked as soon as the window activates.
            d(ViewModel.WhenAnyValue(vm => vm.SelectedProfile).Subscribe(i =>
            {
                // Indexes 0 to 3 map to the four profile buttons, for example SelectedProfile 2
                // checks Profile3RadioButton, and any other value falls back to
                // Profile1RadioButton.
                RadioButton activeRadioButton = i switch
                {
                    0 => Profile1RadioButton,
                    1 => Profile2RadioButton,
                    2 => Profile3RadioButton,
                    3 => Profile4RadioButton,
                    _ => Profile1RadioButton
                };

                // Checking a button that was not already checked raises its Checked handler, which
                // writes its index to SelectedProfile, so an out-of-range index that falls back to
                // the first button can become 0.
                activeRadioButton.IsChecked = true;
            }));
        }

        /// <summary>
        /// Each handler writes a fixed zero-based index, 0 for Profile1 up to 3 for Profile4,
        /// matching the switch above.
        /// </summary>
        private void Profile1RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedProfile = 0;
        }
        private void Profile2RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedProfile = 1;
        }
        private void Profile3RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedProfile = 2;
        }
        private void Profile4RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedProfile = 3;
        }

        private void ArrowPreviousWidgetButton_Click(object sender, RoutedEventArgs e)
        {
            var uielement = sender as FrameworkElement;
            var data = uielement.DataContext;
            // The clicked button's DataContext is taken as the tile, and a click whose context is
            // not a key assignment tile view model is ignored.
            if (data is not BaseKeyAssignmentOverviewTileViewModel keyAssignment)
                return;

            // The tile's key index and current widget index let the view model find which tile to
            // step back to its previous widget.
            ViewModel.SelectPreviousWidget(keyAssignment.KeyIndex, keyAssignment.WidgetIndex);
        }

        private void ArrowNextWidgetButton_Click(object sender, RoutedEventArgs e)
        {
            var uielement = sender as FrameworkElement;
            var data = uielement.DataContext;
            if (data is not BaseKeyAssignmentOverviewTileViewModel keyAssignment)
                return;

            // This matches the previous arrow but asks the view model for the next widget of the
            // same tile.
            ViewModel.SelectNextWidget(keyAssignment.KeyIndex, keyAssignment.WidgetIndex);
        }
    }
}
