namespace IxneNor.CBus.CGate.CommandApi
{
	/// <summary>
	/// The priority level of the command selected from see C-Bus
	/// Toolkit 1.5 page 188
	/// </summary>
	public enum CommandPriority
	{
		/// <summary>
		/// Command will not have a delay so if there is a delay on the group
		/// and this command is selected to run then the delay will be ignored.
		/// </summary>
		Lowest,

		/// <summary>
		/// Command priority lower 3
		/// </summary>
		Lower3,

		/// <summary>
		/// Command priority lower 2
		/// </summary>
		Lower2,

		/// <summary>
		/// Command priority lower 1
		/// </summary>
		Lower1,

		/// <summary>
		/// The normal priority if this value is set it will allow the
		/// delays to work.
		/// </summary>
		Default,

		/// <summary>
		/// Command priority higher 1
		/// </summary>
		Higher1,

		/// <summary>
		/// Command priority higher 2
		/// </summary>
		Higher2,

		/// <summary>
		/// Command priority higher 3
		/// </summary>
		Higher3,

		/// <summary>
		/// Command priority higher 4
		/// </summary>
		Higher4,

		/// <summary>
		/// This command will override any other ramping command that is in progress.
		/// </summary>
		Highest,

		/// <summary>
		/// This command will not override any other ramping command that is in progress
		/// and will not send any status updates back.
		/// </summary>
		NoBackground
	}
}
