/*
 * Hosts the property editor view, which binds a ReactiveUI view model to an Actipro property grid,
 * name, type and location text boxes, tabs, save and cancel commands, and a secondary-save
 * checkbox. Activation sets the data context, creates the bindings, and subscribes to busy state,
 * selection count and the throttled device-name text for live validation. Binding and menu
 * subscriptions go into a shared CompositeDisposable that is cleared on deactivation. Context
 * menus are built per request from the top-level category of the clicked grid item. The
 * paste-conflict dialog is shown through a registered interaction handler, and the user's merged
 * entries are returned to the caller.
 */
using ActiproSoftware.Windows.Extensions;
using FluentValidation;
using FluentValidation.Internal;
using GongSolutions.Wpf.DragDrop.Utilities;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Controls;
using PropertyEditorDynamicPropertyModel = IxneNor.CBus.PropertyEditor.Controls.PropertyEditorDynamicPropertyModel;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    public partial class PropertyEditorControl : BaseReactiveView<PropertyEditorViewModel>
    {
        /// <summary>
        /// Holds subscriptions from CreateBindings and from context-menu clicks, and is cleared
        /// when the view deactivates. Because every menu request adds a click subscription, these
        /// build up until that point.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Set before InitializeComponent so that the first device-name value to pass the throttle
        /// is ignored rather than validated.
        /// </summary>
        private bool deviceLoaded = false;
        public PropertyEditorControl()
        {
            Log.Trace("Entered constructor");
            deviceLoaded = true;
            InitializeComponent();
            this.WhenActivated(disposable => ViewActivated(disposable));
            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Runs on each activation. The disposable callback ties every subscription registered here
        /// to the activation's lifetime.
        /// </summary>
        private void ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace("Entered ViewActivated");
            if (disposable == null)
            {
                Log.Warn("Parameter disposable is null");
                return;
            }
            // The view model is assigned as DataContext so that XAML bindings see the same object
            // as the code bindings.
            DataContext = ViewModel;
            Save.ToolTip = new ToolTip { Content = CBus.Language.PropertyEditor.PESaveToolTipMessage };
            // Bindings are created before the cleanup callback is registered. On deactivation that
            // callback empties the shared collection, so the next activation can rebuild the
            // bindings from scratch.
            CreateBindings();
            disposable(Disposable.Create(() => disposables.Clear()));
            disposable(this.WhenAnyValue(v => v.ViewModel.IsBusy)
                .ObserveOn(RxApp.MainThreadScheduler).Subscribe(isBusy =>
                {
                    BusyIndicatorSpinnerPE.Visibility = isBusy ? Visibility.Visible : Visibility.Hidden;
                }));

            // Null collections are filtered out. An empty selection makes the name and location
            // boxes read-only, so they can only be typed into when at least one object is
            // selected.
            disposable(this.WhenAnyValue(x => x.PropertyEditorGrid.DataObjects)
                .Where(val => val != null).Subscribe(val =>
                {
                    int count = val.TryGetList().Count;
                    var isReadOnly = count == 0;
                    PropertyNameTextBox.IsReadOnly = isReadOnly;
                    PropertyLocationTextBox.IsReadOnly = isReadOnly;
                }));

            // The 200 ms throttle validates only after typing pauses. The result is marshalled
            // back to the dispatcher because it touches UI elements.
            disposable(this.WhenAnyValue(x => x.PropertyNameTextBox.Text)
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOnDispatcher()
                .Subscribe(x =>
                  {
                      string deviceName = PropertyNameTextBox.Text;
                      // Skips the first value once and then clears the flag, so loading the device
                      // does not immediately mark its name as invalid.
                      if (deviceLoaded)
                      {
                          deviceLoaded = false;
                          return;
                      }
                      if (deviceName != null)
                      {
                          var valid = ViewModel.ValidateDeviceNamePE(PropertyNameTextBox.Text, out var devicenamevaildatamsg);
                          // The device's own loaded name always counts as valid and gets no
                          // message, even if the validator rejects it.
                          if (ViewModel.LoadedDeviceName == PropertyNameTextBox.Text)
                          {
                              devicenamevaildatamsg = string.Empty;
                              valid = true;
                          }
                          PropertyNameBorder.BorderBrush = valid ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Red;
                          var tooltip = new ToolTip { Content = devicenamevaildatamsg };
                          tooltip.SetResourceReference(BackgroundProperty, "SEErrorBrush");
                          // The error tooltip is shown only when there is a message. A valid name
                          // clears it and restores the black border.
                          PropertyNameTextBox.ToolTip = string.IsNullOrEmpty(devicenamevaildatamsg) ? null : tooltip;
                      }
                  }));

            // While the view is active, this view answers the DisplaySecondaryWindow interaction.
            disposable(Interactions.DisplaySecondaryWindow.RegisterHandler(interaction => HandleDisplaySecondaryWindow(interaction)));
            Log.Trace("Exited ViewActivated");
        }

        private void CreateBindings()
        {
            Log.Trace("Entered CreateBindings");
            // Count 0 or 1 shows the grid. Count 3 hides it, and the paired transform below then
            // shows the multi-selection text instead.
            Func<int, Visibility> singleSelectedOrNoneTransform = count => count <= 1 ? Visibility.Visible : Visibility.Hidden;
            Func<int, Visibility> multiSelectionTransform = count => count <= 1 ? Visibility.Hidden : Visibility.Visible;
            string cbusDeviceBulkEditMessage = $"{CBus.Language.PropertyEditor.MultipleDeviceSelectionPEViewInfo1}" + Environment.NewLine + Environment.NewLine + $"{CBus.Language.PropertyEditor.MultipleDeviceSelectionPEViewInfo2}";
            string daliDeviceBulkEditMessage = $"{CBus.Language.PropertyEditor.MultipleDeviceSelectionPEViewInfo1}";
            // An empty collection gives an empty message. If the first object is a DaliDevice,
            // only the first info line is used. Otherwise both lines are joined by a blank line.
            Func<DynamicData.Binding.IObservableCollection<IPropertyEditorObject>, string> multiSelectionMessageTransform = dataObject =>
            dataObject.FirstOrDefault() == null ? string.Empty : dataObject.FirstOrDefault() is DaliDevice ? daliDeviceBulkEditMessage : cbusDeviceBulkEditMessage;

            disposables.Add(this.Bind(ViewModel,
              viewmodel => viewmodel.SearchText,
              view => view.PropertyEditorFilterTextBox.Text));


            disposables.Add(this.Bind(ViewModel,
            viewmodel => viewmodel.SelectedTab,
            view => view.MainTabControl.SelectedIndex));

            disposables.Add(this.BindCommand(ViewModel,
             viewmodel => viewmodel.ResetDevice,
            view => view.PropertyResetBtn));

            disposables.Add(this.OneWayBind(ViewModel,
               viewmodel => viewmodel.CategoryModelSortComparer,
               view => view.PropertyEditorGrid.SortComparer));
            // The grid's editors are replaced wholesale whenever the view model's collection
            // instance changes. Clearing before adding keeps editors from an earlier collection
            // from piling up.
            disposables.Add(this.WhenAnyValue(v => v.ViewModel.CategoryEditors)
                .ObserveOnDispatcher().Subscribe(collection =>
                {
                    PropertyEditorGrid.CategoryEditors.Clear();
                    PropertyEditorGrid.CategoryEditors.AddRange(collection);
                }));
            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.DataObjects,
                view => view.PropertyEditorGrid.DataObjects));
            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.IsPropertyEditorReadOnly,
                view => view.PropertyEditorGrid.IsReadOnly));
            disposables.Add(this.Bind(ViewModel, viewmodel => viewmodel.DataObjectDisplayName,
                view => view.PropertyNameTextBox.Text));
            disposables.Add(this.Bind(ViewModel, viewmodel => viewmodel.DataObjectEditableDeviceName,
                view => view.PropertyNameTextBox.IsEnabled));
            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.DataObjectDisplayType,
                view => view.PropertyTypeTextBox.Text));

            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.Tabs,
              view => view.MainTabControl.ItemsSource));

            disposables.Add(this.BindCommand(ViewModel, viewmodel => viewmodel.Save,
                view => view.Save));

            disposables.Add(this.BindCommand(ViewModel, viewmodel => viewmodel.Cancel,
                view => view.Cancel));

            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.SecondarySaveIsEnabled,
                view => view.SecondarySaveCheckbox.IsEnabled));

            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.SecondarySaveText,
                view => view.SecondarySaveCheckbox.Content));

            // Both visibility bindings read the same count with opposite transforms, so the grid
            // and the instruction text are never visible together.
            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.DataObjects.Count,
                view => view.MultipleDeviceSelectionInstructionTextBlock.Visibility, multiSelectionTransform));

            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.DataObjects.Count,
                view => view.PropertyEditorGrid.Visibility, singleSelectedOrNoneTransform));

            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.DataObjects,
                view => view.MultipleDeviceSelectionInstructionTextBlock.Text, multiSelectionMessageTransform));

            disposables.Add(this.OneWayBind(ViewModel, viewmodel => viewmodel.SecondarySaveIsVisible,
                view => view.SecondarySaveCheckbox.Visibility,
                v => v ? Visibility.Visible : Visibility.Collapsed));

            disposables.Add(this.Bind(ViewModel, viewmodel => viewmodel.SecondarySaveIsChecked,
                view => view.SecondarySaveCheckbox.IsChecked));

            // Tab visibility is recomputed only when HasTabs changes. A later change to Tabs alone
            // does not trigger it.
            disposables.Add(this.WhenAnyValue(x => x.ViewModel.HasTabs).Subscribe(x => UpdateTabs()));

            // A fresh menu is built for each request from the clicked item's top-level category
            // name.
            PropertyEditorGrid.Events().ItemMenuRequested
                .Subscribe(args =>
                {
                    var categoryName = GetCategoryName(args.Item);
                    args.Menu = CreateCustomContextMenu(categoryName);
                }).DisposeWith(disposables);
            Log.Trace("Exited CreateBindings");
        }

        /// <summary>
        /// Climbs the parent chain recursively until it reaches an item whose parent is the root,
        /// then returns that item's Name or Category. For example, a property two levels below a
        /// top-level category named Status returns Status. Null or unrecognised types return an
        /// empty string.
        /// </summary>
        private string GetCategoryName(object categoryModelFromArgs)
        {
            if (categoryModelFromArgs == null)
                return string.Empty;
            if (categoryModelFromArgs is PropertyEditorExtendedCategoryModel eCategoryModel)
            {
                if (eCategoryModel.Parent.IsRoot)
                    return eCategoryModel.Name;
                else
                    return GetCategoryName(GetParentCategory(categoryModelFromArgs: eCategoryModel));
            }
            else if (categoryModelFromArgs is PropertyEditorDynamicPropertyModel dynamicPropertyModel)
            {
                if (dynamicPropertyModel.Parent.IsRoot)
                    return dynamicPropertyModel.Category;
                else
                    return GetCategoryName(GetParentCategory(categoryModelFromArgs: dynamicPropertyModel));
            }
            else if (categoryModelFromArgs is PropertyEditorExtendedCategoryEditorModel eCategoryEditorModel)
            {
                if (eCategoryEditorModel.Parent.IsRoot)
                    return eCategoryEditorModel.Name;
                else
                    return GetCategoryName(GetParentCategory(categoryModelFromArgs: eCategoryEditorModel));
            }
            else if (categoryModelFromArgs is ActiproSoftware.Windows.Controls.Grids.PropertyData.MergedPropertyModel mCategoryModel)
            {
                if (mCategoryModel.Parent.IsRoot)
                    return mCategoryModel.Category;
                else
                    return GetCategoryName(GetParentCategory(categoryModelFromArgs: mCategoryModel));
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Uses the same four type cases as GetCategoryName. Each case must be added to both
        /// methods so that the climb does not stop early.
        /// </summary>
        private object GetParentCategory(object categoryModelFromArgs)
        {
            if (categoryModelFromArgs is PropertyEditorExtendedCategoryModel eCategoryModel)
                return eCategoryModel.Parent;
            else if (categoryModelFromArgs is PropertyEditorDynamicPropertyModel dynamicPropertyModel)
                return dynamicPropertyModel.Parent;
            else if (categoryModelFromArgs is PropertyEditorExtendedCategoryEditorModel eCategoryEditorModel)
                return eCategoryEditorModel.Parent;
            else if (categoryModelFromArgs is ActiproSoftware.Windows.Controls.Grids.PropertyData.MergedPropertyModel mCategoryModel)
                return mCategoryModel.Parent;
            else
                return null;
        }

        /// <summary>
        /// Always returns a menu, which is empty unless the category matches the localised status
        /// category name.
        /// </summary>
        private ContextMenu CreateCustomContextMenu(string categoryName)
        {
            var ctxMenu = new ContextMenu();
            if (!string.IsNullOrEmpty(categoryName) && categoryName.Equals(CBus.Language.PropertyEditor.CategoryStatus))
            {
                var refreshStatus = new MenuItem { Header = CBus.Language.PropertyEditor.RefreshStatus };
                refreshStatus.Events().Click
                    .Subscribe(args =>
                    {
                        // The view model is null-checked because the click can fire after the view
                        // model has been replaced.
                        ViewModel?.UpdatePEAsync();
                    }).DisposeWith(disposables);
                ctxMenu.Items.Add(refreshStatus);
            }
            return ctxMenu;
        }

        private void UpdateTabs()
        {
            // The tab control is collapsed, not just hidden, when tabs are turned off or the list
            // is empty, so it takes no layout space.
            MainTabControl.Visibility = ViewModel.HasTabs && ViewModel.Tabs.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only the paste dialog type with a non-null first parameter is handled. Other requests
        /// leave the output unset here.
        /// </summary>
        private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow()");
            if (interaction == null)
            {
                Log.Error("Parameter interaction is null");
                return;
            }
            if (interaction.Input.WindowType == SecondaryWindow.PasteForPEDialog && interaction.Input.WindowParameters.FirstOrDefault() != null)
            {
                var parameters = interaction.Input.WindowParameters;
                // Parameters are matched by type, not position. The first entry-row list is taken
                // as the pasted entries and the last as the existing ones, so the caller must pass
                // them in that order. With only one such list, both names refer to it.
                var pasteLocation = parameters.OfType<Range>().FirstOrDefault();
                var pastedEntryIndexes = parameters.OfType<IEnumerable<int>>().FirstOrDefault();
                var newEntries = parameters.OfType<IEnumerable<IEntryRowModel>>().FirstOrDefault();
                var existingEntries = parameters.OfType<IEnumerable<IEntryRowModel>>().LastOrDefault();
                var pasteNodeType = parameters.OfType<CommissionPasteNodeType>().FirstOrDefault();
                // Any missing entry list, or an empty index list, answers false without opening
                // the dialog.
                if (newEntries == null || existingEntries == null || !pastedEntryIndexes.Any())
                {
                    Log.Warn($"HandleDisplaySecondaryWindow - unable to parse pasted and exisitng entries");
                    interaction.SetOutput(false);
                    return;
                }
                var newEntryVm = newEntries.Select(x => new EntryRowModel(x)).ToList();
                var oldEntryVm = existingEntries.Select(x => new EntryRowModel(x)).ToList();
                var conflictResolutionVM = new MultipleEntryConflictViewModel(pasteLocation, pastedEntryIndexes, newEntryVm, oldEntryVm, null, pasteNodeType, SecondaryWindow.PasteForPEDialog);

                // The dialog is owned by this view's window, so it stays on top of it and blocks
                // it while open.
                var window = new MultipleEntryConflictWindow
                {
                    ViewModel = conflictResolutionVM,
                    Owner = Window.GetWindow(this)
                };
                // A confirmed dialog returns FinalEntries, but only if the user kept at least one
                // entry. Cancelling, or confirming an empty result, answers false.
                if (window.ShowDialog() == true)
                {
                    if (window.ViewModel.FinalEntries.Any())
                    {
                        interaction.SetOutput(window.ViewModel.FinalEntries);
                    }
                    else
                    {
                        Log.Warn($"HandleDisplaySecondaryWindow - unable to parse output");
                        interaction.SetOutput(false);
                    }
                }
                else
                {
                    interaction.SetOutput(false);
                }
            }
            Log.Trace("Exited HandleDisplaySecondaryWindow()");
        }
    }
}
