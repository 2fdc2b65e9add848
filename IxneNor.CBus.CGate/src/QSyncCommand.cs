/*
 * Represents a DO ... QSYNC request for one unit address. ToString places the address between DO
 * and QSYNC after the base prefix. CheckResponse uses code 202 for Success, leaves all result
 * fields unchanged on 120, and records any other code as Failure with the reported code and
 * message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class QSyncCommand : CGateCommand
    {
        #region Constructors
        public QSyncCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The parameter named unitpath is stored in UnitAddress.
        /// </summary>
        public QSyncCommand(string unitpath) : base()
        {
            this.Log.Trace("Entered constructor (unitpath)");

            this.UnitAddress = unitpath;

            this.Log.Trace("Exited constructor (unitpath)");
        }

        #endregion Constructors

        #region Public Properties

        public string UnitAddress { get; set; }

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
                // Success here is code 202, not the 200 that most neighbouring commands use.
                case 202:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                // Code 120 leaves Result, ErrorCode and ErrorMessage as they were, so an earlier
                // outcome survives this reply.
                case 120:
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
                // A space sits between QSYNC and CRLF, so the line ends "QSYNC \r\n".
                return $"{base.ToString()} DO {this.UnitAddress} QSYNC \r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
