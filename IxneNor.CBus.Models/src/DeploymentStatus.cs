/*
 * Values start at 1, so default(DeploymentStatus), which is 0, matches no named member.
 */
namespace IxneNor.CBus.Models
{
    public enum DeploymentStatus
    {
        InProgress = 1,
        Waiting,
        Failed,
        Completed
    }
}
