/*
 * Gives plain WPF user controls an NLog logger that is created lazily, and traces their
 * construction.
 */
using NLog;
using ReactiveUI;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Base Class for Non-Reactive Views. Handles only Logging.
/// </summary>
public class BaseView : UserControl, IActivatableView
{
    private Logger logger;

    public BaseView()
    {
        Log.Trace($"Entered constructor");
        Log.Trace($"Exited constructor");
    }

    public Logger Log
    {
        get
        {
            // The constructor's first trace call creates the logger through the overridable
            // GetClassLogger.
            logger ??= GetClassLogger();
            return logger;
        }
    }
    public virtual Logger GetClassLogger() => LogManager.GetCurrentClassLogger();
}
