namespace IxneNor.CBus.CGate.CommandApi.Commands
{
	/// <summary>
	/// Command used to convert a unit in the C-Gate project database
	/// </summary>
	public class ConvertUnitCommand : CGateCommand
	{
		/// <summary>
		/// Leaves all three properties null, and null interpolates as empty text, so they must be
		/// set before ToString.
		/// </summary>
		public ConvertUnitCommand () { }

		/// <summary>
		/// Used to instantiate the object in one command
		/// </summary>
		/// <param name="parametersaddress">Address of the unit parameters</param>
		/// <param name="unittype">Unit type</param>
		/// <param name="catalogue">Catalogue</param>
		public ConvertUnitCommand(string parametersaddress, string unittype, string catalogue)
		{
			Log.Trace("Entered constructor (ConvertUnitCommand)");
			ParameterAddress = parametersaddress;
			UnitType = unittype;
			Catalogue = catalogue;
			Log.Trace("Exited constructor (ConvertUnitCommand)");
		}

		public string ParameterAddress { get; set; }

		public string UnitType { get; set; }

		public string Catalogue { get; set; }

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
				// The "1" after CONVERT is always sent; only the three properties vary, e.g. "P
				// CONVERTUNIT CONVERT 1 a t c\r\n".
				return $"{base.ToString()} CONVERTUNIT CONVERT 1 {ParameterAddress} {UnitType} {Catalogue}\r\n";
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
				// Only 200 counts as success; the error code is reset to -1 and the message
				// cleared.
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
