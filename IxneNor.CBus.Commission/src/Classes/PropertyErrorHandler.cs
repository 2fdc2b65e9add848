namespace IxneNor.CBus.Commission.Classes;

using System;
using System.Collections.Generic;
using NLog;
using ReactiveUI;

/// <summary>
/// Base of the property editor control handlers: holds whether the last edit checked was valid
/// and the error text the control shows for it.
/// </summary>
internal class PropertyErrorHandler : ReactiveObject
{
    private Logger log;
    private bool isvalid = true;
    private string errordescription = string.Empty;

    /// <summary>
    /// The logger, named after the handler's own type.
    /// </summary>
    protected Logger Log => this.log ??= LogManager.GetLogger(this.GetType().Name);

    public bool IsValid
    {
        get => this.isvalid;
        set => this.RaiseAndSetIfChanged(ref this.isvalid, value);
    }

    public string ErrorDescription
    {
        get => this.errordescription;
        set => this.RaiseAndSetIfChanged(ref this.errordescription, value);
    }

    /// <summary>
    /// Back to valid with no error text, before the next check.
    /// </summary>
    internal void ClearValidityStatus()
    {
        this.IsValid = true;
        this.ErrorDescription = string.Empty;
    }

    /// <summary>
    /// The errors one per line.
    /// </summary>
    protected static string GetConcatenatedErrorDescription(IEnumerable<string> errors)
    {
        return string.Join(Environment.NewLine, errors ?? Array.Empty<string>());
    }
}
