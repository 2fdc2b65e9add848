/*
 * Shared reply check that DALI commands call as an extension method, passing the code and text
 * split from a gateway reply. It first sorts the reply into success, failure or unknown. Then it
 * sets Result, ErrorCode and ErrorMessage on the command in one place. An unknown reply leaves the
 * command as it is, so a later reply can decide the result.
 */
using System;
using System.Linq;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Various dali command operations and helpers
    /// </summary>
    internal static class DaliCommandResponseHelper
    {
        /// <summary>
        /// Check default dali response.
        /// </summary>
        internal static void CheckDefaultResponse(this CGateCommand command, int code, string data)
        {
            bool? success = null;

            // Every code of 400 or higher is a failure, whatever the text says.
            if (code >= 400)
            {
                success = false;
            }
            else
            {
                switch (code)
                {
                    // 320 is the only code below 400 that is handled; any other code, including
                    // 200, leaves success null.
                    case 320 :
                        var responseComplete = (command.Result == CommandResult.Success || command.Result == CommandResult.Failure);
                        // A ResponseStatus line decides the result by whether it contains SUCCESS.
                        // A plain 320 line counts as success only while no result is set, so it
                        // cannot replace an earlier Failure.
                        if (data.StartsWith("ResponseStatus"))
                        {
                            success = data.Contains("SUCCESS");
                        }
                        else if(!responseComplete)
                        {
                            success = true;
                        }
                        break;
                }
            }

            // A null value means the reply is unknown, so the command keeps whatever result it
            // already had.
            if (success == null)
            {
                // Do nothing. Unknown response
            }
            else if (success.Value)
            {
                command.Result = CommandResult.Success;
                command.ErrorCode = -1;
                command.ErrorMessage = string.Empty;
            }
            else
            {
                command.Result = CommandResult.Failure;
                command.ErrorCode = code;
                command.ErrorMessage = data;
            }
        }
    }
}
