namespace IxneNor.CBus.CGate.CommandApi.Commands
{
	/// <summary>
	/// The calculator test will trigger the server unit (unit=0) to repeatedly apply 
	/// the group address of the target unit to all 256 group numbers from 0 to 255 inclusive. 
	/// Output and voltage panel buttons (if any) drivemeasuring relays to operate for 
	/// several seconds, after which they revert to Automatic. 
	/// A device which measures voltage or power and echoes data onto the CBus is suitable 
	/// as a target unit. C-Gate, itself does not issue such messages.
	/// </summary>
	public class CalculatorTestCommand : CGateCommand
	{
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
				// With base text P and NetworkAddress 254 this gives "P CALCULATOR TEST 254\r\n";
				// the CRLF ends the command line.
				return $"{base.ToString()} CALCULATOR TEST {NetworkAddress}\r\n";
			}
			finally
			{
				Log.Trace("Exited ToString()");
			}
		}

		/// <summary>
		/// Creates the command for the given network address
		/// </summary>
		public CalculatorTestCommand(int networkAddress)
		{
			NetworkAddress = networkAddress;
		}

		public int NetworkAddress { get; }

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
				// Success here is code 134, not 200 as in the other commands, so a 200 reply
				// counts as failure.
				case 134:
					Result = CommandResult.Success;
					// -1 marks "no error" after a success.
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
