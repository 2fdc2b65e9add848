/*
 * Connects a group-selection editor to a BaseAppGroupVM: an application combo box, an editable
 * group combo box, a membership check box and add and edit buttons. On each activation it builds
 * an ObservableGroupPropertyEditorControlHandler from the view model's services, fills any empty
 * command slots on the view model with commands that use it, binds the controls, and clears those
 * slots again on deactivation. Typed group names are checked after a 200 ms pause and on Enter,
 * and losing focus with changed text runs AddNewGroupFromName. The handler's IsValid and
 * ErrorDescription then drive the group box's border and tooltip, while the drop-down's open state
 * switches text search and editing.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DynamicData.Binding;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Controls;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for ObservableApplicationGroupPECustomControl.xaml
    /// </summary>
    public partial class ObservableApplicationGroupPECustomControl : BaseReactiveCompositePropertyView<BaseAppGroupVM, ValidatableDevice>
    {
        /// <summary>
        /// WhenActivated runs ViewActivated on each activation, and everything added to its
        /// CompositeDisposable is undone on deactivation, so no binding is created here in the
        /// constructor.
        /// </summary>
        public ObservableApplicationGroupPECustomControl()
        {
            Log.Trace($"Entered {nameof(ObservableApplicationGroupPECustomControl)}");
            
            InitializeComponent();
            
            this.WhenActivated(ViewActivated);
            
            Log.Trace($"Exited {nameof(ObservableApplicationGroupPECustomControl)}");
        }

        /// <summary>
        /// Builds one control handler per activation and wires all commands, bindings and event
        /// streams to it; each subscription is tied to d so it ends on deactivation.
        /// </summary>
        protected void ViewActivated(CompositeDisposable d)
        {
            Log.Trace($"Entered {nameof(ViewActivated)}");

            // Always call this at the beginning!
            base.ViewActivated(d);
           

            // Register control handler
            var (networkService, dialogService, schedulerService) = ViewModel.GroupControlHandlerServices;
            // This local is captured by every lambda below and is set to null by the deactivation
            // disposable, which is why several of them read it with a null-conditional.
            var controlHandler = new ObservableGroupPropertyEditorControlHandler(networkService, dialogService);

            var scheduler = schedulerService.Dispatcher;

            // The ??= keeps a command the view model already has; only a newly created command is
            // tied to d. If the handler is gone the command answers false.
            ViewModel.ValidateGroupName ??= ReactiveCommand.Create<string, bool>(
                (groupName) => controlHandler?.ValidateGroupName(ViewModel.NetworkAddress, ViewModel.ApplicationAddress, groupName) ?? false
            ).DisposeWith(d);

            ViewModel.AddNewGroupFromName ??= ReactiveCommand.CreateFromTask<string, System.Reactive.Unit>(
                async (groupName) =>
                {
                    // ExecuteAdd gives a nullable address; no value means nothing was added and
                    // the selection is left alone.
                    var address = await controlHandler.ExecuteAdd(ViewModel.NetworkAddress, ViewModel.ApplicationAddress, groupName);
                    if (address.HasValue)
                    {
                        // When the returned address equals the current selection, assigning it
                        // again would not move the selection, so the box text is restored by hand
                        // instead.
                        if (address.Value != ViewModel.SelectedGroupAddress)
                        {
                            Log.Trace($"{nameof(ViewModel.AddNewGroupFromName)} created {address.Value}");
                            ViewModel.SelectedGroupAddress = address.Value;
                        }
                        else
                        {
                            // a new group was requested but the used groupName refers to a group address that is already registered.
                            // so set the address explicitly and get the existing name to display properly 
                            var existingGroupName = ViewModel.GroupItemsSource.FirstOrDefault(x => x.Address.Equals(ViewModel.SelectedGroupAddress))
                                ?.Name;
                            // existingGroupName is null when no item in GroupItemsSource has the
                            // selected address.
                            GroupComboBox.Text = existingGroupName;
                        }
                    }
                    return System.Reactive.Unit.Default;
                }
            ).DisposeWith(d);

            ViewModel.AddNewGroupDialog ??= ReactiveCommand.Create<System.Reactive.Unit, System.Reactive.Unit>(
                a =>
                {
                    // The window that contains this view is passed to the handler as the dialog's
                    // owner; Window.GetWindow returns null if the view is not inside a window.
                    var window = Window.GetWindow(this);

                    var address = controlHandler
                        .ExecuteShowAddDialog(
                            window, 
                            ViewModel.NetworkAddress, 
                            ViewModel.ApplicationAddress
                        );
                    // Same pattern as AddNewGroupFromName: a new address is selected, and a match
                    // with the current selection only refreshes the text.
                    if (address.HasValue)
                    {
                        if (address.Value != ViewModel.SelectedGroupAddress)
                        {
                            Log.Trace($"{nameof(ViewModel.AddNewGroupDialog)} created {address.Value}");
                            ViewModel.SelectedGroupAddress = address.Value;
                        }
                        else
                        { 
                            // the dialog returned an existing group address rather than a new one.
                            // set the address explicitly and get the existing name to display properly
                            var groupName = ViewModel.GroupItemsSource.FirstOrDefault(x => x.Address.Equals(ViewModel.SelectedGroupAddress))
                                ?.Name;
                            GroupComboBox.Text = groupName;
                        }
                    }
                    return System.Reactive.Unit.Default;
                }
            ).DisposeWith(d);
            
            // The address to edit comes in as the command parameter, which the EditButton binding
            // below supplies from SelectedGroupAddress.
            ViewModel.EditGroupFromAddressDialog ??= ReactiveCommand.Create<int, System.Reactive.Unit>(
                groupAddressToEdit =>
                {
                    var window = Window.GetWindow(this);

                    var result = controlHandler
                        .ExecuteShowEditDialog(
                            window, 
                            ViewModel.NetworkAddress, 
                            ViewModel.ApplicationAddress, 
                            groupAddressToEdit
                        );
                    // Selection is reassigned only when the dialog reports success; a cancelled
                    // edit changes nothing.
                    if (result)
                    {
                        Log.Trace($"{nameof(ViewModel.EditGroupFromAddressDialog)} edited {groupAddressToEdit}");
                        ViewModel.SelectedGroupAddress = groupAddressToEdit;
                    }
                    return System.Reactive.Unit.Default;
                }
            ).DisposeWith(d);
            
            // Clearing the slots on deactivation lets the next activation's ??= create fresh
            // commands around the new handler instead of reusing ones that capture this handler.
            Disposable.Create(
                () =>
                {
                    controlHandler = null;
                    if (ViewModel is { } vm)
                    {
                        vm.ValidateGroupName = null;
                        vm.AddNewGroupFromName = null;
                        vm.AddNewGroupDialog = null;
                        vm.EditGroupFromAddressDialog = null;
                    }
                }).DisposeWith(d);

            // Tracks whether the group drop-down is open; it starts false, so at first the box is
            // editable and text search is off.
            var dropDownVisible = new BehaviorSubject<bool>(false).DisposeWith(d);

            GroupComboBox.Events()
                .DropDownOpened
                .Subscribe(a => dropDownVisible.OnNext(true))
                .DisposeWith(d);

            GroupComboBox.Events()
                .DropDownClosed
                .Subscribe(a => dropDownVisible.OnNext(false))
                .DisposeWith(d);

            // Text search is on only while the drop-down list is open.
            dropDownVisible
                .ObserveOn(schedulerService.Dispatcher)
                .BindTo(this, x => x.GroupComboBox.IsTextSearchEnabled)
                .DisposeWith(d);

            // Editing is allowed only while the list is closed, so the bound value is the inverse
            // of the open state.
            dropDownVisible
                .ObserveOn(schedulerService.Dispatcher)
                .Select(x => !x)
                .Do(x =>
                {
                    // A false value here means the list has just opened, so there is no text to
                    // restore.
                    if (!x)
                    {
                        return;
                    }
                    // When the list closes, any text that differs from the selected group's name
                    // is replaced by that name, dropping what was typed while the list was open.
                    if (GroupComboBox.SelectedItem != null &&
                        GroupComboBox.SelectedItem is Group selectedGroup)
                    {
                        if (GroupComboBox.Text == selectedGroup.Name)
                        {
                            return;
                        }
                        GroupComboBox.Text = selectedGroup.Name;
                    }
                })
                .BindTo(this, x => x.GroupComboBox.IsEditable)
                .DisposeWith(d);

                // Maps IsMemberVisible to Visible or Collapsed, so a hidden check box takes up no
                // space.
                Func<bool, Visibility> toVisibility = v => v ? Visibility.Visible : Visibility.Collapsed;
                this.OneWayBind(ViewModel, vm => vm.IsMemberVisible, v => v.GroupMembership.Visibility, toVisibility)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsMemberEnabled, v => v.GroupMembership.IsEnabled)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.IsMember, v => v.GroupMembership.IsChecked)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.SelectedAppIndexItemSource, v => v.ApplicationComboBox.ItemsSource)
                    .DisposeWith(d);
                
                // Only selection events that add an item push SelectedValue back to
                // ApplicationIndex; events that only remove an item are ignored, so a cleared
                // selection is not written to the view model.
                var applicationComboBoxSelectionChanged = ApplicationComboBox.Events()
                    .SelectionChanged
                    .Where(x => x.AddedItems.Count > 0);
                this.Bind(ViewModel, vm => vm.ApplicationIndex, v => v.ApplicationComboBox.SelectedValue,
                        applicationComboBoxSelectionChanged)
                    .DisposeWith(d);

                // Any change to the application list reapplies ApplicationIndex, so the shown
                // selection follows the view model after the items change.
                ViewModel.SelectedAppIndexItemSource.ObserveCollectionChanges()
                    .ObserveOn(scheduler)
                    .Subscribe(_ => ApplicationComboBox.SelectedValue = ViewModel.ApplicationIndex)
                    .DisposeWith(d);
                
                this.OneWayBind(ViewModel, vm => vm.GroupItemsSource, v => v.GroupComboBox.ItemsSource)
                    .DisposeWith(d);

                // Same filter as the application box: only selection events that add an item
                // update SelectedGroupAddress.
                var groupComboBoxSelectionChanged = GroupComboBox.Events()
                    .SelectionChanged
                    .Where(x => x.AddedItems.Count > 0);
                this.Bind(ViewModel, vm => vm.SelectedGroupAddress, v => v.GroupComboBox.SelectedValue,
                        groupComboBoxSelectionChanged)
                    .DisposeWith(d);

                // Reselects SelectedGroupAddress whenever GroupItemsSource changes, for example
                // after a new group has been added to it.
                ViewModel.GroupItemsSource.ObserveCollectionChanges()
                    .ObserveOn(scheduler)
                    .Subscribe(_ => GroupComboBox.SelectedValue = ViewModel.SelectedGroupAddress)
                    .DisposeWith(d);
                
                this.OneWayBind(ViewModel, vm => vm.EditButtonIsVisible, v => v.EditButton.Visibility)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.EditButtonIsEnabled, v => v.EditButton.IsEnabled)
                    .DisposeWith(d);

                // SelectedGroupAddress is the command parameter, so the edit dialog always opens
                // for the current selection.
                this.BindCommand(ViewModel, vm => vm.EditGroupFromAddressDialog, v => v.EditButton, vm => vm.SelectedGroupAddress)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.AddNewGroupDialog, v => v.AddButton)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.AddButtonIsVisible, v => v.AddButton.Visibility)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.AddButtonIsEnabled, v => v.AddButton.IsEnabled)
                    .DisposeWith(d);

                // Picking any item clears the error border and tooltip left by an earlier typed
                // name.
                GroupComboBox.Events()
                    .SelectionChanged
                    .Subscribe(a => controlHandler?.ClearValidityStatus() )
                    .DisposeWith(d);

                // Handles Enter only while the box is editable and holds non-blank text.
                GroupComboBox.Events()
                    .PreviewKeyDown
                    .Where(e => GroupComboBox.IsEditable && e.Key is Key.Enter &&
                                e.Source is ComboBox { Text.Length: > 0 } cb &&
                                !string.IsNullOrWhiteSpace(cb.Text)
                    )
                    .Subscribe(
                        e =>
                        {
                            var selectedGroup = (e.Source as ComboBox)?.SelectedItem as Group;
                            var text = (e.Source as ComboBox).Text;

                            // Text equal to the selected group's name is no new name, so only the
                            // error state is cleared.
                            if (selectedGroup != null &&
                                selectedGroup.Name.Equals(text)
                            )
                            {
                                controlHandler.ClearValidityStatus();
                            }
                            else
                            {
                                // An invalid name marks the key as handled so the combo box does
                                // not act on that Enter; a valid name lets it through.
                                if (!(controlHandler?.ValidateGroupName(ViewModel.NetworkAddress, ViewModel.ApplicationAddress, text) ?? false))
                                {
                                    e.Handled = true;
                                }
                            }
                            
                        }
                    )
                    .DisposeWith(d);
                
                // This creates a group from the text when focus leaves with the drop-down closed and
                // text that differs from the selected group's name, or typed text with no selection.
                GroupComboBox.Events()
                    .PreviewLostKeyboardFocus
                    .Where(e => !GroupComboBox.IsTextSearchEnabled &&
                                ((e.Source as ComboBox).SelectedItem != null && !((Group)(e.Source as ComboBox).SelectedItem).Name.Equals((e.Source as ComboBox).Text) ||
                                ((e.Source as ComboBox).SelectedItem == null) && !string.IsNullOrEmpty((e.Source as ComboBox).Text))
                    )
                    .Select(
                        e => (e.Source as ComboBox).Text
                    )
                    .InvokeCommand(ViewModel.AddNewGroupFromName)
                    .DisposeWith(d);

                // Validation runs once typing has paused for 200 ms; Throttle emits off the UI
                // thread, so results are moved back to the dispatcher before the controls are
                // read.
                this.WhenAnyValue(
                        x => x.GroupComboBox.Text
                    )
                    .Throttle(TimeSpan.FromMilliseconds(200))
                    .ObserveOn(schedulerService.Dispatcher)
                    .Subscribe(
                        async groupname =>
                        {
                            if ((GroupComboBox.SelectedItem) is Group group)
                            {
                                // Text that is back to the current group's name, or to the unused
                                // entry, is not validated, and any earlier error is cleared.
                                if (IsDefaultOrPreSelection(groupname, group.Address))
                                {
                                    // if the visible name of the group was changed back to the original value, then remove any error markup
                                    controlHandler.ClearValidityStatus();
                                }
                                else if (ViewModel?.ValidateGroupName is { } validGroup)
                                {
                                    // Running ValidateGroupName makes the handler check the name;
                                    // the IsValid and ErrorDescription subscriptions below show
                                    // the outcome.
                                    await validGroup.Execute(groupname);
                                }
                            }
                            else
                            {
                                // With no group selected, every text change is validated.
                                if (ViewModel?.ValidateGroupName is { } validGroup)
                                {
                                    await validGroup.Execute(groupname);
                                }
                            }
                        }
                    )
                    .DisposeWith (d);

                // The group box's border turns red while the handler reports the name as invalid
                // and transparent otherwise.
                controlHandler.WhenAnyValue(
                        x => x.IsValid
                    )
                    .ObserveOn(schedulerService.Dispatcher)
                    .Subscribe(isValid => GroupComboBox.BorderBrush = isValid ? Brushes.Transparent : Brushes.Red)
                    .DisposeWith(d);
                
                controlHandler.WhenAnyValue(
                        x => x.ErrorDescription
                    )
                    .ObserveOn(schedulerService.Dispatcher)
                    .Subscribe(desc =>
                    {
                        // A new tooltip is built for each description but is set only when the
                        // description is not empty; otherwise the tooltip is removed.
                        ToolTip toolTip = new ()
                        {
                            Content = desc
                        };
                        // A resource reference keeps the background tied to the SEErrorBrush
                        // resource, so it follows any later change to that resource.
                        toolTip.SetResourceReference(BackgroundProperty, "SEErrorBrush");
                        GroupComboBox.ToolTip = string.IsNullOrEmpty(desc) ? null : toolTip;
                    })
                    .DisposeWith(d);
                
                // An empty application text gives a red border and the fixed empty-index tooltip;
                // otherwise the border is clear and the view model's ToolTip is shown.
                this.WhenAnyValue(
                    x => x.ApplicationComboBox.Text,
                    x => x.ViewModel.ToolTip
                    )
                    .ObserveOn(schedulerService.Dispatcher)
                    .Subscribe(desc =>
                    {
                        ApplicationComboBox.ToolTip = string.IsNullOrEmpty(desc.Item1)
                            ? GetApplicationIndexErrorTooltip()
                            : desc.Item2;
                        ApplicationComboBox.BorderBrush = string.IsNullOrEmpty(desc.Item1)
                            ? Brushes.Red
                            : Brushes.Transparent;
                    })
                    .DisposeWith(d);

                Log.Trace($"Exited {nameof(ViewActivated)}");
        }

        /// <summary>
        /// Builds the tooltip with the localized empty-index message and the same SEErrorBrush
        /// background as the group error tooltip.
        /// </summary>
        private ToolTip GetApplicationIndexErrorTooltip()
        {
            ToolTip toolTip = new ()
            {
                Content = CBus.Language.PropertyEditor.ApplicationIndexEmptyError
            };
            toolTip.SetResourceReference(BackgroundProperty, "SEErrorBrush");

            return toolTip;
        }

        /// <summary>
        /// Returns true for the pair "&lt;Unused&gt;" and 255, or when the text equals the view
        /// model's selected group's name. For example, ("&lt;Unused&gt;", 255) returns at once,
        /// while ("&lt;Unused&gt;", 12) falls through to the name comparison.
        /// </summary>
        private bool IsDefaultOrPreSelection(string dropDownText, int selectedValue)
        {
            var isDefault = dropDownText == "<Unused>" && selectedValue == 255;
            if (isDefault)
            {
                return true;
            }

            // If SelectedGroup is null, the comparison is with null and is false for any non-null
            // text.
            return dropDownText == ViewModel.SelectedGroup?.Name;
        }
    }
}
