using IxneNor.CBus.Core;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace IxneNor.CBus.Services.Interfaces.Queue
{
    /// <summary>
    /// IReactiveObject lets bound views track State and Message changes; IDisposable means whoever
    /// owns a job must dispose it.
    /// </summary>
    public interface INetworkJob : IReactiveObject, IDisposable
    {
        Task Completion { get; }
        /// <summary>
        /// Public, so any holder can complete the task that Completion exposes.
        /// </summary>
        TaskCompletionSource CompletionSource { get; }
        NetworkJobState State { get; set; }
        /// <summary>
        /// Nullable timestamps stay null until the job reaches that stage, e.g. Ended is null while
        /// Running.
        /// </summary>
        DateTime? Added { get; set; }
        DateTime? Started { get; set; }
        DateTime? Ended { get; set; }
        string Activity { get; }
        string Message { get; set; }
        string TargetNetwork { get; }

        bool IsInNetwork(int networkaddress);

        Task RunAsync();

        void Reset();
    }

    /// <summary>
    /// The state of a network job.
    /// </summary>
    public enum NetworkJobState
    {
        /// <summary>
        /// Pending state before the job is executed.
        /// </summary>
        Pending = 0,
        /// <summary>
        /// Running state while the job is executing.
        /// </summary>
        Running = 1,
        /// <summary>
        /// Completed state after the job executed successfully.
        /// </summary>
        Completed = 2,
        /// <summary>
        /// Error state when job execution failed.
        /// </summary>
        Error = 3
    }
}
