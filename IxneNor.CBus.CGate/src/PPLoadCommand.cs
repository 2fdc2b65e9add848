/*
 * Represents the PP LOAD request. The constructors capture a session name, a source address and an
 * optional ALL flag. ToString turns these into one CRLF-terminated line after the base prefix.
 * CheckResponse reads the numeric code that SplitResponse extracts from a reply and records the
 * outcome in Result, ErrorCode and ErrorMessage. The properties are plain settable values, so they
 * can change between construction and ToString.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PPLoadCommand : CGateCommand
    {
        #region Constructors
        public PPLoadCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The all parameter defaults to false, so a caller that passes only two arguments gets the
        /// shorter command without ALL.
        /// </summary>
        public PPLoadCommand(string sessionname, string sourceaddress, bool all = false) : base()
        {
            this.Log.Trace("Entered constructor (sessionname) (sourceaddress)");

            this.SessionName = sessionname;
            this.SourceAddress = sourceaddress;
            this.All = all;

            this.Log.Trace("Exited constructor (sessionname) (sourceaddress)");
        }

        #endregion Constructors

        #region Public Properties

        public string SessionName { get; set; }
        public string SourceAddress { get; set; }
        public bool All { get; set; }

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
                // Code 200 is the only success code here, and ErrorCode is set to -1 rather than
                // to the reply code.
                case 200:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                // Code 120 changes nothing, so Result, ErrorCode and ErrorMessage keep whatever
                // values they held before this reply.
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
                if (this.All)
                {
                    // Example: SessionName "s1", SourceAddress "net1" and All true give the base
                    // prefix followed by " PP LOAD s1 net1 ALL\r\n".
                    return $"{base.ToString()} PP LOAD {this.SessionName} {this.SourceAddress} ALL\r\n";
                }
                else
                {
                    return $"{base.ToString()} PP LOAD {this.SessionName} {this.SourceAddress}\r\n";
                }
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
