using System.Collections.Generic;
using System.Threading.Tasks;
using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Modal window view model parent class.
    /// </summary>
    public abstract class GenericModalWindowVM : ValidatableViewModel
    {
        /// <summary>
        /// OperationSuccess and OperationFailed are separate flags. This base class does not keep
        /// them exclusive, so a subclass must set both together.
        /// </summary>
        private string windowtitle;

        private string iconname;

        private string windowcaption;

        private string messagetext;

        private string buttonText;

        private bool operationsuccess;

        private bool operationfailed;

        /// <summary>
        /// OperationCompleted and SpinnerDisplay are plain settable values here. Any link to the
        /// success and failure flags has to be kept by the subclass.
        /// </summary>
        private bool operationcompleted;

        private bool spinnerdisplay;

        private object returnvalue;

        /// <summary>
        /// To be overriden in child class and executed from WindowLoaded to call other methods which can be executed prior
        /// window load.
        /// </summary>
        public abstract Task PreWindowLoadExecution(IEnumerable<object> parameters);

        /// <summary>
        /// Gets or Sets Window Title property value.
        /// </summary>
        public string WindowTitle
        {
            get => windowtitle;
            // RaiseAndSetIfChanged notifies only when the new value differs, so assigning the same
            // value again raises no change event.
            set => this.RaiseAndSetIfChanged(ref windowtitle, value);
        }

        /// <summary>
        /// Gets or sets the IconName property value.
        /// </summary>
        public string IconName
        {
            get => iconname;
            set => this.RaiseAndSetIfChanged(ref iconname, value);
        }

        /// <summary>
        /// Gets or Sets the WindowCaption property value.
        /// </summary>
        public string WindowCaption
        {
            get => windowcaption;
            set => this.RaiseAndSetIfChanged(ref windowcaption, value);
        }

        /// <summary>
        /// Gets or Sets the Message property value.
        /// </summary>
        public string Message
        {
            get => messagetext;
            set => this.RaiseAndSetIfChanged(ref messagetext, value);
        }

        /// <summary>
        /// Gets or Sets the ButtonText property value.
        /// </summary>
        public string ButtonText
        {
            get => buttonText;
            set => this.RaiseAndSetIfChanged(ref buttonText, value);
        }

        /// <summary>
        /// Gets or Sets the OperationSuccess property value.
        /// </summary>
        public bool OperationSuccess
        {
            get => operationsuccess;
            set => this.RaiseAndSetIfChanged(ref operationsuccess, value);
        }

        /// <summary>
        /// Gets or Sets the OperationFailed property value.
        /// </summary>
        public bool OperationFailed
        {
            get => operationfailed;
            set => this.RaiseAndSetIfChanged(ref operationfailed, value);
        }

        /// <summary>
        /// Gets or Sets the OperationCompleted property value.
        /// </summary>
        public bool OperationCompleted
        {
            get => operationcompleted;
            set => this.RaiseAndSetIfChanged(ref operationcompleted, value);
        }

        /// <summary>
        /// Gets or Sets the SpinnerDisplay property value.
        /// </summary>
        public bool SpinnerDisplay
        {
            get => spinnerdisplay;
            set => this.RaiseAndSetIfChanged(ref spinnerdisplay, value);
        }

        /// <summary>
        /// Gets the ReturnValue property value.
        /// </summary>
        public object ReturnValue
        {
            get => returnvalue;
            // Only subclasses can set the result. It stays null until one records a value, so
            // readers must treat null as "no result".
            protected set => this.RaiseAndSetIfChanged(ref returnvalue, value);
        }

        /// <summary>
        /// Used for success state display
        /// </summary>
        protected string successIcon = "notification_ok_wired";

        /// <summary>
        /// Used for error state display
        /// </summary>
        protected string errorIcon = "notification_error_plain";

        public GenericModalWindowVM()
        {
            ReturnValue = null;
        }
    }
}
