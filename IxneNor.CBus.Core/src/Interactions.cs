/*
 * Shared ReactiveUI interactions for opening and closing secondary windows and for announcing that
 * a project is closing; their handlers run on the main-thread scheduler.
 */
using ReactiveUI;
using IxneNor.CBus.Core.Classes;
using System.Reactive;

namespace IxneNor.CBus.Core;

public static class Interactions
{
    public static readonly Interaction<SecondaryWindowArgs, object?> DisplaySecondaryWindow = new(RxApp.MainThreadScheduler);

    public static readonly Interaction<SecondaryWindow, bool> CloseSecondaryWindow = new(RxApp.MainThreadScheduler);

    public static readonly Interaction<Unit, ProjectClosingNotification> ProjectIsClosing = new(RxApp.MainThreadScheduler);
}
