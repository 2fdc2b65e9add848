/*
 * Summary view for device key-input sequences. Each time the view activates, it shows the view
 * model's used-sequences text, binds the manager button to a command, and registers a handler for
 * secondary-window requests. A request for the sequence manager opens a modal manager window and
 * returns that window's view model output to the caller. Everything registered at activation is
 * disposed when the view deactivates.
 */
using System.Windows;
using NLog;
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Core;
using IxneNor.CBus.Commission.ViewModels;
using System.Reactive.Disposables;

namespace IxneNor.CBus.Commission.Views
{
    public partial class NccKeyInputSequenceSummaryControl : BaseReactiveCompositePropertyView<BaseSequenceSummaryVM, ValidatableDevice>
    {
        public NccKeyInputSequenceSummaryControl()
        {
            Log.Trace("Entered NccKeyInputSequenceSummaryControl");
            InitializeComponent();

            // ReactiveUI calls ViewActivated on every activation and disposes whatever is added to
            // d on deactivation, so the bindings are rebuilt each time.
            this.WhenActivated(ViewActivated);

            Log.Trace("Exited NccKeyInputSequenceSummaryControl");
        }

        public void ViewActivated(CompositeDisposable d)
        {
            Log.Trace("Entered ViewActivated");
            base.ViewActivated(d);

            // Because the handler is disposed with d, a deactivated view stops answering window
            // requests.
            Interactions.DisplaySecondaryWindow.RegisterHandler(i => HandleDisplaySecondaryWindow(i)).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.UsedSequences, v => v.DeviceSequencesUsedTextBlock.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.ManageSequencesWindow, v => v.SequenceManagerButton)
                .DisposeWith(d);

            Log.Trace("Exited ViewActivated");
        }

        private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object?> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow");

            // Only a manager request carrying exactly one argument of the expected type is
            // handled. Any other request leaves the output unset, so ReactiveUI passes it on to
            // handlers registered earlier.
            if (interaction.Input.WindowType == SecondaryWindow.NccKeyInputSequenceManager &&
                interaction.Input.WindowParameters.Length == 1 &&
                interaction.Input.WindowParameters[0] is NccKeyInputSequenceManagerWindowArgs windowArgs)
            {
                // The owner window keeps the dialog above this control's window.
                var owner = Window.GetWindow(this);
                var vm = new NccKeyInputSequenceManagerViewModel(windowArgs);
                var win = new NccKeyInputSequenceManagerWindow
                {
                    ViewModel = vm,
                    Owner = owner
                };
                var result = win.ShowDialog();
                // The output is read from the view model after the dialog closes, whatever the
                // dialog result was.
                interaction.SetOutput(vm.GetOutput());
            }

            Log.Trace("Exited HandleDisplaySecondaryWindow");
        }
    }
}
