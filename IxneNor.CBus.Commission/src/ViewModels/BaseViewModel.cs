using System;
using System.Reactive;
using System.Reactive.Disposables;
using NLog;
using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class BaseViewModel : ReactiveObject, IActivatableViewModel, IDisposable
    {
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        // Some other disposables that might exist in the model
        protected readonly CompositeDisposable _modelDisposable;

        // Some disposables that exist only in relation to the page
        protected CompositeDisposable _viewDisposable;

        // Allow us to track whether or not this has been disposed
        private bool disposed;

        private bool isbusy;
        private bool ismodified;
        private string busymessage;
        private Logger logger;

        public string BusyMessage
        {
            get => busymessage;
            set => this.RaiseAndSetIfChanged(ref busymessage, value);
        }

        public string HelpLink
        {
            get => GetHelpLink();
        }

        public bool IsBusy
        {
            get => isbusy;
            set => this.RaiseAndSetIfChanged(ref isbusy, value);
        }

        public bool IsModified {
            // Reads through the virtual method so derived classes can compute the flag; the setter
            // still updates only the stored field.
            get => GetIsModified();
            set => this.RaiseAndSetIfChanged(ref ismodified, value);
        }

        public virtual bool GetIsModified()
        {
            return ismodified;
        }

        /// <summary>
        /// Returns the NLog logger to use for this class.
        /// Internally initializes the logger only once as a performace optimization,
        /// so the getter cost is negligible, e.g. don't cache this property since it will be called only a couple of times at runtime.
        /// </summary>
        public Logger Log
        {
            get
            {
                // Created on first read and reused, so later reads return the same instance.
                if (logger == null)
                {
                    logger = GetClassLogger();
                }
                return logger;
            }
        }

        /// <summary>
        /// Log is read here, so the virtual GetClassLogger runs before any derived constructor
        /// body; overrides must not rely on state that a derived constructor sets.
        /// </summary>
        public BaseViewModel()
        {
            Log.Trace("Entered constructor");

            _modelDisposable = new CompositeDisposable();

            // ReactiveUI calls ViewActivated on each activation with a fresh disposable set that
            // it disposes on deactivation.
            this.WhenActivated(ViewActivated);

            Log.Trace("Exited constructor");
        }

        protected virtual void ViewActivated(CompositeDisposable viewDisposable)
        {
            Log.Trace("Entered Virtual ViewActivated");

            // Only the most recent activation's set is kept, and Dispose releases that one.
            _viewDisposable = viewDisposable;

            Log.Trace("Exited Virtual ViewActivated");
        }

        public virtual void CancelChanges()
        {

        }

        /// <summary>
        /// Returns the NLog logger to use for this class.
        /// By default a logger named after the runtime type is returned.
        /// </summary>
        public virtual Logger GetClassLogger()
        {
            // Named after the runtime type, so a derived view model logs under its own class name,
            // e.g. "CBusControllerAuthenticationViewModel" rather than "BaseViewModel".
            return LogManager.GetLogger(this.GetType().Name);
        }

        public virtual string GetHelpLink()
        {
            return string.Empty;
        }

        public virtual bool HasUnsavedChanges()
        {
            return false;
        }

        public virtual void SaveChanges()
        {
        }

        public virtual void SetServicesForUnitTesting(params object[] services)
        {

        }

        #region Disposing

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (disposed)
                return;

            if (disposing)
            {
                Activator?.Dispose();
                _modelDisposable?.Dispose();
                _viewDisposable?.Dispose();
            }

            disposed = true;
        }

        #endregion
    }
}
