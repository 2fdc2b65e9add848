namespace IxneNor.CBus.CGate.CommandApi
{
	/// <summary>
	/// The result of executing the command string
	/// </summary>
	public enum CommandResult
	{
		/// <summary>
		/// Command has not been executed
		/// </summary>
		None,

		/// <summary>
		/// Command is currently executing
		/// </summary>
		Executing,

		/// <summary>
		/// Command has executed successfully
		/// </summary>
		Success,

		/// <summary>
		/// The command failed to execute on C-Gate
		/// </summary>
		Failure,

		/// <summary>
		/// Command has timedout waiting for a response from C-Gate
		/// </summary>
		Timeout,

		/// <summary>
		/// The operation got cancelled.
		/// </summary>
		Cancelled,

		/// <summary>
		/// InvalidResponse is 6 and NoRecordsFound is 7; inserting an entry above them shifts both
		/// stored numbers.
		/// </summary>
		InvalidResponse,

		/// <summary>
		/// No records were found.
		/// </summary>
		NoRecordsFound
	}
}
