/*
 * Models one command sent to C-Gate. ToString turns its id and priority into a "[id]" or "&n[id]"
 * tag. SplitResponse looks for that same tag in each reply, so CommandId must be set before
 * replies are parsed. Parsed codes and text pile up in Code and Data alongside the error and
 * result state. OnCommandProgress and OnCommandCompleted pass progress text and completion on to
 * subscribers through the two events.
 */
using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate.CommandApi;

public class CGateCommand : BaseModel
{
    /// <summary>
    /// Starts with ErrorCode -1, an empty ErrorMessage and IsComplete false, while Result starts at
    /// None through its initializer.
    /// </summary>
    public CGateCommand()
    {
        ErrorCode = -1;
        ErrorMessage = string.Empty;
        IsComplete = false;
    }

    public ulong CommandId { get; set; }
    /// <summary>
    /// SplitResponse adds one entry per parsed reply, in step with Data, so Code[i] and Data[i]
    /// always come from the same reply.
    /// </summary>
    public List<int> Code { get; } = new();
    public CommandPriority Priority { get; set; } = CommandPriority.NoBackground;

    public int ErrorCode { get; set; }

    public string? ErrorMessage { get; set; }

    public bool IsComplete { get; set; }

    // Result
    public List<string> Response { get; } = new();
    public List<string> Data { get; } = new();
    public CommandResult Result { get; set; } = CommandResult.None;

    public event CommandCompletedEventHandler? CommandCompleted;
    public event CommandProgressEventHandler? CommandProgress;

    /// <summary>
    /// Gets or sets an optional override to the C-Gate command timeout.
    /// </summary>
    public int? CommandTimeoutOverride { get; set; }

    public virtual void CheckResponse(string response)
    {
    }

    /// <summary>
    /// Without the tag, characters 0-2 are the code and the data starts at index 4, so "200 OK"
    /// gives 200 and "OK". With the tag, the code starts one character after it and the data four
    /// after that. For "[12] 200 OK" the tag is at 0 with length 4, so the code is read at 5
    /// ("200") and the data from 9 ("OK"). A non-digit code makes int.Parse throw, and a short
    /// reply makes Substring throw; either happens before anything is added.
    /// </summary>
    protected virtual void SplitResponse(string response, out int code, out string data)
    {
        string boundaryvalue = $"[{CommandId}]";
        int boundary = response.IndexOf(boundaryvalue);
        if(boundary < 0)
        {
            code = int.Parse(response.Substring(0, 3));
            data = response.Substring(4);
        }
        else
        {
            code = int.Parse(response.Substring(boundary + boundaryvalue.Length + 1, 3));
            data = response.Substring(boundary + boundaryvalue.Length + 5);
        }

        Code.Add(code);
        Data.Add(data);
        Log.Debug($"{nameof(code)} = {code}");
        Log.Debug("data = " + data);
    }

    public override string ToString()
    {
        // NoBackground adds no prefix, so CommandId 7 prints "[7]". Any other priority prefixes
        // "&" and its integer value, so a value of 2 gives "&2[7]".
        string prioritytext = Priority == CommandPriority.NoBackground ? string.Empty : $"&{((int)Priority)}";
        return $"{prioritytext}[{CommandId}]";
    }

    internal virtual void OnCommandCompleted(CGateCommand command)
    {
        Log.Trace("Entered OnCommandCompleted()");
        Log.Debug($"{nameof(command)} = {command}");
        // The sender is this command, but args.Command is the argument, which may be another
        // instance. With no subscribers nothing is raised.
        CGateCommandCompletedEventArgs args = new()
        {
            Command = command
        };
        CommandCompleted?.Invoke(this, args);
        Log.Trace("Exited OnCommandCompleted()");
    }

    internal virtual void OnCommandProgress(CGateCommand command, string response)
    {
        Log.Trace("Entered OnCommandProgress()");
        Log.Debug($"{nameof(command)} = {command}");
        Log.Debug("response = " + response);
        CGateCommandProgressEventArgs args = new()
        {
            Command = command,
            Response = response
        };
        CommandProgress?.Invoke(this, args);
        Log.Trace("Exited OnCommandProgress()");
    }
}

public class CGateCommandCompletedEventArgs : EventArgs
{
    public CGateCommand? Command { get; set; }
}

public class CGateCommandProgressEventArgs : EventArgs
{
    public CGateCommand? Command { get; set; }
    public string? Response { get; set; }
}
