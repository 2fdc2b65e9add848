namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// The entries of the main menu that DisplayMenuItem opens.
/// </summary>
public enum MainMenuItem
{
    Projects,
    FirmwareUpdate,
    Settings,
    Help,
    About,
    Exit
}
