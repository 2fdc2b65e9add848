/*
 * Represents the PP SAVE request for a session and an address, with optional trailing tags. Unlike
 * most neighbouring commands, it writes no trace log entries. CheckResponse treats both 120 and
 * 200 as success.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PPSaveCommand : CGateCommand
    {
        #region Constructors

        public PPSaveCommand()
        {
        }

        public PPSaveCommand(string session, string address)
        {
            this.ProgrammingSessionName = session;
            this.Address = address;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so session and address are assigned before Tags.
        /// </summary>
        public PPSaveCommand(string session, string address, string tags) : this(session, address)
        {
            this.Tags = tags;
        }

        #endregion Constructors

        #region Public Properties

        public string ProgrammingSessionName { get; set; }
        public string Address { get; set; }
        public string Tags { get; set; }

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
                // Code 120 falls through to the 200 branch, so either reply sets Success, resets
                // ErrorCode to -1 and empties ErrorMessage.
                case 120:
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
            // Null, empty or whitespace-only Tags drop out entirely. Otherwise one space separates
            // them from the address: tags "t1 t2" give "... PP SAVE s1 a1 t1 t2\r\n".
            var tags = string.IsNullOrWhiteSpace(this.Tags) ? string.Empty : " " + this.Tags;

            return $"{base.ToString()} PP SAVE {this.ProgrammingSessionName} {this.Address}{tags}\r\n";
        }

        #endregion Override Methods
    }
}
