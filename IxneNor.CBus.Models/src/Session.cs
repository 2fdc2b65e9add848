namespace IxneNor.CBus.Models
{
    using System;

    using ReactiveUI;

    /// <summary>
    /// Holds a session id with its origin, start time and optional tag; the strings start empty
    /// rather than null.
    /// </summary>
    public class Session : BaseModel
    {
        private string sessionid = string.Empty;
        /// <summary>
        /// Stays at default(DateTime) unless a constructor taking a time, or the From setter,
        /// supplies one.
        /// </summary>
        private DateTime from;

        private string origin = string.Empty;
        private string tag = string.Empty;

        public Session() { 
          
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Session" /> class.
        /// </summary>
        /// <param name="session">The session id.</param>
        public Session(string session)
        {
            // Every other constructor chains here first, so SessionId is always set before Origin,
            // From and Tag.
            SessionId = session;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Session" /> class.
        /// </summary>
        /// <param name="session">The session id.</param>
        /// <param name="origin">Where the session id originated from (i.e. import type or name of computer).</param>
        /// <param name="from">From when (origin) the session was valid.</param>
        public Session(string session, string origin, DateTime from)
            : this(session)
        {
            Origin = origin;
            From = from;
        }

        public Session(string session, string origin, string from)
        : this(session)
        {
            Origin = origin;
            // The text must match the pattern exactly: four-digit year, month, day, a dash, then
            // 24-hour time. Otherwise ParseExact throws FormatException, and null throws
            // ArgumentNullException. A null provider means the current culture, and the result has
            // DateTimeKind.Unspecified.
            From = DateTime.ParseExact(from, "yyyyMMdd-HHmmss", null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Session" /> class.
        /// </summary>
        /// <param name="session">The session id.</param>
        /// <param name="origin">Where the session id originated from (i.e. import type or name of computer).</param>
        /// <param name="from">From when (origin) the session was valid.</param>
        /// <param name="tag">user defined tag.</param>
        public Session(string session, string origin, DateTime from, string tag)
            : this(session, origin, from)
        {
            Tag = tag;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Session" /> class.
        /// </summary>
        /// <param name="session">The session id.</param>
        /// <param name="origin">Where the session id originated from (i.e. import type or name of computer).</param>
        /// <param name="from">From when (origin) the session was valid.</param>
        /// <param name="tag">user defined tag.</param>
        public Session(string session, string origin, string from, string tag)
       : this(session, origin, from)
        {
            // Chains through the string-parsing constructor, so a badly formed time throws before
            // Tag is assigned.
            Tag = tag;
        }

        /// <summary>
        /// Gets or sets from when (origin) the session was valid.
        /// </summary>
        public DateTime From
        {
            get => from;

            set
            {
                this.RaiseAndSetIfChanged(ref from, value);
            }
        }

        /// <summary>
        /// Gets or sets where the session id originated from (i.e. import type or name of computer).
        /// </summary>
        public string Origin
        {
            get => origin;
            
            set
            {
                this.RaiseAndSetIfChanged(ref origin, value);
            }
        }

        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        public string SessionId
        {
            get => sessionid;
            
            set
            {
                this.RaiseAndSetIfChanged(ref sessionid, value);
            }
        }

        /// <summary>
        /// Gets or sets user defined tag.
        /// </summary>
        public string Tag
        {
            get => tag;
            
            set
            {
                this.RaiseAndSetIfChanged(ref tag, value);
            }
        }
    }
}
