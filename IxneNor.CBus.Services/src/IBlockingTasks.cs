/*
 * For an attempted operation, checks whether network jobs, scans or network openings are in
 * progress. The job check also takes an optional network address.
 */
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.Services
{
    public interface IBlockingTasks
    {
        bool AreAnyActiveNetworkJobToComplete(BlockedOperations blockedOperation, int? networkAddress = null);
        bool IsNetworkScanRunning(BlockedOperations blockedOperation);
        bool AreAnyNetworkInOpeningState(BlockedOperations blockedOperation);
    }
    public enum BlockedOperations
    {
        CloseNetwork,
        SwitchProject,
        CloseProject,
        ExitApplication,
        CreateProject,
        Scan
    }
}
