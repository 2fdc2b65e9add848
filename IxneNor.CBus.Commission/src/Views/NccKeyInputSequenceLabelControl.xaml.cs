/*
 * Lets the user pick a key-input sequence label from a combo box and open a modal window that
 * manages those sequences. On activation it binds the combo box's items and selected value to the
 * view model, restores the view model's selected index whenever the items collection changes, and
 * connects the edit button to the view model's command. It also handles the DisplaySecondaryWindow
 * interaction. When that interaction asks for the sequence manager, it shows the manager as a
 * dialog and, if the user accepts, copies the chosen sequence's index back to the view model.
 */
using NLog;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using Splat;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using DynamicData.Binding;

namespace IxneNor.CBus.Commission.Views
{
    public partial class NccKeyInputSequenceLabelControl : BaseReactiveCompositePropertyView<BaseSequenceLabelVM, ValidatableDevice>
    {
        /// <summary>
        /// Resolved once from Splat's locator; its Dispatcher scheduler moves selection updates
        /// onto the UI thread.
        /// </summary>
        readonly ISchedulerService schedulerService;

        public NccKeyInputSequenceLabelControl()
        {
            Log.Trace("Entered NccKeyInputSequenceLabelControl");

            this.InitializeComponent();
            this.schedulerService = Locator.Current.GetService<ISchedulerService>();

            // Bindings exist only while the view is active and are disposed with the activation's
            // CompositeDisposable.
            this.WhenActivated(disposables => this.ViewActivated(disposables));

            Log.Trace("Exited NccKeyInputSequenceLabelControl");
        }

        protected void ViewActivated(CompositeDisposable d)
        {
            Log.Trace("Entered ViewActivated");

            base.ViewActivated(d);
            Interactions.DisplaySecondaryWindow.RegisterHandler(interaction => HandleDisplaySecondaryWindow(interaction)).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SequenceLabelsItemsSource, v => v.ComboBoxItem.ItemsSource).DisposeWith(d);
            // Only selection events that add an item push a value back to the view model, so a
            // cleared selection does not overwrite SelectedSequenceIndex.
            var comboSelectionChanged = this.ComboBoxItem.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0);
            this.Bind(ViewModel, vm => vm.SelectedSequenceIndex, v => v.ComboBoxItem.SelectedValue, comboSelectionChanged).DisposeWith(d);
            // A change to the items can clear the combo box's selection, so the view model's index
            // is reapplied after each collection change.
            ViewModel.SequenceLabelsItemsSource.ObserveCollectionChanges().ObserveOn(schedulerService.Dispatcher).Subscribe(_ => ComboBoxItem.SelectedValue = ViewModel.SelectedSequenceIndex).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ManageSequencesWindow, v => v.EditSequencesButton).DisposeWith(d);

            Log.Trace("Exited ViewActivated");
        }

        void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow");

            // Other window types or parameter shapes are ignored, and no output is set for them.
            if (interaction.Input.WindowType == SecondaryWindow.NccKeyInputSequenceManager && interaction.Input.WindowParameters.Length == 1
            && interaction.Input.WindowParameters[0] is NccKeyInputSequenceManagerWindowArgs args)
            {
                var currentWindow = Window.GetWindow(this);
                var secondaryWindowVM = new NccKeyInputSequenceManagerViewModel(args);
                var secondaryWindow = new NccKeyInputSequenceManagerWindow() { ViewModel = secondaryWindowVM, Owner = currentWindow };
                // Only an accepted dialog changes the selected index; the output is set either
                // way.
                if (secondaryWindow.ShowDialog().Value)
                    ViewModel.SelectedSequenceIndex = secondaryWindow.ViewModel.SelectedSequence.Index;
                interaction.SetOutput(secondaryWindowVM.GetOutput());
            }
            Log.Trace("Exited HandleDisplaySecondaryWindow");
        }
    }
}
