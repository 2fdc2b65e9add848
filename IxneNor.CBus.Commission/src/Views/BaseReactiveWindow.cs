using NLog;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Base Class for Reactive Windows, does Logging definition and ViewModel instantiating
/// </summary>
/// <typeparam name="T">ViewModel the Window is bound to</typeparam>
public class BaseReactiveWindow<T> : ReactiveWindow<T>, IActivatableView where T : class
{
    private Logger logger;

    public BaseReactiveWindow()
    {
        Log.Trace($"Entered constructor");
        Log.Trace($"Exited constructor");
    }

    public Logger Log
    {
        get
        {
            // Created on first use, which happens in the constructor's first trace call. Subclass
            // constructor bodies have not run yet.
            logger ??= GetClassLogger();
            return logger;
        }
    }
    /// <summary>
    /// Overrides run from the base constructor, so they must not depend on subclass state.
    /// </summary>
    public virtual Logger GetClassLogger() => LogManager.GetCurrentClassLogger();

}
