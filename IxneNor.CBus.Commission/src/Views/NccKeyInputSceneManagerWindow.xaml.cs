/*
 * Connects a WPF window to a scene-management view model: an application picker, a tree grid of
 * groups, the scene list and its items, trigger group and action selector editors, storage gauges,
 * error text and a save command. Bindings and subscriptions are set up inside the activation
 * callback, and most are tied to its CompositeDisposable so they end when the view deactivates.
 * The add and edit group commands are built here because they need the owning window to show
 * dialogs, and they are cleared from the view model on deactivation. Mouse handlers in the
 * code-behind flip row check states directly and then ask the view model to recompute the
 * select-all state.
 */
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using IxneNor.CBus.PropertyEditor.Model;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace IxneNor.CBus.Commission.Views
{
    public partial class NccKeyInputSceneManagerWindow : BaseReactiveWindow<CustomSceneManagerViewModel>
    {
        /// <summary>
        /// Root of the group grid; it is not a view-model item itself, and its Children are
        /// replaced by the view model's GroupList through a one-way binding, so the grid shows the
        /// groups beneath it.
        /// </summary>
        protected readonly GridItemModel GroupsRootNode = new GridItemModel();

        /// <summary>
        /// Scene label text captured when the label box gains focus, so that on LostFocus the view
        /// model receives both the old name and the edited name.
        /// </summary>
        private string initialSceneName = string.Empty;

        public NccKeyInputSceneManagerWindow()
        {
            InitializeComponent();

            // The grid only exists after InitializeComponent, so the root item is attached here,
            // once, before any bindings fill its children.
            GroupsDataGrid.RootItem = GroupsRootNode;

            // Bindings are deferred until activation so they can be disposed together when the
            // window deactivates.
            this.WhenActivated(ViewActivated);
        }

        /// <summary>
        /// Runs on each activation; everything added to d is disposed on deactivation, and the
        /// commands created below are rebuilt on the next activation.
        /// </summary>
        public void ViewActivated(CompositeDisposable d)
        {
            #region One-Way Bind: View <- ViewModel

            this.OneWayBind(ViewModel, vm => vm.AvailableApplicationList, v => v.AppSelectorComboBox.ItemsSource)
                .DisposeWith(d);

            #endregion

            #region Two-Way Bind: View <-> ViewModel

            this.Bind(ViewModel, vm => vm.SelectedApplication, v => v.AppSelectorComboBox.SelectedItem).DisposeWith(d);

            #endregion

            #region Two-Way Bind: View <-> GridItem (Group)

            // Setting Children on the fixed root node is how the grid refreshes when the view
            // model publishes a new group list.
            this.OneWayBind(ViewModel, vm => vm.GroupList, v => v.GroupsRootNode.Children)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedGroup, v => v.GroupsDataGrid.SelectedItem)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectAllGroups, v => v.GroupsHeaderCheckBox.IsChecked)
                .DisposeWith(d);

            #endregion

            #region Two-Way Bind: View <-> Scene
            this.OneWayBind(ViewModel, vm => vm.SceneLabelsUpdated, v => v.SceneListView.ItemsSource)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedSceneLabel, v => v.SceneListView.SelectedItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.CopyScene,
                    v => v.SceneListCopySceneButton)
                   .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.PasteScene,
                    v => v.SceneListPasteSceneButton)
                   .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.ClearScene,
                    v => v.SceneListClearSceneButton)
                   .DisposeWith(d);

            // The text and the progress value for each gauge come from the same count and only
            // differ in the helper conversion applied.
            this.OneWayBind(ViewModel, vm => vm.SceneUsed, v => v.ScenesUsedValueTextBlock.Text, value => NccKeyInputWidgetStorageUsedHelper.GetSceneUsedText(value));
            this.OneWayBind(ViewModel, vm => vm.SceneUsed, v => v.SceneUsedProgressBar.Value, value => NccKeyInputWidgetStorageUsedHelper.ConvertToSceneUsedPercentage(value));
            this.OneWayBind(ViewModel, vm => vm.SceneStorageUsed, v => v.StorageUsedValueTextBlock.Text, value => NccKeyInputWidgetStorageUsedHelper.GetItemUsedText(value));
            this.OneWayBind(ViewModel, vm => vm.SceneStorageUsed, v => v.SceneStorageUsedProgressBar.Value, value => NccKeyInputWidgetStorageUsedHelper.ConvertToItemUsedPercentage(value));

            this.OneWayBind(ViewModel, vm => vm.SceneItems, v => v.SceneItemsListView.ItemsSource)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedSceneItem, v => v.SceneItemsListView.SelectedItem)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectAllItems, v => v.SelectAllItemCheckBox.IsChecked)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SyncAllSliders, v => v.SyncAllSlidersCheckBox.IsChecked)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.SyncAllSlidersEnabled, v => v.SyncAllSlidersCheckBox.IsEnabled)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SendLevels, v => v.SendLevelsCheckBox.IsChecked)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanSendLevels, v => v.SendLevelsCheckBox.IsEnabled)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CaptureLevelsCommand, v => v.CaptureLiveLevelsButton)
                .DisposeWith(d);

            // ReactiveUI follows the property chain, so when a different scene label is selected
            // the text box switches to that label's name.
            this.Bind(ViewModel, vm => vm.SelectedSceneLabel.Name, v => v.SceneLabelTextBox.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.AddSceneItem, v => v.AddSceneItemArrowButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.RemoveSceneItem, v => v.RemoveSceneItemArrowButton)
                .DisposeWith(d);

            // The arrow button and this button run the same RemoveSceneItem command.
            this.BindCommand(ViewModel, vm => vm.RemoveSceneItem, v => v.RemoveSceneItemButton)
                .DisposeWith(d);

            #endregion

            #region Two-Way Bind: View <-> Trigger Group / Action selector

            this.OneWayBind(ViewModel, vm => vm.TriggerGroupModelProvider, v => v.TriggerGroupControl.PropertyModelProvider)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ActionSelectorModelProvider, v => v.ActionSelectorControl.PropertyModelProvider)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ActionSelectorIsEnabled, v => v.ActionSelectorControl.IsEnabled)
                .DisposeWith(d);

            // Reaches into the control's model provider so that picking a group in the control
            // writes straight to the selected scene label, and changing the label updates the
            // control.
            this.Bind(ViewModel, vm => vm.SelectedSceneLabel.GroupAddress, v => v.TriggerGroupControl.PropertyModelProvider.PropertyModelValue.SelectedGroupAddress)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedSceneLabel.ActionSelected, v => v.ActionSelectorControl.PropertyModelProvider.PropertyModelValue.SelectedLevelAddress)
                .DisposeWith(d);

            #endregion

            #region Validation

            // Error messages
            this.OneWayBind(
                       ViewModel,
                       vm => vm.ErrorMessage,
                       v => v.ErrorMessageTextBlock.Text)
                   .DisposeWith(d);

            // Hidden rather than Collapsed keeps the text block's space, so the layout does not
            // shift when an error appears or clears.
            this.OneWayBind(
                    ViewModel,
                    vm => vm.ErrorMessage,
                    v => v.ErrorMessageTextBlock.Visibility,
                    s => string.IsNullOrWhiteSpace(s) ? Visibility.Hidden : Visibility.Visible)
                .DisposeWith(d);

            // Save button commands
            this.BindCommand(ViewModel, vm => vm.SaveSceneManagement, v => v.SaveButton)
                   .DisposeWith(d);

            // Null results are skipped; a non-null value is copied to Window.DialogResult, which
            // closes a window shown with ShowDialog.
            this.WhenAnyValue(v => v.ViewModel.DialogResult)
                .WhereNotNull()
                .Subscribe(result => DialogResult = result)
                .DisposeWith(d);

            #endregion

            #region Add New Group

            (INetworkService networkService, IDialogService dialogService, ISchedulerService _) = ViewModel.GroupControlHandlerServices;
            // The scheduler service from the tuple is discarded; the handler only needs the
            // network and dialog services.
            var controlHandler = new ObservableGroupPropertyEditorControlHandler(networkService, dialogService);

            // ??= only builds the command when the view model has none, and the disposable below
            // sets it back to null, so each activation gets a command using this activation's
            // handler.
            ViewModel.AddNewGroupDialog ??= ReactiveCommand.Create<Unit, Unit>(_ =>
            {
                var parentWindow = Window.GetWindow(this);
                // The dialog is owned by the window that contains this view; a null address means
                // no group was created, so only a non-null result is logged.
                var groupAddress = controlHandler.ExecuteShowAddDialog(parentWindow, ViewModel.NetworkAddress, ViewModel.SelectedApplication.Address);

                if (groupAddress is not null)
                {
                    Log.Trace($"{nameof(ViewModel.AddNewGroupDialog)} created {groupAddress.Value}");
                }

                return Unit.Default;
            }).DisposeWith(d);

            // The group address to edit arrives as the command parameter, supplied by the
            // EditGroupButton binding from SelectedGroup.Address.
            ViewModel.EditGroupFromAddressDialog ??= ReactiveCommand.Create<int, Unit>(groupAddressToEdit =>
            {
                var parentWindow = Window.GetWindow(this);
                var groupEdited = controlHandler.ExecuteShowEditDialog(parentWindow, ViewModel.NetworkAddress, ViewModel.SelectedApplication.Address, groupAddressToEdit);
                if (groupEdited)
                {
                    Log.Trace($"{nameof(ViewModel.EditGroupFromAddressDialog)} edited {groupAddressToEdit}");
                }

                return Unit.Default;
            }).DisposeWith(d);

            // On deactivation the handler reference is dropped and both commands are cleared, so
            // that the ??= assignments above build new ones on the next activation.
            Disposable.Create(() =>
            {
                controlHandler = null;

                if (ViewModel is not null)
                {
                    ViewModel.AddNewGroupDialog = null;
                    ViewModel.EditGroupFromAddressDialog = null;
                }
            }).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.AddButtonIsEnabled, v => v.AddGroupButton.IsEnabled)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.AddNewGroupDialog,
                    v => v.AddGroupButton)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.EditButtonIsEnabled, v => v.EditGroupButton.IsEnabled)
                .DisposeWith(d);

            // The third selector supplies the command parameter, read from the selected group when
            // the button is clicked.
            this.BindCommand(ViewModel, vm => vm.EditGroupFromAddressDialog,
                    v => v.EditGroupButton,
                    vm => vm.SelectedGroup.Address)
                .DisposeWith(d);

            #endregion

            #region Misc

            // When TextBox has Focus
            // Remember the current scene name
            SceneLabelTextBox.Events().GotFocus
                .Subscribe(_ =>
                {
                    // The view model is told whether the label still carries its default name,
                    // judged by an exact ordinal match against the default name for the label's
                    // index.
                    var defaultSceneName = CBusConstants.GetSceneDefaultName(ViewModel.SelectedSceneLabel.Index);

                    initialSceneName = SceneLabelTextBox.Text;
                    ViewModel.IsDefaultSceneLableUpdated = initialSceneName.Equals(defaultSceneName, StringComparison.Ordinal);
                });

            // When TextBox Lost Focus
            // Update the action selector name
            SceneLabelTextBox.Events().LostFocus
                .Subscribe(async _ =>
                {
                    // Sends the name from before editing along with the current text, so the view
                    // model can rename the action selector to match.
                    await ViewModel.UpdateActionSelectorNameAsync(initialSceneName, SceneLabelTextBox.Text);
                });

            #endregion
        }

        #region Button Commands

        /// <summary>
        /// Handling the preview event stops the CheckBox from toggling itself, so the row's
        /// IsChecked flips exactly once here before the select-all state is recomputed.
        /// </summary>
        private void SceneItemListCheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is SceneItemRowModel sceneItemRowModel)
            {
                e.Handled = true;
                sceneItemRowModel.IsChecked = !sceneItemRowModel.IsChecked;
                ViewModel.UpdateSceneItemSelectAllState();
            }
        }

        /// <summary>
        /// Same pattern as the scene item checkbox: the event is consumed, the group row's check is
        /// flipped by hand, and the header checkbox state is then recomputed.
        /// </summary>
        private void GroupsCheckBox_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is GridItemModel GridItemModel)
            {
                e.Handled = true;
                GridItemModel.IsChecked = !GridItemModel.IsChecked;
                ViewModel.UpdateGroupsSelectAllState();
            }
        }
        #endregion

        #region DataGrid Selection Handling

        private void GroupsDataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only Ctrl or Ctrl+Shift clicks toggle the check state; a plain or Shift-only click
            // is left to the grid's normal selection.
            if ((Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)) && GroupsDataGrid.SelectedItem is GridItemModel GridItemModel)
            {
                GridItemModel.IsChecked = !GridItemModel.IsChecked;

                if (GridItemModel.IsChecked == false)
                {
                    // Clearing the selection after an uncheck keeps an unchecked row from staying
                    // highlighted as selected.
                    GroupsDataGrid.SelectedItem = null;
                }

                e.Handled = true;
                ViewModel.UpdateGroupsSelectAllState();
            }
        }

        private void GroupsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click adds items only while used storage plus checked groups stays at or
            // below 64: with 60 used, 4 checked gives 64 and is added, while 5 checked gives 65
            // and nothing happens.
            if (sender is ActiproSoftware.Windows.Controls.Grids.TreeListView && e.LeftButton == MouseButtonState.Pressed
                && ViewModel.SceneStorageUsed + ViewModel.GroupsCheckedCount <= 64)
            {
                // A ReactiveCommand's Execute returns an observable that does no work until it is
                // subscribed, so the empty Subscribe is what runs the command.
                ViewModel.AddSceneItem.Execute().Subscribe();
                e.Handled = true;
            }
        }
            #endregion
    }

}
