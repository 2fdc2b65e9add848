using NLog;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Represents a comman dto transform a specific _Migrate.xml file to an SQL file
    /// </summary>
    public class TransformMigrateSqlCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor 2
        /// </summary>
        /// <param name="projectname">Project name</param>
        public TransformMigrateSqlCommand(string projectname)
        {
            Log.Trace("Entered constructor (projectname)");

            // This is the only constructor, so a project name must be passed. A null or blank one
            // is accepted and simply left off the command.
            ProjectName = projectname;

            Log.Trace("Exited constructor (projectname)");
        }

        /// <summary>
        /// Project name
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            // Codes 200 and 101 both count as success. Any other code is a failure carrying its
            // code and text.
            SplitResponse(response, out var code, out var data);

            // Examine Response Code
            switch (code)
            {
                case 200:
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                case 101:
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                default:
                    Result = CommandResult.Failure;
                    ErrorCode = code;
                    ErrorMessage = data;
                    break;
            }

            Log.Trace("Exited CheckResponse()");
        }

        /// <summary>
        /// Returns string representation of the transform command
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // The leading space lives in the fragment, so a blank name leaves no trailing
                // space. "MyProj" gives "TRANSFORM MIGRATE_SQL MyProj\r\n"; null or whitespace
                // gives "TRANSFORM MIGRATE_SQL\r\n".
                var projectnameparam = string.IsNullOrWhiteSpace(ProjectName) ? string.Empty : $" {ProjectName}";

                return $"{base.ToString()} TRANSFORM MIGRATE_SQL{projectnameparam}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
