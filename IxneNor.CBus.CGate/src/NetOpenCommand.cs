/*
 * Composes a NET OPEN request that addresses a network inside a project and judges the reply. The
 * two values come from the constructor or the setters. ToString() joins them into a path-style
 * argument, and CheckResponse records the outcome in the inherited Result, ErrorCode and
 * ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class NetOpenCommand : CGateCommand
    {
        #region Constructors
        public NetOpenCommand()
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The project name is the first parameter even though the network address is assigned
        /// first. The order of assignment does not affect the output.
        /// </summary>
        public NetOpenCommand(string projectname, int networkaddress)
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.NetworkAddress = networkaddress;
            this.ProjectName = projectname;
            this.Log.Trace("Exited constructor");
        }
        #endregion

        #region Interface Properties

        public int NetworkAddress
        {
            get;
            set;
        }

        public string ProjectName
        {
            get;
            set;
        }
        #endregion

        #region Interface Methods
        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // Only 200 is success. Every other code is Failure with its message kept.
            switch (errorCode)
            {
                case 200: // Status report that echoes command
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                default:
                    this.Result = CommandResult.Failure;
                    this.ErrorCode = errorCode;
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
                // The argument takes the form //project/network. Project P and network 254 give
                // "NET OPEN //P/254". After the parameterless constructor, the null name and the
                // address 0 give "NET OPEN ///0".
                return $"{base.ToString()} NET OPEN //{ProjectName}/{NetworkAddress}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
        #endregion
    }
}
