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
		NoBackground,

		// Names the callers use for the same levels.
		Priority0 = Lowest,
		/// <summary>
		/// Each alias shares its target's integer, so Background == Lowest is true, and ToString()
		/// on any alias may return any name of that value. Compare values, not names.
		/// </summary>
		Background = Lowest,
		EngineeringBackground = Lower2,
		ListDownlad = Lower2,
		LevelSource = Lower2,
		Priority3 = Lower1,
		Low = Lower1,
		/// <summary>
		/// Priority_4, priority4, Normal and Medium all equal Default, the level at which group
		/// delays work.
		/// </summary>
		Priority_4 = Default,
		priority4 = Default,
		Normal = Default,
		Medium = Default,
		High = Higher1,
		Interactive = Higher1,
		UserAction = Higher1,
		UserInitiated = Higher1,
		Application = Higher1,
		HighPriorityDeploymentCommand = Higher2,
		Immediate = Higher4,
		/// <summary>
		/// Priority9 is 9 and Priority_10 is 10, matching the positions of Highest and
		/// NoBackground.
		/// </summary>
		Priority9 = Highest,
		Critical = Highest,
		System = Highest,
		Priority_10 = NoBackground,
		AboveNormal_10 = NoBackground
	}
}
