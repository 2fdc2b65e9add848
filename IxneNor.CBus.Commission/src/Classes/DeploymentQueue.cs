namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using IxneNor.CBus.CGate.CommandApi;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Services.Interfaces.Queue;
    using DynamicData;
    using NLog;
    using static IxneNor.CBus.Language.DeploymentQueue;

    /// <summary>
    /// This class provides the functionality of a device deployment queue.
    /// </summary>
    public class DeploymentQueue
    {
        /// <summary>
        /// Variable holding the <see cref="JobHelper"/>.
        /// </summary>
        private JobHelper jobHelper = null;

        /// <summary>
        /// Created on first use by Log.
        /// </summary>
        private Logger logger = null;

        /// <summary>
        /// Created on first access. It holds the standard-job pause state and chooses the next
        /// standard job.
        /// </summary>
        public JobHelper JobHelper
        {
            get
            {
                if (jobHelper == null)
                {
                    jobHelper = new JobHelper();
                    return jobHelper;
                }
                else
                {
                    return jobHelper;
                }
            }
     
        }

        /// <summary>
        /// Variable holding the queue lock.
        /// </summary>
        private readonly SemaphoreSlim queuelock = new SemaphoreSlim(1);

        /// <summary>
        /// Variable holding the queue wakeup semaphore.
        /// </summary>
        private readonly SemaphoreSlim wakeupsemaphore = new SemaphoreSlim(0);

        /// <summary>
        /// Variable holding the queue cancellation token.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// Variable holding the standard priority jobs.
        /// </summary>
        private readonly SourceList<INetworkJob> standardjobs;

        /// <summary>
        /// Variable holding the high priority jobs.
        /// </summary>
        private readonly SourceList<INetworkJob> priorityjobs;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentQueue"/> class.
        /// </summary>
        public DeploymentQueue()
        {
            Log.Trace("Entered constructor");
            standardjobs = new SourceList<INetworkJob>();
            // Only standard jobs are exposed; priority jobs never appear in Jobs.
            Jobs = standardjobs.AsObservableList();
            priorityjobs = new SourceList<INetworkJob>();
            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Gets the queued jobs.
        /// </summary>
        public IObservableList<INetworkJob> Jobs { get; init; }

        /// <summary>
        /// Asynchronously create and run the queue task.
        /// </summary>
        /// <returns>Task awaiting queue processing.</returns>
        public async Task RunAsync()
        {
            Log.Trace("Entered");

            // Wake-up and process jobs at least every 30s - is a fail-safe for missed signals.
            var waittimeout = TimeSpan.FromSeconds(30.0);

            while (!cancellation.Token.IsCancellationRequested)
            {
                try
                {
                    // Wait: queue items added; job execution finished; item failed; queue item removed
                    Log.Trace("wakeupsemaphore wait");
                    // A timeout returns without throwing, so the queue is still scanned.
                    // Cancellation throws and is caught at the bottom of the loop.
                    await wakeupsemaphore.WaitAsync(waittimeout, cancellation.Token);
                    Log.Trace("wakeupsemaphore obtained");

                    // Determine next job
                    INetworkJob job;
                    bool ispriority;

                    await WaitQueueLockAsync();
                    try
                    {
                        // Checked again under the lock so a cancellation during the wait stops
                        // before a job is picked. The break still releases the lock through
                        // finally.
                        if (cancellation.Token.IsCancellationRequested)
                            break;

                        // find first pending NetworkJob
                        job = priorityjobs.Items.FirstOrDefault(j => j.State == NetworkJobState.Pending);
                        ispriority = (job != null);
                        // Standard jobs are considered only when the priority list is empty. A
                        // priority entry that is not Pending still holds back the standard queue.
                        if (job == null)
                        {
                            if (priorityjobs.Count == 0)
                            {
                                job = JobHelper.GetNextPossibleJob(standardjobs.Items);
                            }
                        }

                        if (job != null)
                        {
                            // The job is marked Processing while the lock is held. The Remove
                            // calls skip Processing jobs, so none of them can take a job that is
                            // about to run.
                            job.Started = DateTime.Now;
                            job.State = NetworkJobState.Running;
                            job.Message = string.Empty;
                        }
                    }
                    finally
                    {
                        ReleaseQueueLock();
                    }

                    // The job runs outside the lock, so adds, removes and retries are not blocked
                    // while it runs.
                    if (job != null)
                    {
                        try
                        {
                            // Run next job
                            await job.RunAsync();
                            job.State = NetworkJobState.Completed;
                            job.Ended = DateTime.Now;
                            // Completion is signalled after the final state is set, so
                            // AddPriorityThenWaitAsync callers see Completed.
                            job.CompletionSource.SetResult();
                        }
                        catch (Exception ex)
                        {
                            // A NetworkJobException's text is shown as-is and not logged. Other
                            // exceptions are logged, and CGate errors and unknown errors get
                            // generic text.
                            if (ex is NetworkJobException)
                            {
                                job.Message = ex.Message;
                            }
                            else if (ex is CommandException)
                            {
                                job.Message = Job_Error_CGate;
                                Log.Error(ex, "Error Processing Job");
                            }
                            else if (ex is PSyncFailedException)
                            {
                                job.Message = ex.Message;
                                Log.Error(ex, "Error Processing Job");
                            }
                            else
                            {
                                job.Message = Job_Error_Unknown;
                                Log.Error(ex, "Error Processing Job");
                            }

                            job.State = NetworkJobState.Error;
                            job.Ended = DateTime.Now;
                            // This makes an awaiting AddPriorityThenWaitAsync rethrow the job's
                            // exception.
                            job.CompletionSource.SetException(ex);
                        }
                        finally
                        {
                            // Priority jobs are removed and disposed whatever the outcome.
                            // Standard jobs stay listed with their final state until removed.
                            if (ispriority)
                            {
                                priorityjobs.Remove(job);
                                job.Dispose();
                            }

                            Wakeup();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps the loop alive, including after a cancelled wait; the
                    // while condition then ends it.
                    Log.Error(ex, "Exception in run loop");
                }
            }

            Log.Trace("Exited");
        }

        /// <summary>
        /// Asynchronously add given job to the <i>standard</i> queue.
        /// </summary>
        /// <param name="job">Job to queue.</param>
        /// <returns>Task awaiting addition.</returns>
        public async Task AddAsync(INetworkJob job)
        {
            Log.Trace("Entered (AddAsync)");
            if (job == null)
                throw new ArgumentNullException("job");

            await WaitQueueLockAsync();
            try
            {
                job.Added = DateTime.Now;
                standardjobs.Add(job);
            }
            finally
            {
                ReleaseQueueLock();
            }

            // Signalled after the lock is released. Each add raises the count by one, so extra
            // passes may find no job and simply wait again.
            Wakeup();
            Log.Trace("Exited (AddAsync)");
        }

        /// <summary>
        /// Asynchronously add given job to the <i>priority</i> queue.
        /// </summary>
        /// <param name="job">Job to queue.</param>
        /// <returns>Task awaiting addition.</returns>
        public async Task AddPriorityAsync(INetworkJob job)
        {
            Log.Trace("Entered");
            if (job == null)
                throw new ArgumentNullException("job");

            await WaitQueueLockAsync();
            try
            {
                job.Added = DateTime.Now;
                priorityjobs.Add(job);
            }
            finally
            {
                ReleaseQueueLock();
            }

            Wakeup();
            Log.Trace("Exited");
        }

        /// <summary>
        /// Asynchronously add given job to the <i>priority</i> queue and wait for completion.
        /// </summary>
        /// <param name="job">Job to queue.</param>
        /// <returns>Task awaiting queue completion.</returns>
        public async Task AddPriorityThenWaitAsync(INetworkJob job)
        {
            Log.Trace("Entered (AddPriorityThenWaitAsync)");
            if (job == null)
                throw new ArgumentNullException("job");

            await this.AddPriorityAsync(job);
            // Finishes when the run loop sets the job's CompletionSource; a failed job makes this
            // throw.
            await job.Completion;
            Log.Trace("Exited (AddPriorityThenWaitAsync)");
        }

        /// <summary>
        /// Pause or resume processing of all standard jobs.
        /// </summary>
        /// <param name="canpause">True to pause processing; False to resume.</param>
        public void PauseStandardJobs(bool canpause)
        {
            JobHelper.PauseStandardJobs(canpause);
            // Resuming wakes the loop only when a standard job is ready to run.
            if (!canpause && JobHelper.GetNextPossibleJob(standardjobs.Items) != null)
            {
                Wakeup(); // makesure next job executes
            }
        }

        /// <summary>
        /// Asynchronously remove all <i>standard</i> jobs out of the <i>Pending</i> and <i>Completed</i> states from the queue.
        /// </summary>
        /// <returns>Task awaiting removal.</returns>
        public async Task RemoveAllAsync()
        {
            Log.Trace("Entered (RemoveAllAsync)");

            // Remove standard jobs
            await WaitQueueLockAsync();
            try
            {
                // The job being processed is never removed, so the run loop can still record its
                // result.
                RemoveStandardJobs(standardjobs.Items.Where(j => j.State != NetworkJobState.Running).ToList());
            }
            finally
            {
                ReleaseQueueLock();
            }
            Log.Trace("Exited (RemoveAllAsync)");
        }

        /// <summary>
        /// Asynchronously remove all <i>standard</i> jobs out of the <i>Completed</i> state from the queue.
        /// </summary>
        /// <returns>Task awaiting removal.</returns>
        public async Task RemoveCompletedAsync()
        {
            Log.Trace("Entered (RemoveCompletedAsync)");

            // Remove standard jobs
            await WaitQueueLockAsync();
            try
            {
                RemoveStandardJobs(standardjobs.Items.Where(j => j.State == NetworkJobState.Completed).ToList());
            }
            finally
            {
                ReleaseQueueLock();
            }
            Log.Trace("Exited (RemoveCompletedAsync)");
        }

        /// <summary>
        /// Asynchronously remove all <i>standard</i> jobs out of the Failed state from the queue.
        /// </summary>
        /// <returns>Task awaiting removal.</returns>
        public async Task RemoveFailedAsync()
        {
            Log.Trace("Entered (RemoveFailedAsync)");

            // Remove standard jobs
            await WaitQueueLockAsync();
            try
            {
                RemoveStandardJobs(standardjobs.Items.Where(j => j.State == NetworkJobState.Error).ToList());
            }
            finally
            {
                ReleaseQueueLock();
            }
            Log.Trace("Exited (RemoveFailedAsync)");
        }

        /// <summary>
        /// Asynchronously remove all <i>standard</i> jobs out of the Pending state from the queue.
        /// </summary>
        /// <returns>Task awaiting removal.</returns>
        public async Task RemovePendingAsync()
        {
            Log.Trace("Entered (RemovePendingAsync)");

            // Remove standard jobs
            await WaitQueueLockAsync();
            try
            {
                RemoveStandardJobs(standardjobs.Items.Where(j => j.State == NetworkJobState.Pending).ToList());
            }
            finally
            {
                ReleaseQueueLock();
            }
            Log.Trace("Exited (RemovePendingAsync)");
        }

        /// <summary>
        /// Asynchronously remove the given <i>standard</i> jobs from the queue.
        /// </summary>
        /// <param name="jobs">Jobs to remove.
        /// Processing state items are ignored.</param>
        /// <returns>Task awaiting removal.</returns>
        public async Task RemoveAsync(IEnumerable<INetworkJob> jobs)
        {
            Log.Trace("Entered (RemoveAsync)");
            if (jobs == null)
                throw new ArgumentNullException("jobs");

            await WaitQueueLockAsync();
            try
            {
                RemoveStandardJobs(jobs.Where(j => j.State != NetworkJobState.Running).ToList());
            }
            finally
            {
                ReleaseQueueLock();
            }
            Log.Trace("Exited (RemoveAsync)");
        }

        /// <summary>
        /// Transition failed jobs to retry.
        /// </summary>
        /// <returns>Task awaiting the transition.</returns>
        public async Task RetryFailedAsync()
        {
            Log.Trace("Entered (RetryFailedAsync)");

            await this.WaitQueueLockAsync();
            try
            {
                var failed = standardjobs.Items.Where(j => j.State == NetworkJobState.Error).ToList();
                // Retried jobs are re-added at the end of the list, after jobs already pending, in
                // their previous relative order.
                standardjobs.RemoveMany(failed);

                foreach (var job in failed)
                {
                    job.State = NetworkJobState.Pending;
                    job.Reset();
                    standardjobs.Add(job);
                    // One wakeup per job is signalled; extra passes that find nothing just wait
                    // again.
                    Wakeup();
                }
            }
            finally
            {
                this.ReleaseQueueLock();
            }
            Log.Trace("Exited (RetryFailedAsync)");
        }

        /// <summary>
        /// Remove given standard jobs from queue.
        /// </summary>
        /// <param name="jobs">Standard jobs to remove.</param>
        private void RemoveStandardJobs(IList<INetworkJob> jobs)
        {
            Log.Trace("Entered (RemoveStandardJobs)");

            if (jobs == null)
                throw new ArgumentNullException("jobs");

            // Callers must hold queuelock. A count of zero shows it is taken, though not
            // necessarily by this caller.
            if (queuelock.CurrentCount != 0)
                throw new InvalidOperationException();

            foreach (var job in jobs)
            {
                // Removed jobs are disposed and must not be queued again.
                standardjobs.Remove(job);
                job.Dispose();
            }
            Log.Trace("Exited (RemoveStandardJobs)");
        }

        /// <summary>
        /// Wait on queue lock.
        /// </summary>
        /// <returns>Task waiting on lock.</returns>
        private async Task WaitQueueLockAsync()
        {
            Log.Trace("queuelock wait");
            // Used as an async mutex with one slot. It is not re-entrant, so a holder must not
            // call another method that takes it.
            await queuelock.WaitAsync();
            Log.Trace("queuelock obtained");
        }

        /// <summary>
        /// Release queue lock.
        /// </summary>
        private void ReleaseQueueLock()
        {
            queuelock.Release();
            Log.Trace("queuelock released");
        }

        /// <summary>
        /// Signal the background processing engine that there may be work to do.
        /// </summary>
        private void Wakeup()
        {
            // The semaphore has no maximum, so every release is kept until the loop consumes it.
            wakeupsemaphore.Release();
            Log.Trace("wakupsemaphore released");
        }

        /// <summary>
        /// Gets the queue logger.
        /// </summary>
        public Logger Log
        {
            get
            {
                if (logger == null)
                {
                    logger = GetClassLogger();
                }
                return logger;
            }
        }

        /// <summary>
        /// Get the logger for this class.
        /// </summary>
        /// <returns>class logger.</returns>
        public virtual Logger GetClassLogger()
        {
            // Named after the runtime type, so a subclass logs under its own name.
            return LogManager.GetLogger(GetType().Name);
        }
    }
}
