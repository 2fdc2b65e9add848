/*
 * Represents the PP LOCK request, built from a lock name and a network address. ToString places
 * both after the base prefix in that order. CheckResponse maps the reply's numeric code: 200
 * clears the error fields and sets Success, and every other code becomes Failure carrying the code
 * and message from SplitResponse.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PPLockCommand : CGateCommand
    {
        #region Constructors
        public PPLockCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The constructor arguments come in the same order as the two values in the command line.
        /// </summary>
        public PPLockCommand(string lockname, string networkaddress) : base()
        {
            this.Log.Trace("Entered constructor (lockname) (networkaddress)");

            this.LockName = lockname;
            this.NetworkAddress = networkaddress;

            this.Log.Trace("Exited constructor (lockname) (networkaddress)");
        }

        #endregion Constructors

        #region Public Properties

        public string LockName { get; set; }
        public string NetworkAddress { get; set; }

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

                // Any code other than 200 lands here, including codes that other commands treat as
                // leaving the state unchanged, so one such reply is enough to mark this command
                // failed.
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
                // Null properties interpolate as empty text, so an unset LockName leaves two
                // adjacent spaces before the address rather than throwing.
                return $"{base.ToString()} PP LOCK {this.LockName} {this.NetworkAddress}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
