/*
 * Gives plain WPF windows an NLog logger that is created lazily, and traces their construction.
 */
using NLog;
using ReactiveUI;
using System.Windows;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Base Class for Non-Reactive Windows. Handles only Logging.
/// </summary>
public class BaseWindow : Window, IActivatableView
{
    private Logger logger;

    public BaseWindow()
    {
        Log.Trace($"Entered constructor");
        Log.Trace($"Exited constructor");
    }

    public Logger Log
    {
        get
        {
            // The logger is built once, on first use, and a subclass can override GetClassLogger
            // to choose it.
            logger ??= GetClassLogger();
            return logger;
        }
    }
    public virtual Logger GetClassLogger() => LogManager.GetCurrentClassLogger();

}
