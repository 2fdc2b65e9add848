/*
 * Tracking record for one in-flight command, held in CommandConnection's executingcommands: the
 * command, the TaskCompletionSource its sender awaits, when its last response line was seen, and
 * an optional per-command timeout in ticks.
 */
using System.Threading.Tasks;

namespace IxneNor.CBus.CGate.CommandApi
{
    internal class CommandExecutionState
    {
        internal CommandExecutionState(CGateCommand command)
        {
            Command = command;
            CompletionSource = new TaskCompletionSource();

            if (command.CommandTimeoutOverride != null)
            {                
                // Example: an override of 5 seconds becomes 50,000,000 ticks. A null override
                // leaves this null, so MonitorLoop falls back to CommandTimeout.
                CommandOverrideTimeoutTicks = System.TimeSpan.FromSeconds((double)command.CommandTimeoutOverride).Ticks;
            }
        }

        internal long LastSeenTicks { get; set; } = 0;

        internal ulong CommandId => Command.CommandId;
        internal CGateCommand Command { get; private set; }
        internal long? CommandOverrideTimeoutTicks { get; }
        internal TaskCompletionSource CompletionSource { get; private set; }
        internal Task CompletionWaitTask => CompletionSource.Task;
    }
}
