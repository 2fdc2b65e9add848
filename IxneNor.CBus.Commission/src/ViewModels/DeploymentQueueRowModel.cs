/*
 * Adapts an INetworkJob into one row of a deployment queue display. Each display property is
 * backed by an ObservableAsPropertyHelper built from WhenAnyValue on the job, so changes to the
 * job's Activity, TargetNetwork, State, Started, Ended and Message flow into the row's read-only
 * properties. StatusIcon is derived from the row's own Status, not from the job. Added is captured
 * once at construction.
 */
using IxneNor.CBus.Models;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services.Interfaces.Queue;
using System;
using System.Globalization;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels;

public class DeploymentQueueRowModel : BaseModel
{
    readonly ObservableAsPropertyHelper<string> activityhelper;
    readonly ObservableAsPropertyHelper<string> targetnetworkhelper;
    readonly ObservableAsPropertyHelper<DeploymentStatus> statushelper;
    readonly ObservableAsPropertyHelper<string> statusiconhelper;
    readonly ObservableAsPropertyHelper<string> durationhelper;
    readonly ObservableAsPropertyHelper<string> messagehelper;

    public DeploymentQueueRowModel(INetworkJob job)
    {
        Job = job;
        activityhelper = job.WhenAnyValue(j => j.Activity)
                            .ToProperty(this, x => x.Activity);

        targetnetworkhelper = job.WhenAnyValue(j => j.TargetNetwork)
                                 .ToProperty(this, x => x.TargetNetwork);

        statushelper = job.WhenAnyValue(j => j.State)
                          .Select(s => ConvertJobState(s))
                          .ToProperty(this, x => x.Status);

        // This chain reads the row's Status, which reads statushelper, so statushelper must
        // already be assigned above. WhenAnyValue reads the current value as soon as it is built.
        statusiconhelper = this.WhenAnyValue(m => m.Status)
                               .Select(s => GetIcon(s))
                               .ToProperty(this, x => x.StatusIcon);

        // Recomputed whenever either timestamp changes; stays empty until both Started and Ended
        // are set.
        durationhelper = job.WhenAnyValue(j => j.Started, j => j.Ended, (started, completed) =>
                       DurationString(started, completed))
                       .ToProperty(this, m => m.Duration);

        // Error wraps the job message in the failed-message format. Completed with a null or empty
        // message shows the plain done text; otherwise the message goes into the done-message
        // format. Any other state shows the raw message.
        messagehelper = job.WhenAnyValue(j => j.Message, j => j.State, (message, state) =>
                       state switch
                       {
                           NetworkJobState.Error => string.Format(DeploymentQueue.Job_FailedMessage, message),
                           NetworkJobState.Completed => string.IsNullOrEmpty(message) ? DeploymentQueue.Job_Done : string.Format(DeploymentQueue.Job_DoneMessage, message),
                           _ => message
                       }).ToProperty(this, x => x.Message);
        // Taken from the job once and not observed afterwards; it falls back to the row's creation
        // time when the job has no Added value.
        Added = job.Added ?? DateTime.Now;
    }

    public DeploymentStatus Status => statushelper.Value;
    public string Activity => activityhelper.Value;
    public DateTime Added { get; private set; }
    public string Duration => durationhelper.Value;
    public string Message => messagehelper.Value;
    public string TargetNetwork => targetnetworkhelper.Value;
    public string StatusIcon => statusiconhelper.Value;
    /// <summary>
    /// Formatting with the current culture's DateTimeFormat as provider gives the general date and
    /// time pattern for that culture.
    /// </summary>
    public string AddedToolTipText => Added.ToString(CultureInfo.CurrentCulture.DateTimeFormat);
    public INetworkJob Job { get; }

    /// <summary>
    /// Any state without its own case maps to Failed, the same as Error.
    /// </summary>
    public static DeploymentStatus ConvertJobState(NetworkJobState state) => state switch
    {
        NetworkJobState.Pending => DeploymentStatus.Waiting,
        NetworkJobState.Running => DeploymentStatus.InProgress,
        NetworkJobState.Completed => DeploymentStatus.Completed,
        NetworkJobState.Error => DeploymentStatus.Failed,
        _ => DeploymentStatus.Failed
    };

    /// <summary>
    /// Returns icon resource keys; a status with no case here gives an empty key.
    /// </summary>
    string GetIcon(DeploymentStatus status) => status switch
    {
        DeploymentStatus.Completed => "notification_ok_stroke",
        DeploymentStatus.Failed => "notification_error_plain",
        DeploymentStatus.Waiting => "timer",
        DeploymentStatus.InProgress => "media_player_playrun",
        _ => string.Empty,
    };

    /// <summary>
    /// Starting at 10:00:00 and ending at 10:02:05 gives 125 s, so mins = 2 and %s yields the
    /// seconds component 5, giving "2m 5s". 0.4 s gives "&lt; 1s" and 42 s gives "42s". Hours fold
    /// into minutes, so 3725 s gives "62m 5s". If either time is null the result is empty.
    /// </summary>
    string DurationString(DateTime? started, DateTime? ended)
    {
        if (started != null && ended != null)
        {
            var elapsed = ((DateTime)ended).Subtract((DateTime)started);

            if (elapsed.TotalSeconds < 1)
            {
                return "< 1s";
            }
            else if (elapsed.TotalSeconds < 60)
            {
                return elapsed.ToString(@"%s\s");
            }
            else
            {
                var mins = (long)(elapsed.TotalSeconds / 60);
                return $@"{mins}m {elapsed:%s}s";
            }
        }
        return string.Empty;
    }
}
