namespace IxneNor.CBus.CGate.CommandApi.Commands
{
	/// <summary>
	/// Command used to synchronise state of platform registers
	/// </summary>
	public class PSyncCommand : CGateCommand
	{
        /// <summary>
        /// Leaves UnitAddress null, so it must be set before ToString.
        /// </summary>
        public PSyncCommand ()
        {
        }

		public PSyncCommand(string unitpath) 
        {
            UnitAddress = unitpath;
        }

		public string UnitAddress { get; set; }

		/// <summary>
		/// Override the ToString function in order to create the command string and insert the
		/// specific values into it.
		/// </summary>
		/// <returns>The command string ready to transmit to C-Gate</returns>
		public override string ToString()
		{
			Log.Trace("Entered ToString()");
			try
			{
				// Builds "P do //u psync \r\n", with a space before the CRLF.
				return base.ToString() + " do " + UnitAddress + " psync " + "\r\n";
			}
			finally
			{
				Log.Trace("Exited ToString()");
			}
		}

		/// <summary>
		/// Check the response sent by C-Bus so we know if this command was successful or not
		/// </summary>
		/// <param name="response">Response from C-Bus</param>
		public override void CheckResponse(string response)
		{
			Log.Trace("Entered CheckResponse()");
			SplitResponse(response, out int errorCode, out string errorMessage);
			switch (errorCode)
			{
                // Success is 202 here, not 200; a plain 200 reply counts as failure.
                case 202: // Object status response
					Result = CommandResult.Success;
					ErrorCode = -1;
					ErrorMessage = string.Empty;
					break;
				default:
					Result = CommandResult.Failure;
					ErrorCode = errorCode;
					ErrorMessage = errorMessage;
					break;
			}
			Log.Trace("Exited CheckResponse()");
		}
	}
}
