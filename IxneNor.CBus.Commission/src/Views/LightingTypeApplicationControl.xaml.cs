/*
 * Code-behind for a WPF ReactiveUI view that shows two editable data grids, groups and levels,
 * each with an add-multiple popup. When the view activates, it binds view model properties and
 * commands to the controls. It also stores each command's CanExecute value in a bool field so the
 * synchronous key handlers can read it. Keyboard input (Escape, Delete, Tab, Enter, Ctrl+C/V) and
 * mouse-ups are turned into view model commands. Saves of the row being added go through
 * SaveNewGroup/SaveNewLevel, which hold a per-grid flag until the command returns. Sort menu items
 * and column header clicks map to item indexes 0–3 and apply SortDescriptions to the grid. An
 * interaction handler opens modal windows for paste conflicts and group or level editing, and
 * returns their results.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using System.Diagnostics;
using System.Windows;
using DataHelper = IxneNor.CBus.Core.DataHelper;
using System.Diagnostics.CodeAnalysis;
namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for LightingTypeApplicationControl.xaml
    /// </summary>
    public partial class LightingTypeApplicationControl
    {
        /// <summary>
        /// These six fields hold the latest CanExecute value of the matching view model command,
        /// taken from the subscriptions in ViewActivated. Key handlers read them synchronously.
        /// Until the first value arrives they are false, so Delete, Ctrl+C and Tab-to-add do
        /// nothing.
        /// </summary>
        private bool canentergroupaddmode;
        private bool canenterleveladdmode;
        private bool candeletegroups;
        private bool candeletelevels;
        private bool cancopygroups;
        private bool cancopylevels;
        /// <summary>
        /// Both flags are checked and set under lock(this) in SaveNewGroup/SaveNewLevel, and
        /// cleared when the matching view model command produces a result or fails. One Enter press can
        /// reach the grid's PreviewKeyDown and the cell's KeyDown, and a mouse-up can arrive too,
        /// but only one save runs until the first one returns.
        /// </summary>
        private volatile bool savinggroup = false;
        private volatile bool savinglevel = false;

        /// <summary>
        /// Grid and mouse handlers are attached once here with +=, outside the activation
        /// disposables. Everything that needs ViewModel waits for WhenActivated, which passes each
        /// registration to ViewActivated for disposal on deactivation.
        /// </summary>
        public LightingTypeApplicationControl()
        {
            InitializeComponent();

            GroupsDataGrid.SelectedCellsChanged += GroupsDataGrid_SelectedCellsChanged;
            GroupsDataGrid.LoadingRow += GroupsDataGrid_LoadingRow;
            GroupsDataGrid.PreviewKeyDown += GroupsDataGrid_PreviewKeyDown;
            MouseUp += LightingApplicationControl_MouseUp;
            LevelsDataGrid.SelectedCellsChanged += LevelsDataGrid_SelectedCellsChanged;
            LevelsDataGrid.LoadingRow += LevelsDataGrid_LoadingRow;
            LevelsDataGrid.PreviewKeyDown += LevelsDataGrid_PreviewKeyDown;

            this.WhenActivated(disposable => ViewActivated(disposable));
        }

        /// <summary>
        /// Every binding and subscription passed to d is disposed when the view deactivates.
        /// LoadBindingTexts runs first, so the text properties already hold values when the one-way
        /// bindings below read them for the first time.
        /// </summary>
        private void ViewActivated(Action<IDisposable> d)
        {
            ViewModel.LoadBindingTexts();

            d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.WorkspaceTitle.Text));
            d(this.OneWayBind(ViewModel, vm => vm.GroupTitle, v => v.GroupTitleTextBlock.Text));
            d(this.OneWayBind(ViewModel, vm => vm.Groups, v => v.GroupsDataGrid.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.LevelTitle, v => v.LevelTitleTextBlock.Text));
            d(this.OneWayBind(ViewModel, vm => vm.Levels, v => v.LevelsDataGrid.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.CurrentLevelColumnHeaderText, v => v.CurrentLevelColumn.Header));
            d(this.OneWayBind(ViewModel, vm => vm.LevelAddressColumnHeaderText, v => v.LevelAddressColumn.Header));
            d(this.OneWayBind(ViewModel, vm => vm.LevelSetLevelColumnHeaderText, v => v.LevelSetLevelColumn.Header));
            d(this.OneWayBind(ViewModel, vm => vm.CheckableGroups.CheckAllState, v => v.SelectAllGroupsCheckBox.IsChecked));
            d(this.OneWayBind(ViewModel, vm => vm.IsGroupSelectionEnabled, v => v.SelectAllGroupsCheckBox.IsEnabled));
            d(this.OneWayBind(ViewModel, vm => vm.CheckableLevels.CheckAllState, v => v.SelectAllLevelsCheckBox.IsChecked));
            d(this.OneWayBind(ViewModel, vm => vm.GroupSortParameters.SortItems, v => v.GroupSortMenuItem.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.LevelSortParameters.SortItems, v => v.LevelsSortMenuItem.ItemsSource));

            // GroupMenu follows IsAddMultiplePopupClosed, fed by the throttled helper below. That
            // value turns true only after both popups have reported closed for 0.4 seconds, and it
            // starts as false.
            d(this.OneWayBind(ViewModel, vm => vm.IsAddMultiplePopupClosed, v => v.GroupMenu.IsEnabled));
            d(this.OneWayBind(ViewModel, vm => vm.CanEnableAddMultipleLevels, v => v.LevelMenu.IsEnabled));
            d(this.OneWayBind(ViewModel, vm => vm.IsLevelSelectionEnabled, v => v.SelectAllLevelsCheckBox.IsEnabled));
            // The converter inverts the flag: while a new level row is being edited
            // (IsLevelEditing true), the whole groups grid is disabled.
            d(this.OneWayBind(ViewModel, vm => vm.IsLevelEditing, v => v.GroupsDataGrid.IsEnabled, editing => !editing));
            d(this.OneWayBind(ViewModel, vm => vm.AddMultipleGroupsAvailableAddress, v => v.AddGroupsStartAddressComboBox.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.AddMultipleLevelsAvailableAddress, v => v.AddLevelsStartAddressComboBox.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.AddMultipleGroupsCount, v => v.AddGroupsCountStepper.Value));
            d(this.Bind(ViewModel, vm => vm.AddMultipleGroupsAvailableCount, v => v.AddGroupsCountStepper.Maximum));
            // The filtered SelectionChanged stream is the view-to-view-model trigger for the start
            // address. Events that only remove a selection, leaving SelectedValue empty, therefore
            // never write a null back into AddMultipleGroupsStartAddress.
            var addGroupAddressSelectionChanged = AddGroupsStartAddressComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0);
            d(this.Bind(ViewModel, vm => vm.AddMultipleGroupsStartAddress, v => v.AddGroupsStartAddressComboBox.SelectedValue, addGroupAddressSelectionChanged));
            d(this.Bind(ViewModel, vm => vm.AddMultipleGroupsName, v => v.AddGroupsNameTextBox.Text));
            d(this.Bind(ViewModel, vm => vm.AddMultipleGroupsCommandText, v => v.AddMultipleGroupsButton.Content));
            d(this.Bind(ViewModel, vm => vm.AddMultipleGroupsPreviewName, v => v.PreviewGroupText.Text));
            d(this.Bind(ViewModel, vm => vm.AddMultipleGroupsPreviewName, v => v.PreviewGroupText.ToolTip));

            d(this.Bind(ViewModel, vm => vm.AddMultipleLevelsCount, v => v.AddLevelsCountStepper.Value));
            d(this.Bind(ViewModel, vm => vm.AddMultipleLevelsAvailableCount, v => v.AddLevelsCountStepper.Maximum));
            // Same filter as the groups combo box: only selections that add an item push
            // SelectedValue into AddMultipleLevelsStartAddress.
            var addLevelAddressSelectionChanged = AddLevelsStartAddressComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0);
            d(this.Bind(ViewModel, vm => vm.AddMultipleLevelsStartAddress, v => v.AddLevelsStartAddressComboBox.SelectedValue, addLevelAddressSelectionChanged));
            d(this.Bind(ViewModel, vm => vm.AddMultipleLevelsName, v => v.AddLevelsNameTextBox.Text));
            d(this.Bind(ViewModel, vm => vm.AddMultipleLevelsCommandText, v => v.AddMultipleLevelsButton.Content));
            d(this.Bind(ViewModel, vm => vm.AddMultipleLevelsPreviewName, v => v.PreviewLevelText.Text));
            d(this.Bind(ViewModel, vm => vm.AddMultipleLevelsPreviewName, v => v.PreviewLevelText.ToolTip));

            // Popup closed helper - being that the popup can take a while to close throttle it to wait out until actually closed.
            ViewModel!.isaddmultiplepopupclosedhelper = this
                .WhenAnyValue(x => x.AddMultipleLevelsPopup.IsOpen, x => x.AddMultipleGroupsPopup.IsOpen).Select(x => x.Item1 || x.Item2)
                .Select(x => !x)
                .Throttle(TimeSpan.FromSeconds(0.4), ViewModel.SchedulerService.Dispatcher)
                .ToProperty(ViewModel, x => x.IsAddMultiplePopupClosed, initialValue: false);

            // WhenAnyValue emits the current Refresh command at once, so Refresh runs on every
            // activation. It runs again whenever the view model swaps in a different command
            // object. SelectMany executes each one in turn.
            d(this.WhenAnyValue(x => x.ViewModel.Refresh).SelectMany(command => command.Execute()).Subscribe());

            // Some commands are bound to both a main-menu item and a context-menu item, so both
            // items share one command and one CanExecute state.
            d(this.BindCommand(ViewModel, vm => vm.EnterGroupAddMode, v => v.AddGroupMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.DeleteGroups, v => v.DeleteGroupMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.DeleteGroups, v => v.DeleteGroupsContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.CopyGroupsCommand, v => v.CopyGroupsMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.CopyGroupsCommand, v => v.CopyGroupsContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteGroupsCommand, v => v.PasteGroupsMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteGroupsCommand, v => v.PasteGroupsContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteExcelGroupsCommand, v => v.PasteGroupsFromExcelMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.SaveMultipleGroups, v => v.AddMultipleGroupsButton));

            d(this.BindCommand(ViewModel, vm => vm.EnterLevelAddMode, v => v.AddLevelMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.DeleteLevels, v => v.DeleteLevelMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.DeleteLevels, v => v.DeleteLevelsContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.CopyLevelsCommand, v => v.CopyLevelsMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.CopyLevelsCommand, v => v.CopyLevelsContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteLevelsCommand, v => v.PasteLevelsMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteLevelsCommand, v => v.PasteLevelsContextMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.PasteExcelLevelsCommand, v => v.PasteLevelsFromExcelMenuItem));
            d(this.BindCommand(ViewModel, vm => vm.SaveMultipleLevels, v => v.AddMultipleLevelsButton));

            // Cached CanExecute values for the key handlers; see the field comment above.
            d(this.WhenAnyObservable(x => x.ViewModel.DeleteGroups.CanExecute).Subscribe(val => candeletegroups = val));
            d(this.WhenAnyObservable(x => x.ViewModel.DeleteLevels.CanExecute).Subscribe(val => candeletelevels = val));
            d(this.WhenAnyObservable(x => x.ViewModel.CopyGroupsCommand.CanExecute).Subscribe(val => cancopygroups = val));
            d(this.WhenAnyObservable(x => x.ViewModel.CopyLevelsCommand.CanExecute).Subscribe(val => cancopylevels = val));
            d(this.WhenAnyObservable(x => x.ViewModel.EnterGroupAddMode.CanExecute).Subscribe(x => canentergroupaddmode = x));
            d(this.WhenAnyObservable(x => x.ViewModel.EnterLevelAddMode.CanExecute).Subscribe(x => canenterleveladdmode = x));
            // A ReactiveCommand's observable yields only results, while exceptions go to
            // ThrownExceptions. A result clears the flag here. A failure clears it through the
            // error callback in SaveNewGroup's own Execute subscription.
            d(this.WhenAnyObservable(x => x.ViewModel.SaveNewGroup).Subscribe(_ => savinggroup = false));
            d(this.WhenAnyObservable(x => x.ViewModel.SaveNewLevel).Subscribe(_ => savinglevel = false));

            // Checked and Unchecked both go to one handler that pushes the box's new state to
            // every row. A change to CheckAllState coming from the view model also raises these
            // events, and the handler then re-applies that same state.
            d(SelectAllLevelsCheckBox.Events().Checked.Subscribe(e => OnSelectAllLevelsClicked(e)));
            d(SelectAllLevelsCheckBox.Events().Unchecked.Subscribe(e => OnSelectAllLevelsClicked(e)));
            d(SelectAllGroupsCheckBox.Events().Checked.Subscribe(e => OnSelectAllGroupsClicked(e)));
            d(SelectAllGroupsCheckBox.Events().Unchecked.Subscribe(e => OnSelectAllGroupsClicked(e)));

            // Both steppers drop typed text that fails the numeric check in HandleStepperCounter.
            d(AddLevelsCountStepper.Events().PreviewTextInput.Subscribe(e => HandleStepperCounter(e)));
            d(AddGroupsCountStepper.Events().PreviewTextInput.Subscribe(e => HandleStepperCounter(e)));

            // This runs on KeyUp, so Keyboard.Modifiers is read at release time: Ctrl must still
            // be down when C is released. The key is marked handled even when copying isn't
            // allowed.
            d(GroupsDataGrid.Events().KeyUp
                .Where(x => x.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                .Subscribe(e =>
                {
                    if (cancopygroups)
                    {
                        ViewModel.CopyGroupsCommand.Execute().Subscribe();
                    }
                    e.Handled = true;
                }));
            d(GroupsDataGrid.Events().KeyUp
                .Where(x => x.Key == Key.V && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                .Subscribe(e =>
                {
                    // Paste is skipped while a cell is in edit mode, so grid rows are not pasted
                    // while a cell editor is active.
                    if (!ViewModel.IsControlInEditMode)
                        ViewModel.PasteGroupsCommand.Execute().Subscribe();
                    e.Handled = true;
                }));
            // A left-button release whose original source is the grid's ScrollViewer means a click
            // on empty grid space. It unchecks all rows, clears every kind of selection and puts
            // focus on the grid. During a group or level edit the event is left unhandled so it
            // keeps routing.
            d(GroupsDataGrid.Events().PreviewMouseLeftButtonUp
                .Where(e => e.OriginalSource is ScrollViewer)
                .Subscribe(
                    e =>
                    {
                        ViewModel.CheckableGroups.SetCheckState(false);
                        GroupsDataGrid.ClearSelectedItems();
                        GroupsDataGrid.UnselectAll();
                        GroupsDataGrid.UnselectAllCells();
                        GroupsDataGrid.Focus();
                        if (!ViewModel.IsGroupEditing && !ViewModel.IsLevelEditing)
                        {
                            e.Handled = true;
                        }
                    }));

            // Level-grid twin of the group Ctrl+C handler, gated by cancopylevels.
            d(LevelsDataGrid.Events().KeyUp
                .Where(x => x.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                .Subscribe(e =>
                {
                    if (cancopylevels)
                    {
                        ViewModel.CopyLevelsCommand.Execute().Subscribe();
                    }
                    e.Handled = true;
                }));
            d(LevelsDataGrid.Events().KeyUp
                .Where(x => x.Key == Key.V && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                .Subscribe(e =>
                {
                    if (!ViewModel.IsControlInEditMode)
                        ViewModel.PasteLevelsCommand.Execute().Subscribe();
                    e.Handled = true;
                }));
            // Level-grid twin of the empty-space click handler: unchecks all levels and clears the
            // selection.
            d(LevelsDataGrid.Events().PreviewMouseLeftButtonUp
                .Where(e => e.OriginalSource is ScrollViewer)
                .Subscribe(
                    e =>
                    {
                        ViewModel.CheckableLevels.SetCheckState(false);
                        LevelsDataGrid.ClearSelectedItems();
                        LevelsDataGrid.UnselectAll();
                        LevelsDataGrid.UnselectAllCells();
                        LevelsDataGrid.Focus();
                        if (!ViewModel.IsGroupEditing && !ViewModel.IsLevelEditing)
                        {
                            e.Handled = true;
                        }
                    }));

            // SelectMany merges the EnterGroupAddMode results of every view model instance. After
            // each one, the grid's inner ScrollViewer scrolls to the bottom. If no ScrollViewer is
            // found, nothing scrolls.
            d(this.WhenAnyValue(v => v.ViewModel).SelectMany(c => c.EnterGroupAddMode).Subscribe(c =>
            {
                var scrollViewer = GroupsDataGrid.FindChild<ScrollViewer>();
                scrollViewer?.ScrollToBottom();
            }));

            // After entering level add mode, the grid scrolls to the row object the view model
            // exposes as CurrentNewLevelRowModel.
            d(this.WhenAnyValue(v => v.ViewModel).SelectMany(c => c.EnterLevelAddMode).Subscribe(_ => LevelsDataGrid.ScrollIntoView(ViewModel.CurrentNewLevelRowModel)));

            // The handler registration is disposed with the activation, so secondary-window
            // requests are handled only while this view is active.
            d(Interactions.DisplaySecondaryWindow.RegisterHandler(interaction => HandleDisplaySecondaryWindow(interaction)));
        }

        /// <summary>
        /// For each active edit, this walks up the visual tree from the element under the mouse to
        /// the control itself. Finding a DataGridRow whose item is the new-row model means the
        /// click landed inside the row being added, so nothing is saved. Any other click commits
        /// with addanother false. Example: a click on an existing group's cell reaches a row whose
        /// item is not NewGroupRowModel, the walk continues up to sender, and SaveNewGroup(false)
        /// runs. If DirectlyOver is not a DependencyObject, the walk is skipped and the save runs.
        /// </summary>
        private void LightingApplicationControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel!.IsGroupEditing)
            {
                var dependOb = Mouse.DirectlyOver as DependencyObject;
                var save = true;
                while (dependOb != null && dependOb != sender)
                {
                    if (dependOb is DataGridRow dataGridRow)
                    {
                        if (dataGridRow.Item is NewGroupRowModel)
                        {
                            save = false;
                            break;
                        }
                    }
                    dependOb = VisualTreeHelper.GetParent(dependOb);
                }
                if (save)
                {
                    SaveNewGroup(false);
                }
            }
            if (ViewModel!.IsLevelEditing)
            {
                var dependOb = Mouse.DirectlyOver as DependencyObject;
                var save = true;
                while (dependOb != null && dependOb != sender)
                {
                    if (dependOb is DataGridRow dataGridRow)
                    {
                        if (dataGridRow.Item is NewLevelRowModel)
                        {
                            save = false;
                            break;
                        }
                    }
                    dependOb = VisualTreeHelper.GetParent(dependOb);
                }
                if (save)
                {
                    SaveNewLevel(false);
                }
            }
        }

        /// <summary>
        /// LoadingRow fires for every row container the grid prepares. A Loaded handler is attached
        /// only when that container holds the new-group row.
        /// </summary>
        private void GroupsDataGrid_LoadingRow(object? sender, DataGridRowEventArgs e)
        {
            if (e.Row.Item is NewGroupRowModel)
                e.Row.Loaded += GroupsDataGrid_Row_Loaded;
        }

        /// <summary>
        /// The handler detaches itself first, so a container loaded again later won't reopen the
        /// drop-down. In group edit mode it opens the address column's ComboBox, so the user starts
        /// on the address.
        /// </summary>
        private void GroupsDataGrid_Row_Loaded(object? sender, RoutedEventArgs e)
        {
            if (sender is not DataGridRow thisrow || thisrow is null)
                return;

            thisrow.Loaded -= GroupsDataGrid_Row_Loaded;
            if (thisrow.Item is NewGroupRowModel && ViewModel!.IsGroupEditing)
            {
                if (thisrow is not null)
                {
                    var cell = GroupAddressColumn.GetCellContent(thisrow.Item);
                    var cBox = cell.FindChild<ComboBox>();
                    if (cBox is not null)
                    {
                        cBox.IsDropDownOpen = true;
                    }
                }
            }
        }
        /// <summary>
        /// While adding a group, selecting a cell of the new row focuses that cell's TextBox;
        /// existing rows are skipped. With selection enabled, selecting any non-checkbox cell of an
        /// existing row makes that row the only checked one. Example: clicking B's name among rows
        /// A, B and C leaves A false, B true and C false. Checkbox-column cells leave the checks
        /// alone, so several rows can stay checked.
        /// </summary>
        private void GroupsDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (ViewModel!.IsGroupEditing)
            {
                foreach (var item in e.AddedCells)
                {
                    if (item.Item is GroupRowModel)
                        continue;

                    if (item.Item is NewGroupRowModel)
                    {
                        var cell = item.Column.GetCellContent(item.Item);
                        var txtBox = cell.FindChild<TextBox>();
                        txtBox?.Focus();
                    }
                }
            }
            if (ViewModel!.IsGroupSelectionEnabled)
            {
                foreach (var item in e.AddedCells)
                {
                    if (item.Column != GroupCheckboxColumn)
                    {
                        if (item.Item is GroupRowModel row)
                        {
                            foreach (var itm in ViewModel!.Groups)
                            {
                                itm.IsChecked = itm == row;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PreviewKeyDown tunnels, so these keys are seen before the cell editors get them. Escape
        /// is always consumed. Delete is consumed only when deletion is allowed; otherwise it
        /// reaches the grid or editor. Enter is never marked handled here, so the cell's KeyDown
        /// may save again, and the saving flag keeps that to one run.
        /// </summary>
        private void GroupsDataGrid_PreviewKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ViewModel?.CancelGroupAddMode?.Execute().Subscribe();
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                if (candeletegroups)
                {
                    ViewModel?.DeleteGroups?.Execute().Subscribe();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Tab)
            {
                HandleGroupsDataGridTab(e);
            }
            else if (e.Key == Key.Enter)
            {
                // With a ComboBoxItem focused, Enter is left to the open drop-down to pick an item
                // instead of saving the row.
                if (Keyboard.FocusedElement is ComboBoxItem)
                    return;

                if (ViewModel?.IsGroupEditing ?? false)
                {
                    SaveNewGroup(true);
                }
            }
        }

        /// <summary>
        /// A Tab counts as "last" when the first selected cell sits on the grid's last item and in
        /// the last or second-to-last column by DisplayIndex. Example: with 4 columns, DisplayIndex
        /// 2 or 3 on the last row qualifies. In the new row it saves and asks for another; on an
        /// existing last row it enters add mode if allowed. With no cell selected, Column is null
        /// and Tab goes to the grid.
        /// </summary>
        private void HandleGroupsDataGridTab(KeyEventArgs e)
        {
            // Shift+Tab is left to the grid
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                return;

            var selectedCells = GroupsDataGrid.SelectedCells;
            var dataGridItemContainer = GroupsDataGrid.ItemContainerGenerator;
            var selectedCell = selectedCells.FirstOrDefault();
            var lastItem = dataGridItemContainer.Items.Cast<object>().LastOrDefault() == selectedCell.Item;
            var column = selectedCell.Column;
            if (column != null)
            {
                var backwardsTabIsOn = column.DisplayIndex == GroupsDataGrid.Columns.Count - 1;
                var fowardsTabIsOn = column.DisplayIndex == GroupsDataGrid.Columns.Count - 2;
                var lastElementTab = lastItem && (backwardsTabIsOn || fowardsTabIsOn);
                if (lastElementTab)
                {
                    if (selectedCell.Item is NewGroupRowModel)
                    {
                        SaveNewGroup(true);
                        e.Handled = true;
                        return;
                    }

                    if (canentergroupaddmode)
                    {
                        ViewModel?.EnterGroupAddMode?.Execute().Subscribe();
                    }
                    e.Handled = true;
                }
            }
        }

        // datagrid submit only happens when we save the row or it
        // when it loses focus (clicked outside of the datagrid)
        private void SaveNewGroup(bool addanother)
        {
            // The lock makes the check and the set of savinggroup one step. Execute's results are
            // ignored. Only its error callback clears the flag here, and ObserveOnDispatcher runs
            // that callback on the dispatcher. addanother is true from Enter and Tab, and false
            // from a mouse-up outside the row.
            lock (this)
            {
                if (!savinggroup && ViewModel != null)
                {
                    savinggroup = true;
                    ViewModel?.SaveNewGroup?.Execute(addanother).ObserveOnDispatcher().Subscribe(_ => { }, _ => savinggroup = false);
                }
            }
        }
        private void OnSelectAllGroupsClicked(RoutedEventArgs e)
        {
            // Only Checked and Unchecked are subscribed, so IsChecked is true or false here, never
            // the indeterminate null, and the cast holds. The new state is applied to every group
            // row.
            ViewModel?.CheckableGroups.SetCheckState((bool)((CheckBox)e.Source).IsChecked!);
            e.Handled = true;
        }

        private void OnSelectAllLevelsClicked(RoutedEventArgs e)
        {
            // Same as the group handler: IsChecked is non-null under Checked and Unchecked, and
            // the state is pushed to all level rows.
            ViewModel?.CheckableLevels.SetCheckState((bool)((CheckBox)e.Source).IsChecked!);
            e.Handled = true;
        }

        public void RowCancelClicked(object sender, MouseButtonEventArgs a)
        {
            // Public event handler that leaves group add mode through the view model's cancel
            // command, discarding the new row.
            ViewModel!.CancelGroupAddMode!.Execute().Subscribe();
        }

        private void AddGroupMenuItem_DropDownClick(object sender, RoutedEventArgs e)
        {
            // Opening the popup also feeds the throttled closed-helper, which disables GroupMenu
            // until both popups have been closed for 0.4 seconds.
            AddMultipleGroupsPopup.IsOpen = true;
            e.Handled = true;
        }

        private void AddLevelsMenuItem_DropDownClick(object sender, RoutedEventArgs e)
        {
            // Marked handled so the drop-down click stops routing here after opening the levels
            // popup.
            AddMultipleLevelsPopup.IsOpen = true;
            e.Handled = true;
        }

        public void LevelRowCancelClicked(object sender, MouseButtonEventArgs a)
        {
            // Public event handler that leaves level add mode through the view model's cancel
            // command.
            ViewModel!.CancelLevelAddMode!.Execute().Subscribe();
        }

        private void LevelsDataGrid_LoadingRow(object? sender, DataGridRowEventArgs e)
        {
            // Same as the group version: only the new-level row's container gets a one-shot Loaded
            // handler.
            if (e.Row.Item is NewLevelRowModel)
                e.Row.Loaded += LevelsDataGrid_Row_Loaded;
        }

        private void LevelsDataGrid_Row_Loaded(object? sender, RoutedEventArgs e)
        {
            if (sender is not DataGridRow thisrow || thisrow is null)
                return;

            // Detaches first, then opens the level address ComboBox's drop-down if level editing
            // is still active.
            thisrow.Loaded -= LevelsDataGrid_Row_Loaded;
            if (thisrow.Item is NewLevelRowModel && ViewModel!.IsLevelEditing)
            {
                {
                    if (thisrow is not null)
                    {
                        var cell = LevelAddressColumn.GetCellContent(thisrow.Item);
                        var cBox = cell.FindChild<ComboBox>();
                        if (cBox is not null)
                        {
                            cBox.IsDropDownOpen = true;
                        }
                    }
                }
            }
        }

        private void LevelsDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Level version of the group logic: focus the new row's TextBox in edit mode, and make
            // a clicked existing row the only checked one.
            if (ViewModel!.IsLevelEditing)
            {
                foreach (var item in e.AddedCells)
                {
                    if (item.Item is LevelRowModel)
                        continue;

                    if (item.Item is NewLevelRowModel)
                    {
                        var cell = item.Column.GetCellContent(item.Item);
                        var txtBox = cell.FindChild<TextBox>();
                        txtBox?.Focus();
                    }
                }
            }
            if (ViewModel!.IsLevelSelectionEnabled)
            {
                foreach (var item in e.AddedCells)
                {
                    if (item.Column != LevelsCheckBoxColumn)
                    {
                        if (item.Item is LevelRowModel row)
                        {
                            foreach (var itm in ViewModel!.Levels)
                            {
                                itm.IsChecked = itm == row;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same key routing as the groups grid, using the level commands and the candeletelevels
        /// and canenterleveladdmode caches.
        /// </summary>
        private void LevelsDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ViewModel?.CancelLevelAddMode?.Execute().Subscribe();
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                if (candeletelevels)
                {
                    ViewModel?.DeleteLevels?.Execute().Subscribe();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Tab)
            {
                HandleLevelsDataGridTab(e);
            }
            else if (e.Key == Key.Enter)
            {
                if (Keyboard.FocusedElement is ComboBoxItem)
                    return;

                if (ViewModel?.IsLevelEditing ?? false)
                {
                    // Logs the thread id and name so Enter-triggered level saves can be matched to
                    // the thread that raised them.
                    Trace.WriteLine($"SaveNewLevel trigger by enter press {Environment.CurrentManagedThreadId} '{Thread.CurrentThread.Name}'");
                    SaveNewLevel(true);
                }
            }
        }

        private void HandleLevelsDataGridTab(KeyEventArgs e)
        {
            // Shift+Tab is left to the grid
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                return;

            // Same last-row, last-two-columns rule as the group Tab handler, applied to
            // LevelsDataGrid.
            var selectedCells = LevelsDataGrid.SelectedCells;
            var dataGridItemContainer = LevelsDataGrid.ItemContainerGenerator;
            var selectedCell = selectedCells.FirstOrDefault();
            var lastItem = dataGridItemContainer.Items.Cast<object>().LastOrDefault() == selectedCell.Item;
            var column = selectedCell.Column;
            if (column != null)
            {
                var backwardsTabIsOn = column.DisplayIndex == LevelsDataGrid.Columns.Count - 1;
                var fowardsTabIsOn = column.DisplayIndex == LevelsDataGrid.Columns.Count - 2;
                var lastElementTab = lastItem && (backwardsTabIsOn || fowardsTabIsOn);
                if (lastElementTab)
                {
                    if (selectedCell.Item is NewLevelRowModel)
                    {
                        SaveNewLevel(true);
                        e.Handled = true;
                        return;
                    }

                    if (canenterleveladdmode)
                    {
                        ViewModel?.EnterLevelAddMode?.Execute().Subscribe();
                    }
                    e.Handled = true;
                }
            }
        }

        // datagrid submit only happens when we save the row or it
        // when it loses focus (clicked outside of the datagrid)
        private void SaveNewLevel(bool addanother)
        {
            lock (this)
            {
                // Same guarded start as SaveNewGroup. savinglevel is cleared by the SaveNewLevel
                // result subscription in ViewActivated or by the error callback here.
                if (!savinglevel && ViewModel != null)
                {
                    savinglevel = true;
                    ViewModel?.SaveNewLevel?.Execute(addanother).ObserveOnDispatcher().Subscribe(_ => { }, _ => savinglevel = false);
                }
            }
        }

        /// <summary>
        /// Bubbling KeyDown from a group cell. It can fire for the same Enter that PreviewKeyDown
        /// saw, and savinggroup lets only one save start.
        /// </summary>
        private void GroupsDataGridCell_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (ViewModel?.IsGroupEditing ?? false)
                {
                    SaveNewGroup(true);
                }
            }
        }

        /// <summary>
        /// Level-cell Enter handler; savinglevel absorbs a second call from the same key press.
        /// </summary>
        private void LevelsDataGridCell_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (ViewModel?.IsLevelEditing ?? false)
                {
                    SaveNewLevel(true);
                }
            }
        }

        /// <summary>
        /// Selecting all text on focus means typing replaces the cell's whole value.
        /// </summary>
        private void TextGotFocus(object? sender, RoutedEventArgs e)
        {
            (sender as TextBox)!.SelectAll();
        }

        private void GroupSortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // IndexOf returns -1 when the clicked item's DataContext isn't in the menu, and that
            // falls to default, so nothing happens. Items 0 and 1 sort column 1 ascending and
            // descending; items 2 and 3 do the same for column 2.
            var itemindex = GroupSortMenuItem.Items.IndexOf((((MenuItem)e.OriginalSource).DataContext as SortContainer<BaseGroupRowModel>)!)!;
            switch (itemindex)
            {
                case 0:
                    UpdateDatagridColumnSort(1, ListSortDirection.Ascending, GroupsDataGrid);
                    break;
                case 1:
                    UpdateDatagridColumnSort(1, ListSortDirection.Descending, GroupsDataGrid);
                    break;
                case 2:
                    UpdateDatagridColumnSort(2, ListSortDirection.Ascending, GroupsDataGrid);
                    break;
                case 3:
                    UpdateDatagridColumnSort(2, ListSortDirection.Descending, GroupsDataGrid);
                    break;
                default:
                    break;
            };
        }

        private void UpdateDatagridColumnSort(int columnNumber, ListSortDirection sortDirection, DataGrid dataGrid)
        {
            // Only columns 1 and 2 are accepted. Both arrows and all existing sort descriptions
            // are cleared first, so only one sort applies at a time. Example: (2, Descending)
            // sorts by column 2's SortMemberPath descending and shows the arrow on column 2 only.
            if (dataGrid.Columns.Count > columnNumber && (columnNumber == 1 || columnNumber == 2))
            {
                dataGrid.Columns[1].SortDirection = null;
                dataGrid.Columns[2].SortDirection = null;
                var column = dataGrid.Columns[columnNumber];
                dataGrid.Items.SortDescriptions.Clear();
                dataGrid.Items.SortDescriptions.Add(new(column.SortMemberPath, sortDirection));
                column.SortDirection = sortDirection;
            }
        }

        private void LevelsSortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same index-to-column mapping as the group sort menu, applied to LevelsDataGrid.
            var itemindex = LevelsSortMenuItem.Items.IndexOf((((MenuItem)e.OriginalSource).DataContext as SortContainer<BaseLevelRowModel>)!)!;
            switch (itemindex)
            {
                case 0:
                    UpdateDatagridColumnSort(1, ListSortDirection.Ascending, LevelsDataGrid);
                    break;
                case 1:
                    UpdateDatagridColumnSort(1, ListSortDirection.Descending, LevelsDataGrid);
                    break;
                case 2:
                    UpdateDatagridColumnSort(2, ListSortDirection.Ascending, LevelsDataGrid);
                    break;
                case 3:
                    UpdateDatagridColumnSort(2, ListSortDirection.Descending, LevelsDataGrid);
                    break;
                default:
                    break;
            };
        }

        private void GroupColumnHeader_Click(object? sender, RoutedEventArgs e)
        {
            if ((sender is DataGridColumnHeader columnHeader))
            {
                // The header's current state picks the matching menu item, whose Select command is
                // then executed. Headers that can't sort give -1 and are ignored.
                var itemindex = GetSortMenuIteIndex(columnHeader);
                if (itemindex >= 0)
                {
                    if (GroupSortMenuItem.Items[itemindex] is SortContainer<BaseGroupRowModel> item)
                        item.Select.Execute().Subscribe();
                }
            }
        }

        private int GetSortMenuIteIndex(DataGridColumnHeader columnHeader)
        {
            // This flips the current direction: an ascending header maps to 1 (descending), and
            // anything else maps to 0 (ascending). A header whose text is exactly "Name" adds 2.
            // Example: "Name" currently ascending gives 1 + 2 = 3, which is column 2 descending in
            // the menu switch. Any other header text stays at 0 or 1.
            int itemindex = -1;
            if (columnHeader != null && columnHeader.CanUserSort)
            {
                if (columnHeader.SortDirection == ListSortDirection.Ascending)
                {
                    itemindex = 1;
                }
                else
                {
                    itemindex = 0;
                }
                if (columnHeader.Content.ToString() == "Name")
                {
                    itemindex += 2;
                }
            }
            return itemindex;
        }

        private void LevelColumnHeader_Click(object? sender, RoutedEventArgs e)
        {
            if ((sender is DataGridColumnHeader columnHeader))
            {
                // Same mapping as the group header click, selecting from LevelsSortMenuItem.
                var itemindex = GetSortMenuIteIndex(columnHeader);
                if (itemindex >= 0)
                {
                    {
                        if (LevelsSortMenuItem.Items[itemindex] is SortContainer<BaseLevelRowModel> item)
                            item.Select.Execute().Subscribe();
                    }
                }
            }
        }

        private void CountStepper_PreviewTextInput(object? sender, TextCompositionEventArgs e)
        {
            // Checks if selected is assigned correctly otherwise it could be that too many digits were entered
            if (e.OriginalSource is TextBox txt)
            {
                // A text box that already holds three or more characters rejects further input
                // unless some text is selected for replacement. Example: "120" with the caret at
                // the end blocks a new digit; "120" fully selected accepts it.
                if (txt.Text.Length > 2 && txt.SelectionLength == 0)
                {
                    e.Handled = true;
                }
            }
        }

        private void HandleStepperCounter(TextCompositionEventArgs e)
        {
            // The input is dropped (Handled true) whenever the shared HasNonNumericCharacters
            // regex matches the typed text.
            e.Handled = IxneNor.CBus.Core.DataHelper.HasNonNumericCharacters.IsMatch(e.Text);
        }

        /// <summary>
        /// Nothing is output when the first window parameter is null or the window type is not
        /// listed; the output then stays unset. The output type differs by case: a collection or
        /// false for paste conflicts, and ShowDialog's nullable bool for edits. Callers must check
        /// which one they got.
        /// </summary>
        private void HandleDisplaySecondaryWindow(ReactiveUI.IInteractionContext<SecondaryWindowArgs, object?> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow()");
            if (interaction is null)
            {
                Log.Error("Parameter interaction is null");
                return;
            }

            if (interaction.Input.WindowParameters.FirstOrDefault() is not null)
                switch (interaction.Input.WindowType)
                {
                    // The first parameter is the conflict view model. Output is FinalEntries only
                    // when the dialog returns true and has entries; every other outcome outputs
                    // false.
                    case SecondaryWindow.PasteConflict:
                        var multipleEntryConflictWindowVM = interaction.Input.WindowParameters.FirstOrDefault() as MultipleEntryConflictViewModel;
                        var multipleEntryConflictWindow = new MultipleEntryConflictWindow()
                        {
                            ViewModel = multipleEntryConflictWindowVM,
                            Owner = Window.GetWindow(this)
                        };
                        var multipleEntryConflictWindowDialogResult = multipleEntryConflictWindow.ShowDialog();
                        if (multipleEntryConflictWindowDialogResult == true)
                        {
                            if (multipleEntryConflictWindow.ViewModel!.FinalEntries.Any())
                                interaction.SetOutput(multipleEntryConflictWindow.ViewModel!.FinalEntries);
                            else
                            {
                                Log.Warn("HandleDisplaySecondaryWindow - unable to parse output");
                                interaction.SetOutput(false);
                            }
                            break;
                        }
                        else
                        {
                            interaction.SetOutput(false);
                            break;
                        }

                    case SecondaryWindow.EditGroup:
                        // The first parameter is the group model and the last is its view model.
                        // The dialog is owned by this control's window and blocks until it closes.
                        var group = interaction.Input.WindowParameters.FirstOrDefault() as Models.Group;
                        var groupVM = interaction.Input.WindowParameters.LastOrDefault() as AddEditGroupViewModel;
                        var addEditGroupWindow = new AddEditGroupWindow(true, group)
                        {
                            ViewModel = groupVM,
                            Owner = Window.GetWindow(this)
                        };
                        var addEditGroupWindowResult = addEditGroupWindow.ShowDialog();
                        interaction.SetOutput(addEditGroupWindowResult);
                        break;

                    case SecondaryWindow.EditLevel:
                        // Same pattern for levels: first parameter is the model, last is the view
                        // model, and the output is the modal result.
                        var level = interaction.Input.WindowParameters.FirstOrDefault() as Models.Level;
                        var levelVM = interaction.Input.WindowParameters.LastOrDefault() as AddEditLevelViewModel;
                        var addEditLevelWindow = new AddEditLevelWindow(true, level)
                        {
                            ViewModel = levelVM,
                            Owner = Window.GetWindow(this)
                        };
                        var addEditLevelWindowResult = addEditLevelWindow.ShowDialog();
                        interaction.SetOutput(addEditLevelWindowResult);
                        break;

                    default:
                        break;
                }
            Log.Trace("Exited HandleDisplaySecondaryWindow()");
        }

        private void DataGridCell_MouseDoubleClick(object? sender, MouseButtonEventArgs e)
        {
            // One double-click handler serves cells of both grids. The cell's DataContext type
            // decides whether the group or the level edit command runs, keyed by the row's
            // address. Other row types are ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var dataContext = (sender as DataGridCell)?.DataContext;
                if (dataContext is GroupRowModel group)
                {
                    ViewModel?.EditGroup?.Execute(group.Address).ObserveOnDispatcher().Subscribe();
                }
                else if (dataContext is LevelRowModel level)
                {
                    ViewModel?.EditLevel?.Execute(level.Address).ObserveOnDispatcher().Subscribe();
                }
            }
        }


    }
}
