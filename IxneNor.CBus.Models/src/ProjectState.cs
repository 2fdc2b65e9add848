/*
 * Project run states. Each member's Description attribute holds its display text, and Started is
 * value 0, so default(ProjectState) reads as Started rather than Stopped.
 */
using System.ComponentModel;


namespace IxneNor.CBus.Models
{
    public enum ProjectState
    {
        [Description("Started")]
        Started = default!,
        [Description("Stopped")]
        Stopped,
        [Description("Starting")]
        Starting,
        [Description("Stopping")]
        Stopping
    }
}
