/*
 * Supplies the About screen's text and its support command. The constructor resolves the dialog
 * service, taking it from the Splat locator when none is passed. It then fills the build type and
 * both version strings once from CommonData and creates the DisplaySupportInformation command.
 * That command raises the DisplaySecondaryWindow interaction for the support information window
 * and turns any exception into a log entry and an error dialog.
 */
using static Splat.DependencyResolverMixins;
using System;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
  public class AboutViewModel : BaseViewModel
  {
    // Data fields
    private string buildtype;
    private readonly IDialogService dialogservice;
    private string fileversion;
    private string productversion;


    // Constructors, Initializers and Destructors
    public AboutViewModel(IDialogService dialogsvc = null)
    { Log.Trace("Entered constructor");

      dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();

      string buildtype = CBus.Core.CommonData.GetApplicationBuildType();
      // The local variable shadows the field, so the result reaches the field through the
      // BuildType setter and raises change notification. For example, "Beta" becomes "(BETA)",
      // while null, empty or "public release" in any case gives an empty string.
      BuildType = string.IsNullOrEmpty(buildtype) || string.Equals(buildtype, "Public Release", StringComparison.OrdinalIgnoreCase) ? string.Empty : "(" + buildtype.ToUpper(System.Globalization.CultureInfo.CurrentCulture) + ")";

      FileVersion = CBus.Core.CommonData.GetApplicationVersion(true);

      ProductVersion = CBus.Core.CommonData.GetApplicationVersion(false);

      DisplaySupportInformation = ReactiveCommand.CreateFromTask(ExecuteDisplaySupportInformationAsync);

      Log.Trace("Exited constructor");
    }


    // Properties
    public static string ApplicationTitle => CBus.Language.Common.Title_Full_Commission;

    public string BuildType
    { get => this.buildtype;
      set => this.RaiseAndSetIfChanged(ref this.buildtype, value);
    }

    public static string Description => CBus.Language.Common.Description_Commission;

    public string FileVersion
    { get => this.fileversion;
      set => this.RaiseAndSetIfChanged(ref this.fileversion, value);
    }

    /// <summary>
    /// Computed on each read with no notification of its own; it is true only when the build type
    /// line was non-empty.
    /// </summary>
    public bool HaveBuildType => !String.IsNullOrEmpty(this.BuildType);

    public string ProductVersion
    { get => this.productversion;
      set => this.RaiseAndSetIfChanged(ref this.productversion, value);
    }

    // Commands
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DisplaySupportInformation { get; private set; }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Code Quality", "IDE0051:Remove unused private members", Justification = "Because it is a command that is being bound to a control")]
    private async Task ExecuteDisplaySupportInformationAsync()
    { Log.Trace("Entered ExecuteDisplaySupportInformationAsync");

      // Exceptions thrown while the interaction is handled are logged and their message is shown
      // under the support information title; the dialog result is discarded.
      try
      { _ = await Interactions.DisplaySecondaryWindow.Handle(new SecondaryWindowArgs(SecondaryWindow.SupportInformation)).GetAwaiter();
      }
      catch (Exception Ex)
      { Log.Error(Ex);

        _ = await this.dialogservice.ShowErrorDialogAsync(CBus.Language.Support.SupportInformation, Ex.Message);
      }

      Log.Trace("Exited ExecuteDisplaySupportInformationAsync");
    }
  }
}
