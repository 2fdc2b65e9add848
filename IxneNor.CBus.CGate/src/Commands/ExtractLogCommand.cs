namespace IxneNor.CBus.CGate.CommandApi.Commands
{
	/// <summary>
	/// Command used to extract the logs
	/// </summary>
	public class ExtractLogCommand : CGateCommand
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="days">The number of days of logs to extract.</param>
		/// <param name="destinationPath">The path to extract the logs to.</param>
		public ExtractLogCommand(int days, string destinationPath)
		{
			Log.Trace("Entered constructor (days, destinationPath)");
			Days = days;
			DestinationPath = destinationPath;
			Log.Trace("Exited constructor (days, destinationPath)");
		}

		public int Days { get; set; }

		public string DestinationPath { get; set; }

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
				// Days 7 and path /logs give "P LOG EXTRACT 7 /logs\r\n". DestinationPath is
				// inserted unquoted, so a space in it splits it into two fields.
				return $"{base.ToString()} {CGateCommandStrings.LogExtract} {Days} {DestinationPath}\r\n";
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
				// Only 200 is success; every other code is copied into ErrorCode and ErrorMessage.
				case 200: // No errors occurred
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
