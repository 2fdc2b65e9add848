/*
 * Supplies the splash screen with the application version and a build type label. The label is the
 * upper-cased build type in brackets: a build type of "Beta" shows as "(BETA)". It is blank when
 * the build type is empty or equals "Public Release" in any letter case.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Reactive.Linq;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public class SplashScreenViewModel : BaseViewModel
{
    private string buildtype;
    private string productversion;
    public SplashScreenViewModel()
    {
        Log.Trace("Entered constructor");
        string val = CommonData.GetApplicationBuildType();
        BuildType = (!string.IsNullOrEmpty(val) && !string.Equals(val, "Public Release", StringComparison.OrdinalIgnoreCase)) ? "(" + val.ToUpper(CultureInfo.CurrentCulture) + ")" : "";
        ProductVersion = CommonData.GetApplicationVersion(false);
        Log.Trace("Exited constructor");
    }

    public string BuildType
    {
        get => buildtype;
        set => this.RaiseAndSetIfChanged(ref buildtype, value);
    }

    public string ProductVersion
    {
        get => productversion;
        set => this.RaiseAndSetIfChanged(ref productversion, value);
    }
    /// <summary>
    /// Returns a logger named for the class where this method is written.
    /// </summary>
    public override NLog.Logger GetClassLogger()
    {
        return NLog.LogManager.GetCurrentClassLogger();
    }

}
