/*
 * Represents a PP SET request that assigns NewValue to ParameterName within the named session. The
 * three values are written space-separated after the base prefix, in that order. Only reply code
 * 200 counts as success; every other code becomes Failure with the split code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PPSetCommand : CGateCommand
    {
        #region Constructors

        public PPSetCommand()
        {
        }

        /// <summary>
        /// The arguments map one to one onto the three properties; the parameterless constructor
        /// leaves all three null.
        /// </summary>
        public PPSetCommand(string session, string name, string value)
        {
            this.SessionName = session;
            this.ParameterName = name;
            this.NewValue = value;
        }

        #endregion Constructors

        #region Public Properties

        public string SessionName { get; set; }

        public string ParameterName { get; set; }

        public string NewValue { get; set; }

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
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
        }

        public override string ToString()
        {
            // No value is checked or quoted, so a NewValue that contains spaces is sent as several
            // words.
            return $"{base.ToString()} PP SET {this.SessionName} {this.ParameterName} {this.NewValue}\r\n";
        }

        #endregion Override Methods
    }
}
