using NLog;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Base Class for Reactive Views, does Logging definition and ViewModel instantiating
/// </summary>
/// <typeparam name="T">ViewModel the View is bound to</typeparam>
public class BaseReactiveView<T> : ReactiveUserControl<T>, IActivatableView where T : class
{
    private Logger logger;

    public BaseReactiveView()
    {
        Log.Trace($"Entered constructor");
        Log.Trace($"Exited constructor");
    }

    public Logger Log
    {
        get
        {
            // Created on first use. The constructor's first trace call therefore runs the virtual
            // GetClassLogger before any subclass constructor body.
            logger ??= GetClassLogger();
            return logger;
        }
    }
    /// <summary>
    /// Virtual so a subclass can supply its own logger. Overrides must not rely on subclass fields
    /// set in its constructor.
    /// </summary>
    public virtual Logger GetClassLogger() => LogManager.GetCurrentClassLogger();

}
