/*
 * Represents the PP START request, which names a session and a lock. Construction only stores the
 * two names, and ToString emits them after the base prefix. CheckResponse records Success for code
 * 200, and Failure with the reported code and message for anything else. The entry and exit of
 * each member are written to the trace log.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PPStartCommand : CGateCommand
    {
        #region Constructors
        public PPStartCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The sessionname argument comes first in the command line and lockname second, matching
        /// the parameter order.
        /// </summary>
        public PPStartCommand(string sessionname, string lockname) : base()
        {
            this.Log.Trace("Entered constructor (sessionname) (lockname)");

            this.SessionName = sessionname;
            this.LockName = lockname;

            this.Log.Trace("Exited constructor (sessionname) (lockname)");
        }

        #endregion Constructors

        #region Public Properties

        public string SessionName { get; set; }
        public string LockName { get; set; }

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
                case 200:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                // On failure ErrorCode keeps the reported code, so callers can tell replies apart;
                // on success it holds -1 instead.
                default:
                    this.Result = CommandResult.Failure;
                    this.ErrorCode = errorNumber;
                    this.ErrorMessage = errorMessage;
                    break;
            }

            this.Log.Trace("Exited CheckResponse()");
        }

        public override string ToString()
        {
            this.Log.Trace("Entered ToString()");

            // The finally block writes the exit trace after the return value is computed, so the
            // entry and exit messages stay paired even if base.ToString throws.
            try
            {
                return $"{base.ToString()} PP START {this.SessionName} {this.LockName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
