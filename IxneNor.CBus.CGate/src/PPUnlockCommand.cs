/*
 * Represents the PP UNLOCK request, which carries a single lock name. ToString appends the name
 * after the base prefix and ends the line with CRLF. CheckResponse turns reply code 200 into
 * Success with ErrorCode -1 and an empty message, and any other code into Failure holding the
 * values SplitResponse extracted.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PPUnlockCommand : CGateCommand
    {
        #region Constructors
        public PPUnlockCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Only the lock name is needed. The parameterless constructor leaves it null, which
        /// ToString writes as nothing.
        /// </summary>
        public PPUnlockCommand(string lockname) : base()
        {
            this.Log.Trace("Entered constructor (lockname)");

            this.LockName = lockname;

            this.Log.Trace("Exited constructor (lockname)");
        }

        #endregion Constructors

        #region Public Properties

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

            try
            {
                // Example: LockName "lk" produces the base prefix followed by " PP UNLOCK lk\r\n".
                return $"{base.ToString()} PP UNLOCK {this.LockName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
