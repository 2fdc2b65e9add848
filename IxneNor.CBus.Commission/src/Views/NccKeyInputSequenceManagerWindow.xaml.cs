/*
 * WPF code-behind for a dialog that edits key input sequences through a ReactiveUI view model. On
 * activation it binds the sequence list, the selected sequence's label, trigger group, action
 * selector and item grid, the usage counters, the error text and the dialog result to the view
 * model. Reordering of sequence items, by drag and drop or by the per-row up and down buttons,
 * goes through one helper that runs the view model's move command with a (source, destination)
 * index pair. Item type changes from a row's combo box run a separate command with the row index
 * and the new type.
 */
using GongSolutions.Wpf.DragDrop;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.Services;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for NccKeyInputSequenceManagerWindow.xaml
    /// </summary>
    public partial class NccKeyInputSequenceManagerWindow : BaseReactiveWindow<NccKeyInputSequenceManagerViewModel>, IDropTarget
    {
        private readonly ISchedulerService schedulerService;
        /// <summary>
        /// Matches one or more characters outside 0-9, so IsMatch is true whenever the typed text
        /// contains any non-digit.
        /// </summary>
        private readonly Regex hasNumbers = new Regex("[^0-9]+");
        /// <summary>
        /// Holds the label text as it was when the label box got focus, so the old and new names
        /// can both be passed on when focus leaves.
        /// </summary>
        private string initialSequenceName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="NccKeyInputSequenceManagerWindow"/> class.
        /// </summary>
        public NccKeyInputSequenceManagerWindow()
        {
            this.InitializeComponent();
            this.schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();

            // Bindings are made only while the view is active; each DisposeWith(d) ends its
            // binding when that activation ends.
            this.WhenActivated(this.ViewModelActivated);
        }

        private void ViewModelActivated(CompositeDisposable d)
        {
            this.OneWayBind(this.ViewModel, vm => vm.SequencesCollection, v => v.SequenceListDataGrid.ItemsSource).DisposeWith(d);
            this.Bind(this.ViewModel, vm => vm.SelectedSequence, v => v.SequenceListDataGrid.SelectedItem).DisposeWith(d);
            this.OneWayBind(this.ViewModel, vm => vm.UsedSequencesCountText, v => v.SequencesUsedValueTextBlock.Text).DisposeWith(d);
            this.OneWayBind(this.ViewModel, vm => vm.UsedSequencesCountProgressValue, v => v.SequencesUsedProgressBar.Value).DisposeWith(d);
            this.OneWayBind(this.ViewModel, vm => vm.UsedSequenceItemsCountText, v => v.SequencesStorageUsedValueTextBlock.Text).DisposeWith(d);
            this.OneWayBind(this.ViewModel, vm => vm.UsedSequenceItemsCountProgressValue, v => v.SequencesStorageUsedProgressBar.Value).DisposeWith(d);
            this.BindCommand(this.ViewModel, vm => vm.ClearSelectedSequenceCommand, v => v.ClearSequenceButton).DisposeWith(d);
            this.BindCommand(this.ViewModel, vm => vm.CopySelectedSequenceCommand, v => v.CopySequenceButton).DisposeWith(d);
            this.BindCommand(this.ViewModel, vm => vm.PasteSelectedSequenceCommand, v => v.PasteSequenceButton).DisposeWith(d);

            // These bindings go through SelectedSequence, so they follow whichever sequence is
            // selected in the list bound just above.
            this.Bind(this.ViewModel, vm => vm.SelectedSequence.Label, v => v.SequenceLabelTextBox.Text).DisposeWith(d);
            this.OneWayBind(this.ViewModel, vm => vm.TriggerGroupModelProvider, v => v.TriggerGroupControl.PropertyModelProvider).DisposeWith(d);
            // The group address is bound two-way into the value object of the provider bound on
            // the line before.
            this.Bind(this.ViewModel, vm => vm.SelectedSequence.GroupAddress, v => v.TriggerGroupControl.PropertyModelProvider.PropertyModelValue.SelectedGroupAddress).DisposeWith(d);

            this.OneWayBind(this.ViewModel, vm => vm.ActionSelectorModelProvider, v => v.ActionSelectorControl.PropertyModelProvider).DisposeWith(d);
            this.OneWayBind(this.ViewModel, vm => vm.ActionSelectorIsEnabled, v => v.ActionSelectorControl.IsEnabled).DisposeWith(d);
            this.Bind(this.ViewModel, vm => vm.SelectedSequence.ActionSelectorValue, v => v.ActionSelectorControl.PropertyModelProvider.PropertyModelValue.SelectedLevelAddress).DisposeWith(d);

            this.OneWayBind(this.ViewModel, vm => vm.SelectedSequence.SequenceItemsCollection, v => v.SequenceItemsDataGrid.ItemsSource).DisposeWith(d);

            this.Bind(this.ViewModel, vm => vm.SelectedSequenceItemsSelectAll, v => v.SequenceItemsSelectAllCheckBox.IsChecked).DisposeWith(d);

            this.OneWayBind(this.ViewModel, vm => vm.ActionTypesCollection, v => v.ItemTypeDataGrid.ItemsSource).DisposeWith(d);
            // The grid's selected-items collection is pushed one way into SelectedActionTypes,
            // where the add command can read which action types are chosen.
            this.WhenAnyValue(v => v.ItemTypeDataGrid.SelectedItems)
                .BindTo(this.ViewModel, vm => vm.SelectedActionTypes)
                .DisposeWith(d);
            // A double-click on the type grid runs the same add command as the arrow button below.
            this.BindCommand(this.ViewModel, vm => vm.AddSelectedSequenceItemCommand, v => v.ItemTypeDataGrid, nameof(this.ItemTypeDataGrid.MouseDoubleClick)).DisposeWith(d);

            this.BindCommand(this.ViewModel, vm => vm.AddSelectedSequenceItemCommand, v => v.ArrowAddSequenceItemButton).DisposeWith(d);
            this.BindCommand(this.ViewModel, vm => vm.RemoveMultiSelectedSequenceItemCommand, v => v.ArrowRemoveSequenceItemsButton).DisposeWith(d);
            this.BindCommand(this.ViewModel, vm => vm.RemoveMultiSelectedSequenceItemCommand, v => v.RemoveSequenceItemsButton).DisposeWith(d);

            // A null or empty message hides the error block; Hidden still keeps its layout space.
            this.OneWayBind(this.ViewModel, vm => vm.ErrorMessage, v => v.ErrorMessageTextBlock.Visibility, x => string.IsNullOrEmpty(x) ? Visibility.Hidden : Visibility.Visible).DisposeWith(d);
            this.OneWayBind(this.ViewModel, vm => vm.ErrorMessage, v => v.ErrorMessageRun.Text).DisposeWith(d);

            this.BindCommand(this.ViewModel, vm => vm.OkCommand, v => v.OkButton).DisposeWith(d);

            // Two-way binding of DialogResult lets the view model set the window's dialog result.
            this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(d);

            // On focus, the current label is recorded and the view model is told whether it still
            // equals the default name for this sequence number, compared ordinally and so
            // case-sensitively.
            this.SequenceLabelTextBox.Events().GotFocus.Subscribe(x =>
            {
                var defaultSequenceName = CBusConstants.GetSequenceDefaultName(this.ViewModel.SelectedSequence.Number);
                this.initialSequenceName = this.SequenceLabelTextBox.Text;
                this.ViewModel.IsDefaultSequenceLabelUpdated = this.initialSequenceName.Equals(defaultSequenceName, StringComparison.Ordinal);
            });

            // On leaving the box, the recorded and current text go to the view model together.
            this.SequenceLabelTextBox.Events().LostFocus.Subscribe(
                async x => await this.ViewModel.UpdateActionSelectorNameAsync(this.initialSequenceName, this.SequenceLabelTextBox.Text));
        }

        /// <summary>
        /// The drag shows a move with an insert marker only when both source and target are
        /// sequence items with different indexes; otherwise Effects is left as it was.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            var sourceItem = dropInfo.Data as BaseNccKeyInputSequenceItemVM;
            var targetItem = dropInfo.TargetItem as BaseNccKeyInputSequenceItemVM;

            if (sourceItem != null && targetItem != null && sourceItem.Index != targetItem.Index)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            var sourceItem = dropInfo.Data as BaseNccKeyInputSequenceItemVM;
            var targetItem = dropInfo.TargetItem as BaseNccKeyInputSequenceItemVM;

            // Dropping after the target shifts the destination by one, e.g. an InsertIndex of 3
            // becomes 4.
            var destIndex = dropInfo.InsertPosition switch
            {
                RelativeInsertPosition.AfterTargetItem => dropInfo.InsertIndex + 1,
                _ => dropInfo.InsertIndex,
            };

            // Nothing is moved when the destination equals the source index.
            if (sourceItem != null && targetItem != null && sourceItem.Index != destIndex)
            {
                this.MoveSequenceHelper(sourceItem.Index, destIndex);
            }
        }

        private void MoveSequenceHelper(int sourceIndex, int destIndex)
        {
            // Execute on a ReactiveCommand returns an observable that does nothing until
            // subscribed, hence the empty Subscribe.
            this.ViewModel.MoveSequenceItemCommand.Execute((sourceIndex, destIndex))
                .Subscribe();
        }

        private void MoveUpSequenceItemButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Button button && button.DataContext is BaseNccKeyInputSequenceItemVM vm)
            {
                // Moving up targets Index - 1, e.g. the item at 3 is sent to 2.
                this.MoveSequenceHelper(vm.Index, vm.Index - 1);
                // Marking the press handled stops it from routing on to the grid underneath.
                e.Handled = true;
            }
        }

        private void MoveDownSequenceItemButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Button button && button.DataContext is BaseNccKeyInputSequenceItemVM vm)
            {
                // Moving down targets Index + 2, e.g. the item at 2 is sent to 4, through the same
                // move command as a drop.
                this.MoveSequenceHelper(vm.Index, vm.Index + 2);
                e.Handled = true;
            }
        }

        private void DelayTimeEditStepper_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text that contains any non-digit is rejected, e.g. "7" is let through and "x"
            // is blocked.
            e.Handled = this.hasNumbers.IsMatch(e.Text);
        }

        private void ActionTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acting only when exactly one item was added and one removed limits this to a real
            // change from one type to another; a first selection with nothing removed is ignored.
            if (sender is ComboBox cb && cb.SelectedValue is NccKeyInputSequenceItemType typeSelected &&
                cb.DataContext is BaseNccKeyInputSequenceItemVM vm && e.AddedItems.Count == 1 && e.RemovedItems.Count == 1)
            {
                // The row's index and the chosen type go to the view model's change-type command.
                this.ViewModel.ChangeTypeSequenceItemCommand.Execute((vm.Index, typeSelected))
                    .Subscribe();

                e.Handled = true;
            }
        }
    }
}
