namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Threading.Tasks;
    using IxneNor.CBus.Services.Interfaces.Queue;

    /// <summary>
    /// This class provides the functionality of a test network job.
    /// </summary>
    public class DummyNetworkJob : BaseNetworkJob
    {
        /// <summary>
        /// Variable holding the job running delay.
        /// </summary>
        private TimeSpan delay;

        /// <summary>
        /// Variable holding the fail message.
        /// </summary>
        private string failmessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="DummyNetworkJob"/> class.
        /// </summary>
        /// <param name="delay">The delay (execution time) for the job.</param>
        /// <param name="activity">The job activity.</param>
        /// <param name="targetnetwork">The job target network id info.</param>
        /// <param name="failmsg">The message associated with a failed job.</param>
        public DummyNetworkJob(TimeSpan delay, string activity, string targetnetwork, string failmsg = null)
        {
            Log.Trace("Entered constructor");
            if (activity == null)
                throw new ArgumentNullException("activity");

            if (targetnetwork == null)
                throw new ArgumentNullException("targetnetwork");


            this.delay = delay;
            failmessage = failmsg;
            this.Activity = activity;
            this.TargetNetwork = targetnetwork;
            Log.Trace("Exited constructor");
        }

        /// <inheritdoc/>
        public override async Task RunAsync()
        {
            Log.Trace("Entered (RunAsync)");
            // Stands in for the time a real job would take.
            await Task.Delay(this.delay);

            // A non-null failmsg, even an empty one, fails every run after the delay. The queue
            // shows it as the job message without logging it.
            if (failmessage != null)
            {
                throw new NetworkJobException(failmessage);
            }
            Log.Trace("Exited (RunAsync)");
        }

        /// <inheritdoc/>
        public override string Activity { get; protected set; }

        /// <inheritdoc/>
        public override string TargetNetwork { get; }

        /// <inheritdoc/>
        protected override int TargetNetworkAddress { get; }
    }
}
