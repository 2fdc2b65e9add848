/*
 * Picks which queued network job runs next and can hold back jobs whose networks are being scanned
 * or unravelled. PauseStandardJobs sets the shared pause flag, and GetNextPossibleJob reads that
 * flag on each call.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace IxneNor.CBus.Commission.Classes
{
    public class JobHelper : ReactiveObject
    {
        private ILiveNetworkService liveNetworkService;

        private Logger _logger;

        /// <summary>
        /// Resolved from the Splat locator on first use and cached after that.
        /// </summary>
        private ILiveNetworkService LiveNetworkService => liveNetworkService ?? (liveNetworkService = Splat.Locator.Current.GetService<ILiveNetworkService>());

        private Logger Log => _logger ?? (_logger = LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Starts unpaused, so no network counts as busy until PauseStandardJobs(true) is called.
        /// </summary>
        private readonly BehaviorSubject<bool> ShouldPauseStandardJobs = new(false);

        public void PauseStandardJobs(bool canpause)
        {
            // Only a real change is logged and published; repeated calls with the same value do
            // nothing.
            if (ShouldPauseStandardJobs.Value != canpause)
            {
                Log.Debug($"Entered with value {canpause}");

                ShouldPauseStandardJobs.OnNext(canpause);
            }
        }

        /// <summary>
        /// When paused, networks with a scan or unravel in progress count as busy, and the first
        /// pending job on a busy network gets the blocking message. The method returns the first
        /// pending job on no busy network; when unpaused that is simply the first pending job. It
        /// returns null if none qualifies.
        /// </summary>
        public INetworkJob GetNextPossibleJob(IEnumerable<INetworkJob> jobs)
        {
            var busy = Enumerable.Empty<int>();

            if (ShouldPauseStandardJobs.Value is true)
            {
                // These are busy networks. Block off the job that's standing in line and don't get to it.
                busy = LiveNetworkService.LiveNetworks.Items
                    .Where(net => net.ScanStatus == NetworkScanStatus.InProgress ||
                                  net.UnravelStatus == NetworkUnravelStatus.InProgress)
                    .Select(x => x.Address)
                    .ToList();

                var jobInLine = jobs.FirstOrDefault(j =>
                    j.State == NetworkJobState.Pending && busy.Any(x => j.IsInNetwork(x)));

                if (jobInLine != null) jobInLine.Message = Language.DeploymentQueue.NetworkBusy_Blocking;
            }

            return jobs.FirstOrDefault(j => j.State == NetworkJobState.Pending && busy.Any(x => j.IsInNetwork(x)) is not true);
        }
    }
}
