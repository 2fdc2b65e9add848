using System.Linq.Expressions;

using NLog;

using NLog.Fluent;

using ReactiveUI;

namespace IxneNor.CBus.Models
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Maintain Model state and provide facility for Logging.
    /// </summary>
    public class BaseModel : ReactiveObject, IModifiable
    {
        /// <summary>
        /// Nothing in this class sets or clears this flag; it changes only through the IsModified
        /// setter.
        /// </summary>
        private bool ismodified;
        /// <summary>
        /// Created on the first read of Log and then reused for the life of the instance.
        /// </summary>
        private Logger? logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseModel" /> class.
        /// </summary>
        public BaseModel()
        {
            
        }

        /// <summary>
        /// Gets indicates if the model has been modified since it was deserialised or since IsModified was last set.
        /// </summary>
        [Browsable(false)]
        public bool IsModified
        {
            get => ismodified;
            set
            {
                // Notifies only when the value differs, so setting true twice raises a single
                // change.
                this.RaiseAndSetIfChanged(ref ismodified, value);
            }
        }

        /// <summary>
        /// Gets the NLog Logger.
        /// </summary>
        [Browsable(false)]
        public Logger Log =>
            logger ?? (logger = GetClassLogger());

        /// <summary>
        /// Gets the NLog Logger.
        /// </summary>
        /// <returns>
        /// NLog Logger.
        /// </returns>
        public virtual Logger GetClassLogger()
        {
            // Named by the runtime type's short name, so a derived model logs under its own class
            // name. Two classes with the same name in different namespaces share one logger.
            return LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Re-declared only to attach Browsable(false), hiding these from property grids; they
        /// still return the base streams.
        /// </summary>
        [Browsable(false)]
        public new IObservable<IReactivePropertyChangedEventArgs<IReactiveObject>> Changed => base.Changed;

        [Browsable(false)]
        public new IObservable<IReactivePropertyChangedEventArgs<IReactiveObject>> Changing => base.Changing;

        [Browsable(false)]
        public new IObservable<Exception> ThrownExceptions => base.ThrownExceptions;
    }
}
