/*
 * Lists the objects that an unravel run on a live network reported as moved. On activation it
 * watches the network's UnravelResult change set, filters it to MOVED outcomes, and binds the
 * result into the collection the view shows. The count of that filtered set drives
 * UnravelledCount, which in turn enables Copy only when the count is above zero. Cancel sets
 * DialogResult to true. Both commands are created only on activation, so they stay null until the
 * view activates this model.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class UnravelResultsViewModel : ValidatableViewModel
    {
        private ObservableAsPropertyHelper<int> unravelledcountpropertyhelper;

        private bool? dialogresult;

        private readonly ObservableCollectionExtended<UnravelResult> unravelresults = new ObservableCollectionExtended<UnravelResult>();

        private int networkaddress;

        private ILiveNetworkService livenetworkservice;

        public UnravelResultsViewModel(ILiveNetworkService livenetworksvc, int networkaddr)
        {
            livenetworkservice = livenetworksvc ?? Locator.Current.GetService<ILiveNetworkService>();
            this.networkaddress = networkaddr;

            this.WhenActivated(dispose =>
            {
                ViewModelActivated(dispose);
                dispose(Disposable.Create(ViewModelDeactivated));
            });
        }

        /// <summary>
        /// The view must Activate the view model before the view model can start monitoring prevent memory leaks.
        /// </summary>
        /// <param name="d">Allows the caller to provide disposable objects to be disposed with the view model.</param>
        private void ViewModelActivated(Action<IDisposable> d)
        {
            // WhereNotNull waits until the live network exists. Switch moves to the new
            // UnravelResult set whenever the network entry is replaced.
            var unravelobservable = livenetworkservice.LiveNetworks.WatchValue(this.networkaddress).WhereNotNull()
                                                      .Select(network => network.UnravelResult.Connect()).Switch()
                                                      .Filter(result => result.Outcome == UnravelOutcome.MOVED); // show only unravelled objects

            // The binding subscription is handed to the activation scope, so it ends when the view
            // deactivates.
            d(unravelobservable.Bind(unravelresults)
                               .Subscribe());

            this.unravelledcountpropertyhelper = unravelobservable.Count().ToProperty(this, x => x.UnravelledCount);

            // Copy becomes enabled when UnravelledCount rises above zero and disabled again when
            // it returns to zero.
            var canExecute = this.WhenAnyValue(x => x.UnravelledCount, count => count > 0);

            Cancel = ReactiveCommand.Create(ExecuteCancel);
            Copy = ReactiveCommand.Create(ExecuteCopy, canExecute);
        }

        private void ViewModelDeactivated()
        {
            
        }

        public ObservableCollectionExtended<UnravelResult> UnravelResult
        {
            get { return unravelresults; }
        }

        public bool? DialogResult
        {
            get => dialogresult; set => this.RaiseAndSetIfChanged(ref dialogresult, value);
        }

        public int UnravelledCount
        {
            get => unravelledcountpropertyhelper.Value;
        }

        public ReactiveCommand<Unit, Unit> Cancel { get; internal set; }
        public ReactiveCommand<Unit, Unit> Copy { get; internal set; }

        private void ExecuteCancel()
        {
            Log.Trace("Entered ExecuteCancel");
            try
            {
                DialogResult = true;
            }
            finally
            {
                Log.Trace("Exited ExecuteCancel");
            }
        }

        private void ExecuteCopy()
        {
            Log.Trace("Entered ExecuteCopy");
            try
            {
                // Places each result's string form on its own line. For example, three moved
                // results produce three lines on the clipboard.
                var str = string.Join("\n", this.unravelresults);
                System.Windows.Clipboard.SetText(str);
            }
            finally
            {
                Log.Trace("Exited ExecuteCopy");
            }
        }
    }
}
