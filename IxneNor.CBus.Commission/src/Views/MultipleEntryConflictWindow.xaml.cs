/*
 * Sets up the paste-conflict dialog each time it is activated. It first loads the view model's
 * texts, then binds them one way to the title, header, description and confirm button, and shows
 * the conflicts in the grid. It also wires the Paste, Skip and Cancel buttons to their commands
 * and copies the view model's dialog result into the window, which ends the dialog.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Windows;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for MultipleEntryConflictWindow.xaml
    /// </summary>
    public partial class MultipleEntryConflictWindow
    {

        public MultipleEntryConflictWindow()
        {
            InitializeComponent();

            this.WhenActivated(disposable => this.ViewActivated(disposable));
        }

        /// <summary>
        /// Method to bind the views to view models as part of window activation performed each time window opens.
        /// </summary>
        private void ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace("Entered ViewActivated()");

            // This runs on every activation, before any binding is made, so the bindings pick up
            // the freshly loaded texts.
            ViewModel.LoadBindingTexts();

            disposable(this.OneWayBind(ViewModel, vm => vm.Title, v => v.Title));
            disposable(this.OneWayBind(ViewModel, vm => vm.Header, v => v.PasteConflictTextBlock.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.Description, v => v.ConflictDescription.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.ConfirmationButtonText, v => v.PasteButton.Content));

            disposable(this.OneWayBind(ViewModel, vm => vm.DisplayConflicts, v => v.ConflictDataGrid.ItemsSource));

            disposable(this.BindCommand(ViewModel, vm => vm.Paste, v => v.PasteButton));
            disposable(this.BindCommand(ViewModel, vm => vm.Skip, v => v.SkipButton));
            disposable(this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton));

            // WhereNotNull skips the initial null, so the window's DialogResult is only set once a
            // command gives a result.
            disposable(
                this.WhenAnyValue(v => v.ViewModel!.DialogResult)
                    .WhereNotNull()
                    .Subscribe(result => DialogResult = result)
            );

            Log.Trace("Exited ViewActivated()");
        }

    }
}
