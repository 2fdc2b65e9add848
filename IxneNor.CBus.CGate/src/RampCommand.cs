/*
 * Represents a RAMP request for one object identifier, with a level, an optional ramp time and an
 * optional force flag. The full constructor converts the integer level and time to strings, and
 * ToString fills in defaults for missing parts. CheckResponse ignores code 208, sets Success on
 * 200 and records any other code as Failure with the reported code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class RampCommand : CGateCommand
    {
        #region Constructors

        public RampCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        public RampCommand(string objectidentifier, int rampLevel, int rampTime, bool force) : base()
        {
            this.Log.Trace("Entered constructor (objectidentifier, rampLevel)");

            this.ObjectIdentifier = objectidentifier;
            // Level and time are stored as text, so the properties can also be set from strings
            // directly. This constructor always sets RampTime, so a rampTime of 0 still appears as
            // " 0".
            this.RampLevel = rampLevel.ToString();
            this.RampTime = rampTime.ToString();
            this.Force = force;

            this.Log.Trace("Exited constructor (objectidentifier, rampLevel)");
        }

        #endregion Constructors

        #region Public Properties

        public string ObjectIdentifier { get; set; }

        public string RampLevel { get; set; }
        public string RampTime { get; set; }
        public bool Force { get; set; }

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
                // Code 208 leaves Result, ErrorCode and ErrorMessage unchanged.
                case 208:
                    break;

                case 200:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                default:
                    this.Result = CommandResult.Failure;
                    this.ErrorCode = errorNumber;
                    this.ErrorMessage = errorMessage;
                    break;
            }

            this.Log.Trace("Exited CheckResponse()");
        }

        public override string ToString()
        {
            this.Log.Trace("Entered ToString()");

            try
            {
                // A missing level becomes "0", and a missing time is omitted along with its space.
                // Example: "obj", "128", "4" and Force true give " RAMP obj 128 4 force\r\n" after
                // the prefix; with only the identifier set the line is " RAMP obj 0\r\n".
                var level = string.IsNullOrWhiteSpace(this.RampLevel) ? "0" : this.RampLevel;
                var ramptime = string.IsNullOrWhiteSpace(this.RampTime) ? string.Empty : " " + this.RampTime;
                var forceincrease = this.Force ? " force" : string.Empty;

                return $"{base.ToString()} RAMP {this.ObjectIdentifier} {level}{ramptime}{forceincrease}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
