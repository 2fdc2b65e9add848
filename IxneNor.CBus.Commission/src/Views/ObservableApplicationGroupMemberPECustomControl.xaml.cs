/*
 * A WPF view edits one application-group membership of a device and links the view model's values
 * to a membership check box, an application combo box and a group combo box. Each time the view is
 * activated it builds a group control handler from the view model's services. It installs commands
 * on the view model that validate, add and edit groups through that handler. It then sets up
 * bindings and event streams that run for that activation. The group combo box can be edited only
 * while its drop-down is closed. Typed text is validated after a pause, Enter is blocked for
 * invalid names, and losing focus with unmatched text adds a group by that name. The handler's
 * validity state drives the combo box's border colour and error tooltip.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using DynamicData.Binding;

namespace IxneNor.CBus.Commission.Views {
    /// <summary>
    /// Interaction logic for ObservableApplicationGroupMemberPECustomControl.xaml
    /// </summary>
    public partial class ObservableApplicationGroupMemberPECustomControl : BaseReactiveCompositePropertyView<BaseAppGroupMemberVM, ValidatableDevice> {
        /// <summary>
        /// The constructor registers ViewActivated through WhenActivated. That method runs on every
        /// activation, and everything it adds to the disposable is torn down on deactivation.
        /// </summary>
        public ObservableApplicationGroupMemberPECustomControl() {
            Log.Trace($"Entered {nameof(ObservableApplicationGroupMemberPECustomControl)}");
            InitializeComponent();
            this.WhenActivated(ViewActivated);
            Log.Trace($"Exited {nameof(ObservableApplicationGroupMemberPECustomControl)}");
        }

        /// <summary>
        /// The base view's activation logic runs first, then the commands, bindings and
        /// subscriptions for this activation are added to d.
        /// </summary>
        protected void ViewActivated(CompositeDisposable d) {
            Log.Trace("Entered ViewActivated");
            base.ViewActivated(d);
            (var networkService, var dialogService, var schedulerService) = ViewModel.GroupControlHandlerServices;
            // A new handler is made for each activation. Every command and subscription below
            // captures this one instance, so they all read and change the same IsValid and
            // ErrorDescription state.
            var controlHandler = new ObservableGroupPropertyEditorControlHandler(networkService, dialogService);
            var dispatcher = schedulerService.Dispatcher;

            // The ??= operator creates a command only when the view model has none. Once the
            // cleanup below has nulled the handler, the command returns false.
            ViewModel!.ValidateGroupName ??= ReactiveCommand.Create((string groupName) => controlHandler?.ValidateGroupName(ViewModel!.NetworkAddress, ViewModel!.ApplicationAddress, groupName) ?? false).DisposeWith(d);

            // If ExecuteAdd returns no address, nothing changes. A new address that differs from
            // the current selection becomes SelectedGroupAddress. If it equals the current
            // selection, assigning it would raise no change, so the text is reset by hand from the
            // matching item in GroupItemsSource.
            ViewModel!.AddNewGroupFromName ??= ReactiveCommand.CreateFromTask(async (string groupName) => {
                var newGroupAddress = await controlHandler.ExecuteAdd(ViewModel!.NetworkAddress, ViewModel!.ApplicationAddress, groupName);
                if (newGroupAddress.HasValue) {
                    if (newGroupAddress.Value != ViewModel!.SelectedGroupAddress) {
                        Log.Trace($"{nameof(ViewModel.AddNewGroupFromName)} created {newGroupAddress.Value}");
                        ViewModel!.SelectedGroupAddress = newGroupAddress.Value;
                    }
                    else {
                        var selectedGroup = ViewModel.GroupItemsSource.FirstOrDefault(x => x.Address.Equals(ViewModel!.SelectedGroupAddress));
                        var name = selectedGroup?.Name;
                        GroupComboBox.Text = name;
                    }
                }

                return Unit.Default;
            }).DisposeWith(d);

            // This is the dialog version of the add command, and it treats the returned address
            // the same way. The window that contains this control is passed to the handler as the
            // dialog's parent.
            ViewModel!.AddNewGroupDialog ??= ReactiveCommand.Create((Unit _) => {
                var parentWindow = Window.GetWindow(this);
                var addGroupAddress = controlHandler.ExecuteShowAddDialog(parentWindow, ViewModel!.NetworkAddress, ViewModel!.ApplicationAddress);
                if (addGroupAddress.HasValue) {
                    if (addGroupAddress.Value != ViewModel!.SelectedGroupAddress) {
                        Log.Trace($"{nameof(ViewModel.AddNewGroupDialog)} created {addGroupAddress.Value}");
                        ViewModel!.SelectedGroupAddress = addGroupAddress.Value;
                    }
                    else {
                        var selectedGroup = ViewModel.GroupItemsSource.FirstOrDefault(x => x.Address.Equals(ViewModel!.SelectedGroupAddress));
                        var name = selectedGroup?.Name;
                        GroupComboBox.Text = name;
                    }
                }

                return Unit.Default;
            }).DisposeWith(d);

            // The command parameter is the address to edit, which the binding further down
            // supplies from SelectedGroupAddress. After a successful edit the same address is
            // assigned back to SelectedGroupAddress.
            ViewModel!.EditGroupFromAddressDialog ??= ReactiveCommand.Create((int groupAddressToEdit) => {
                var parentWindow = Window.GetWindow(this);
                bool result = controlHandler.ExecuteShowEditDialog(parentWindow, ViewModel!.NetworkAddress,
                    ViewModel!.ApplicationAddress, groupAddressToEdit);
                if (result) {
                    Log.Trace($"{nameof(ViewModel.EditGroupFromAddressDialog)} edited {groupAddressToEdit}");
                    ViewModel!.SelectedGroupAddress = groupAddressToEdit;
                }
                return Unit.Default;
            }).DisposeWith(d);

            // On deactivation the handler reference and all four view model commands are cleared.
            // Because of this, the ??= assignments on the next activation create fresh commands
            // bound to that activation's new handler.
            Disposable.Create(() =>
            {
                controlHandler = null;
                if (ViewModel is { } viewModel) {
                    viewModel.ValidateGroupName = null;
                    viewModel.AddNewGroupFromName = null;
                    viewModel.AddNewGroupDialog = null;
                    viewModel.EditGroupFromAddressDialog = null;
                }
            }).DisposeWith(d);

            // ComboBox state
            // A subject to keep track of the state of the combobox
            var dropDownVisible = new BehaviorSubject<bool>(false).DisposeWith(d);
            // The opened and closed events feed the subject, so it always holds whether the
            // drop-down is showing, starting from false.
            GroupComboBox.Events().DropDownOpened.Subscribe(_ => dropDownVisible.OnNext(true)).DisposeWith(d);
            GroupComboBox.Events().DropDownClosed.Subscribe(_ => dropDownVisible.OnNext(false)).DisposeWith(d);

            // When the dropdown closes, we disable the editing of the combobox
            dropDownVisible
                .ObserveOn(schedulerService.Dispatcher)
                .BindTo(this, x => x.GroupComboBox.IsTextSearchEnabled).DisposeWith(d);

            // The inverted drop-down state drives IsEditable, so the box can be edited only while
            // the list is closed. On each close, the text is set back to the selected group's name
            // when the two differ.
            dropDownVisible
                .ObserveOn(schedulerService.Dispatcher)
                .Select(x => !x)
                .Do(x => {
                    // A false value means the drop-down has just opened, so the text is left
                    // alone.
                    if (!x) return;
                    
                    if (GroupComboBox.SelectedItem != null && GroupComboBox.SelectedItem is Models.Group cbSelectedItem) {
                        if (GroupComboBox.Text == cbSelectedItem.Name) return;
                        GroupComboBox.Text = cbSelectedItem.Name;
                    }
                })
                .BindTo(this, x => x.GroupComboBox.IsEditable).DisposeWith(d);

            // Bind membership check box
            this
                .Bind(ViewModel, vm => vm.IsMember, v => v.CheckBoxButton.IsChecked)
                .DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.IsMemberToolTip, v => v.CheckBoxButton.ToolTip)
                .DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.IsMemberIsEnabled, v => v.CheckBoxButton.IsEnabled)
                .DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.SelectedAppIndexItemSource, v => v.ApplicationComboBox.ItemsSource)
                .DisposeWith(d);

            // Bind Application index
            this
                .Bind(ViewModel, vm => vm.ApplicationIndex, v => v.ApplicationComboBox.SelectedValue,
                    ApplicationComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0))
                .DisposeWith(d);

            // When the application index list changes, the selected value is set again from
            // ApplicationIndex on the dispatcher. A replaced item list may not keep the combo
            // box's selection.
            ViewModel.SelectedAppIndexItemSource
                .ObserveCollectionChanges()
                .ObserveOn(dispatcher)
                .Subscribe(_ => {
                    ApplicationComboBox.SelectedValue = ViewModel.ApplicationIndex;
                })
                .DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.GroupItemsSource, v => v.GroupComboBox.ItemsSource)
                .DisposeWith(d);

            // Bind Group address
            this
                .Bind(ViewModel, vm => vm.SelectedGroupAddress, v => v.GroupComboBox.SelectedValue,
                    GroupComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0))
                .DisposeWith(d);

            // The group list gets the same treatment: after any collection change,
            // SelectedGroupAddress is pushed back into the combo box.
            ViewModel.GroupItemsSource
                .ObserveCollectionChanges()
                .ObserveOn(dispatcher)
                .Subscribe(_ => {
                    GroupComboBox.SelectedValue = ViewModel.SelectedGroupAddress;
                })
                .DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.ToolTip, v => v.ApplicationComboBox.ToolTip).DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.EditButtonIsEnabled, v => v.EditButton.IsEnabled).DisposeWith(d);

            // The edit button runs the edit command with the current SelectedGroupAddress as its
            // parameter.
            this
                .BindCommand(ViewModel, vm => vm.EditGroupFromAddressDialog, v => v.EditButton, vm => vm.SelectedGroupAddress)
                .DisposeWith(d);

            this
                .BindCommand(ViewModel, vm => vm.AddNewGroupDialog, v => v.AddButton)
                .DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.AddButtonIsVisible, v => v.AddButton.Visibility)
                .DisposeWith(d);

            // Choosing an item from the list clears any earlier validation error shown for typed
            // text.
            GroupComboBox.Events().SelectionChanged.Subscribe(_ => controlHandler?.ClearValidityStatus())
                .DisposeWith(d);

            // Handle exiting the dropdown by pressing enter
            // And disable it if it is not a valid group input
            GroupComboBox.Events().PreviewKeyDown
                .Where(e => GroupComboBox.IsEditable && e.Key == Key.Return &&
                            e.Source is ComboBox {Text.Length: > 0})
                .Where(e => !string.IsNullOrWhiteSpace(((ComboBox)e.Source).Text))
                .Subscribe(e => {
                    // Enter reaches this point only while the box is editable and its text is not
                    // blank. Text that equals the selected group's name clears the error state.
                    // Other text is validated, and an invalid name marks the key event handled so
                    // the combo box does not act on the Enter.
                    var selectedItem = ((ComboBox)e.Source).SelectedItem as Models.Group;
                    var text = ((ComboBox)e.Source).Text;
                    if (selectedItem != null && selectedItem.Name.Equals(text)) {
                        controlHandler.ClearValidityStatus();
                        return;
                    }
                    var task = controlHandler?.ValidateGroupName(ViewModel!.NetworkAddress, ViewModel!.ApplicationAddress, text) ?? false;
                    if (!task) e.Handled = true;
                }).DisposeWith(d);

            // Handle losing focus, by executing an add if appropriate
            GroupComboBox.Events().PreviewLostKeyboardFocus
                .Where(e => !GroupComboBox.IsTextSearchEnabled &&
                            ((((ComboBox) e.Source).SelectedItem is Models.Group item &&
                             !item.Name.Equals(((ComboBox) e.Source).Text) &&
                             ((ComboBox) e.Source).SelectedItem != null) ||
                            (((ComboBox) e.Source).SelectedItem == null &&
                             !string.IsNullOrEmpty(((ComboBox) e.Source).Text))))
                .Select(e => ((ComboBox) e.Source).Text)
                .InvokeCommand(ViewModel.AddNewGroupFromName)
                .DisposeWith(d);

            // Update our control handler when combobox text changes
            this.WhenAnyValue(x => x.GroupComboBox.Text)
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(dispatcher)
                .Subscribe(
                    async groupname => {
                        // Text changes wait until typing has paused for 200 ms and then run on the
                        // dispatcher. With a selected item, text that is the default entry or the
                        // current group's name only clears the error state; any other text, or
                        // text with no selection, runs the validation command. The command's
                        // result is not used here, because its visible effect comes through the
                        // handler state.
                        var selectedItem = GroupComboBox.SelectedItem as Models.Group;
                        var viewCommand = ViewModel?.ValidateGroupName;
                        if (selectedItem != null) {
                            if (IsDefaultOrPreSelection(groupname, selectedItem.Address)) {
                                controlHandler.ClearValidityStatus();
                            }
                            else if (viewCommand != null) {
                                var result = await viewCommand.Execute(groupname);
                            }
                        }
                        else if (viewCommand != null) {
                            var result = await viewCommand.Execute(groupname);
                        }
                    }).DisposeWith(d);

            // Handle the Border colour of the Combobox
            controlHandler.WhenAnyValue(x => x.IsValid)
                .ObserveOn(dispatcher)
                .Subscribe(isValid => {
                    // A valid state hides the border and an invalid one paints it red.
                    GroupComboBox.BorderBrush = isValid ? Brushes.Transparent : Brushes.Red;
                }).DisposeWith(d);

            // Handle the tooltip description of a bad state
            controlHandler.WhenAnyValue(x => x.ErrorDescription)
                .ObserveOn(dispatcher)
                .Subscribe(desc => {
                // A new tooltip is built on each description change.
                var toolTip = new ToolTip {
                    Content = desc
                };
                // The background uses a resource reference, so it follows later changes to the
                // brush resource.
                toolTip.SetResourceReference(BackgroundProperty, "SEErrorBrush");
                // An empty or null description removes the tooltip altogether.
                GroupComboBox.ToolTip = string.IsNullOrEmpty(desc) ? null : toolTip;
            }).DisposeWith(d);
            
            Log.Trace("Exited ViewActivated");
        }

        /// <summary>
        /// This returns true for the text "&lt;Unused&gt;" paired with address 255, or for text
        /// equal to the view model's selected group name. For example, "&lt;Unused&gt;" with
        /// address 255 returns true at once, while "&lt;Unused&gt;" with address 12 falls through
        /// to the name comparison.
        /// </summary>
        private bool IsDefaultOrPreSelection(string dropDownText, int selectedValue) {
            var defaultSelection = dropDownText == "<Unused>" && selectedValue == 255;
            if (defaultSelection) return true;

            return dropDownText == ViewModel!.SelectedGroup?.Name;
        }

        private void CheckBoxButton_Checked() {
        }
    }
}
