using System;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate.CommandApi
{
	/// <summary>
	/// Represents an incoming event message from the C-Bus event interface
	/// </summary>
	public class EventInterfaceMessage : BaseModel
	{
		#region - Constructors -

		/// <summary>
		/// Default constructor, initialises the GUID for the event message
		/// </summary>
		public EventInterfaceMessage()
		{
			// Each instance gets a fresh GUID string, so two messages with identical fields still
			// differ in AutoId.
			AutoId = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Populates the object with the parts of a received event message
		/// </summary>
		/// <param name="eventtime">Time of the event</param>
		/// <param name="eventcode">Event code</param>
		/// <param name="source">Source of the event</param>
		/// <param name="oid">Object identifier</param>
		/// <param name="eventinfo">Remaining event information</param>
		public EventInterfaceMessage(string eventtime, string eventcode, string source, string oid, string eventinfo) : this()
		{
			EventTime = eventtime;
			EventCode = eventcode;
			Source = source;
			ObjectIdentifier = oid;
			EventInfo = eventinfo;
		}

		#endregion - Constructors -

		#region - Get-Set Properties -

		/// <summary>
		/// Read-only, and set only by the parameterless constructor, which the field constructor
		/// chains to.
		/// </summary>
		public string AutoId { get; }
		public string EventCode { get; set; }
		public string EventInfo { get; set; }
		public string EventTime { get; set; }
		public string ObjectIdentifier { get; set; }
		public string Source { get; set; }

		#endregion - Get-Set Properties -
	}
}
