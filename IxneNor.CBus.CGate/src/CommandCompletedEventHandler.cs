namespace IxneNor.CBus.CGate.CommandApi
{
	/// <summary>
	/// A delegate for events triggered when a command has completed
	/// </summary>
	/// <param name="sender">The command being executed</param>
	/// <param name="e">Any event parameters contained in a CommandCompletedEventArgs object</param>
	public delegate void CommandCompletedEventHandler(object sender, CGateCommandCompletedEventArgs e);
}
