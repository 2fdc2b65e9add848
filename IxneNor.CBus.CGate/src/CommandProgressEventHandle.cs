namespace IxneNor.CBus.CGate.CommandApi
{
	/// <summary>
	/// A delegate for events that are triggered by progress events generated when data is received back from C-Bus.
	/// </summary>
	/// <param name="sender">The command being executed</param>
	/// <param name="e">Any event parameters contained in the CommandProgressEventArgs object</param>
	public delegate void CommandProgressEventHandler(object sender, CGateCommandProgressEventArgs e);
}
