namespace IxneNor.CBus.CGate
{
	/// <summary>
	/// The type of cgate connection
	/// </summary>
	public enum CGateConnectionType
	{
		/// <summary>
		/// Connects to CBus Command api
		/// </summary>
		CommandApi,

		/// <summary>
		/// Connects the the CBus rest api
		/// </summary>
		RestApi
	}
}
