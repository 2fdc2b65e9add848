using System.Threading.Tasks;
using ReactiveUI;

namespace IxneNor.CBus.Services;

// The logging level.
public enum LoggingLevel
{
    // Trace level logging.
    Trace = 0,
    // Debug level logging.
    Debug = 1,
    // Information level logging.
    Information = 2,
    // Warning level logging.
    Warning = 3,
    // Error level logging.
    Error = 4,
    // Fatal level logging.
    Fatal = 5
}

// The different visual modes of operation.
public enum OperationTypes
{
    // The data store should be refreshed, all objects overwritten.
    Refresh = 0,
    // New objects were added.
    Added = 1,
    // Objects were removed.
    Removed = 2,
    // Objects were edited. If the operation specifies one item,
    // only this item should be refreshed. Including changed attribute(s).
    Edited = 3
}

// The unit of temperature.
public enum Temperature
{
    // Temperature in °C.
    Celsius = 0,
    // Temperature in °F.
    Fahrenheit = 1
}

// How tags will be displayed.
public enum TagDisplayFormat
{
    // Only standard tags name.
    StandardTagNames = 0,
    // Standard tags name and value.
    StandardTagNamesWithValues = 1,
    // Standard tags name and value with hexadecimal (only if applicable).
    StandardTagNamesWithValuesAndHexadecimal = 2
}

/// <summary>
/// IReactiveObject lets the UI react when the layout flags below change.
/// </summary>
public interface ISettingsService : IReactiveObject
{
    /// <summary>
    /// Read-only reference; new values are stored through Save with a whole ApplicationSettings
    /// object.
    /// </summary>
    ApplicationSettings Settings { get; }

    // Whether the layout is changed while the application is running.
    bool IsLayoutChangeTriggered { get; set; }

    // Whether the set percentage of screen is requested.
    bool SetPercentageOfScreenRequested { get; set; }

    // Saves the application settings.
    Task Save(ApplicationSettings newSettings);

    // Resets and saves.
    Task ResetAndSave();

    // Load application settings.
    Task Load();

    // Creates the default settings.
    ApplicationSettings CreateDefaultSettings();

    // Reconfigures the application logging according to the new log level.
    void ReconfigureLogging();

    // Extracts the application log to a file with the extension .txt.
    Task ExtractLogToFile(ExtractLog current);

    // Restore the default application layout.
    // This will remove all the saved layouts.
    Task<string> ResetLayout(bool isAppstart);

    // Saves the layout according to the user mode.
    Task SaveCurrentLayout(string layout);
}
