using DynamicData;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Workspace whose title includes the network's tag name.
    /// </summary>
    public class DaliDevicesViewModel : BaseViewModel
    {
        private bool disposed;

        private ObservableAsPropertyHelper<string> titlepropertyhelper;

        /// <summary>
        /// The network address.
        /// </summary>
        private readonly int networkaddress;

        private readonly INetworkService networkservice;

        private readonly ISchedulerService schedulerservice;

        public string Title
        {
            get
            {
                // The helper holds the tag name, not the formatted title. Before activation the
                // helper is not yet created, so the tag name is left empty.
                return String.Format(Networks.DaliDeviceWorkspace_Title, titlepropertyhelper?.Value);
            }
        }

    public DaliDevicesViewModel(int networkaddr) 
        {
            networkaddress = networkaddr;
            networkservice = Locator.Current.GetService<INetworkService>();
            schedulerservice = Locator.Current.GetService<ISchedulerService>();

            this.WhenActivated(dispose =>
            {
                ViewModelActivated(dispose);
                dispose(Disposable.Create(ViewModelDeactivated));
            });
        }

        private void ViewModelActivated(Action<IDisposable> dispose)
        {
            // Registered under Title, so a tag-name change raises change notification for Title on
            // the dispatcher.
            titlepropertyhelper = networkservice.ObservableNetworksCache.WatchValue(networkaddress).Select(network => network.TagName).ToProperty(this, x => x.Title, scheduler: schedulerservice.Dispatcher);
            dispose(titlepropertyhelper);
            
        }

        private void ViewModelDeactivated()
        {
            Log.Trace("Entered (ViewModelDeactivated)");
            Log.Trace("Exited (ViewModelDeactivated)");
        }

        



        protected override void Dispose(bool disposing)
        {
            // Makes Dispose idempotent. Only the base class releases resources here.
            if (this.disposed)
            {
                return;
            }
            if (disposing)
            {
                // Dispose of any resources here, close streams, database connections, file etc.
            }

            // Call the appropriate methods to clean up unmanaged resources here.
            // If disposing is false, only the following code is executed.

            base.Dispose(disposing);
            this.disposed = true;
        }
    }
}
