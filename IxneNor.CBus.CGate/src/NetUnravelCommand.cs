/*
 * Builds a NET UNRAVEL request for a network, optionally with MATCHDB, and classifies the reply.
 * Its single constructor rejects a missing network address. The properties remain settable
 * afterwards. CheckResponse records Success or Failure in the inherited fields, or leaves them
 * untouched for one code.
 */
using System;

namespace IxneNor.CBus.CGate.CommandApi
{
    public class NetUnravelCommand : CGateCommand
    {
        #region Constructors

        public NetUnravelCommand(string networkaddress, bool matchdb)            
        {
            this.Log.Trace("Entered NetUnravelCommand constructor (networkaddress)");
            // Both null and empty strings are rejected, and both throw ArgumentNullException. A
            // whitespace-only address passes this check.
            if (string.IsNullOrEmpty(networkaddress))
            {
                throw new ArgumentNullException("networkaddress");
            }

            this.NetworkAddress = networkaddress;
            this.MatchDb = matchdb;
            this.Log.Trace("Exited NetUnravelCommand constructor (networkaddress)");
        }

        #endregion

        #region Interface Properties
        /// <summary>
        /// The check in the constructor does not cover later assignments through this setter.
        /// </summary>
        public string NetworkAddress
        {
            get;
            set;
        }

        public bool MatchDb
        {
            get;
            set;
            }

        #endregion

        #region Interface Methods
        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered NetUnravelCommand.CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // 200 sets Success, 120 leaves the outcome fields as they were, and every other code
            // sets Failure with the reply's code and message.
            switch (errorCode)
            {
                case 200:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 120: // Occurs when the command is cancelled before completion
                    break;
                default:
                    this.Result = CommandResult.Failure;
                    this.ErrorCode = errorCode;
                    this.ErrorMessage = errorMessage;
                    break;
            }

            this.Log.Trace("Exited NetUnravelCommand.CheckResponse()");
        }


        public override string ToString()
        {
            this.Log.Trace("Entered NetUnravelCommand.ToString()");
            try
            {                
                // With MatchDb set, network N gives "NET UNRAVEL N MATCHDB \r\n". Without it, the
                // result is "NET UNRAVEL N  \r\n". The template always adds one space before the
                // line ending.
                string parMatchDb = this.MatchDb? "MATCHDB":"";
                return $"{base.ToString()} NET UNRAVEL {NetworkAddress} {parMatchDb} \r\n";
            }
            finally
            {
                this.Log.Trace("Exited NetUnravelCommand.ToString()");
            }
        }

        #endregion
    }
}
