/*
 * Code-behind for a window that lists unravel results and their count. Every binding is made on
 * activation: the results fill the list view, the count fills a text run, and Cancel and Copy run
 * view model commands. The window closes itself once the view model sets any non-null
 * DialogResult.
 */
#region Using Directives

using System;

using System.Reactive.Linq;
using System.Windows;

using ReactiveUI;

using IxneNor.CBus.Commission.ViewModels;

#endregion

namespace IxneNor.CBus.Commission.Views
{
    public partial class UnravelResultWindow : BaseReactiveWindow<UnravelResultsViewModel>
    {
        #region Constructors

        public UnravelResultWindow()
        {
            this.InitializeComponent();

            this.WhenActivated(this.ViewActivated);
        }

        #endregion

        #region Methods

        private void ViewActivated(Action<IDisposable> disposables)
        {
            Log.Trace("Entered ViewActivated()");

            disposables(this.OneWayBind(this.ViewModel, vm => vm.UnravelResult, v => v.ResultListView.ItemsSource));
            disposables(this.OneWayBind(this.ViewModel, vm => vm.UnravelledCount, v => v.CountTextRun.Text));
            disposables(this.BindCommand(this.ViewModel, vm => vm.Cancel, v => v.CancelButton));
            disposables(this.BindCommand(this.ViewModel, vm => vm.Copy, v => v.CopyButton));
            // This subscription is added to the activation disposables, so it ends when the view
            // deactivates.
            disposables(this.WhenAnyValue(x => x.ViewModel.DialogResult)
                            .WhereNotNull().Subscribe(_ => base.Close()));
            Log.Trace("Exited ViewActivated()");
        }

        #endregion
    }
}
