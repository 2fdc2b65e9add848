using System.Reactive.Concurrency;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
  /// <summary>
  /// A class that handles the display of help information in the HelpView
  /// </summary>
  public class HelpViewModel : BaseViewModel
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public HelpViewModel()
    {
      // No state is initialised here. The trace entries only mark that the help view model was
      // created.
      Log.Trace("Entered constructor");
      Log.Trace("Exited constructor");
    }
  }
}
