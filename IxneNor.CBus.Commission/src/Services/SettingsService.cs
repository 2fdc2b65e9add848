/*
 * Keeps the current ApplicationSettings in memory, starting from defaults until Load reads the
 * file, and replaces the object on Load, Save or ResetAndSave, each change raising a property
 * notification. Save writes the file before swapping the object, so a failed write leaves Settings
 * as it was. The same folder also receives the window layout through SaveCurrentLayout and
 * ResetLayout, and the log files whose level ReconfigureLogging adjusts and which ExtractLogToFile
 * gathers onto the desktop.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using NLog.Targets;
using ReactiveUI;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Implements <see cref="ISettingsService" />. The settings live as JSON in settings.json, the
    /// saved window layout in layout.xml and the log files in Logs, all in one folder (by default
    /// %APPDATA%\CBus.Commission). The C-Gate section of the settings file tells the program which
    /// C-Gate server to reach.
    /// </summary>
    public class SettingsService : BaseService, ISettingsService
    {
        private const string SettingsFileName = "settings.json";
        private const string LayoutFileName = "layout.xml";
        private const string LogFolderName = "Logs";
        private const string LogTargetName = "logfile";

        /// <summary>
        /// Indented output keeps the saved settings file readable by hand.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        /// <summary>
        /// The root of all three paths below; a folder passed to the constructor replaces the
        /// default.
        /// </summary>
        private readonly string folder;
        private ApplicationSettings settings;
        private bool islayoutchangetriggered;
        private bool setpercentageofscreenrequested;

        public SettingsService(string folder = null)
        {
            this.folder = folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CBus.Commission");
            // Settings holds defaults until Load or Save replaces it.
            this.settings = this.CreateDefaultSettings();
        }

        /// <inheritdoc />
        public ApplicationSettings Settings
        {
            get => this.settings;
            private set => this.RaiseAndSetIfChanged(ref this.settings, value);
        }

        /// <inheritdoc />
        public bool IsLayoutChangeTriggered
        {
            get => this.islayoutchangetriggered;
            set => this.RaiseAndSetIfChanged(ref this.islayoutchangetriggered, value);
        }

        /// <inheritdoc />
        public bool SetPercentageOfScreenRequested
        {
            get => this.setpercentageofscreenrequested;
            set => this.RaiseAndSetIfChanged(ref this.setpercentageofscreenrequested, value);
        }

        private string SettingsPath => Path.Combine(this.folder, SettingsFileName);

        private string LayoutPath => Path.Combine(this.folder, LayoutFileName);

        private string LogFolder => Path.Combine(this.folder, LogFolderName);

        /// <inheritdoc />
        public ApplicationSettings CreateDefaultSettings() => new ApplicationSettings();

        /// <inheritdoc />
        public async Task Load()
        {
            Log.Trace("Entered Load");
            // A missing or unreadable file leaves the defaults in place.
            try
            {
                if (File.Exists(this.SettingsPath))
                {
                    await using var stream = File.OpenRead(this.SettingsPath);
                    // A file holding JSON null deserialises to null, which also falls back to the
                    // defaults.
                    this.Settings = await JsonSerializer.DeserializeAsync<ApplicationSettings>(stream, JsonOptions) ?? this.CreateDefaultSettings();
                }
            }
            catch (Exception ex)
            {
                // Covers unreadable files and malformed JSON alike.
                Log.Error(ex, "The settings file could not be read; the defaults are used.");
                this.Settings = this.CreateDefaultSettings();
            }
            Log.Trace("Exited Load");
        }

        /// <inheritdoc />
        public async Task Save(ApplicationSettings newSettings)
        {
            Log.Trace("Entered Save");
            // Creates the folder on the first save and does nothing when it already exists.
            Directory.CreateDirectory(this.folder);
            await File.WriteAllTextAsync(this.SettingsPath, JsonSerializer.Serialize(newSettings, JsonOptions));
            // Settings changes only after the file write has completed.
            this.Settings = newSettings;
            Log.Trace("Exited Save");
        }

        /// <inheritdoc />
        public Task ResetAndSave() => this.Save(this.CreateDefaultSettings() with { CGate = this.Settings.CGate });

        /// <inheritdoc />
        public void ReconfigureLogging()
        {
            // The setting's enum value is read as an NLog ordinal (0 Trace up to 5 Fatal), so its
            // order must match NLog's levels.
            var level = LogLevel.FromOrdinal((int)this.Settings.General.Logging.Level);
            var config = LogManager.Configuration;
            if (config == null)
            {
                // No NLog configuration file: log to one file a day in the log folder.
                config = new LoggingConfiguration();
                var target = new FileTarget(LogTargetName)
                {
                    FileName = Path.Combine(this.LogFolder, "CBus.Commission.${shortdate}.log"),
                };
                config.AddTarget(target);
                // Logs from the chosen level up to Fatal, into a file named per day through the
                // ${shortdate} layout.
                config.AddRule(level, LogLevel.Fatal, target);
                LogManager.Configuration = config;
                return;
            }

            // With an existing configuration every rule gets the same range, whatever its target;
            // ReconfigExistingLoggers makes loggers that already exist use it.
            foreach (var rule in config.LoggingRules)
            {
                rule.SetLoggingLevels(level, LogLevel.Fatal);
            }
            LogManager.ReconfigExistingLoggers();
        }

        /// <inheritdoc />
        public async Task ExtractLogToFile(ExtractLog current)
        {
            Log.Trace("Entered ExtractLogToFile");
            // FiveDays takes the log files of the last 5 days, TenDays of the last 10, and so on.
            var days = current switch
            {
                ExtractLog.FiveDays => 5,
                ExtractLog.TenDays => 10,
                ExtractLog.FifteenDays => 15,
                ExtractLog.TwentyDays => 20,
                ExtractLog.TwentyFiveDays => 25,
                ExtractLog.ThirtyDays => 30,
                _ => 0,
            };
            // Any other value, such as an unset one, extracts nothing.
            if (days == 0)
            {
                return;
            }
            // Example: FiveDays run on the 10th gives midnight of the 6th, so files last written
            // from the 6th to the 10th are included.
            var since = DateTime.Now.Date.AddDays(1 - days);
            // Flushed first, so entries still buffered by NLog are in the files read below.
            LogManager.Flush();
            Directory.CreateDirectory(this.LogFolder);
            // Oldest first, so the output follows the files in time order.
            var files = new DirectoryInfo(this.LogFolder).GetFiles("*.log")
                .Where(f => f.LastWriteTime >= since)
                .OrderBy(f => f.LastWriteTime);
            // The timestamp gives each extract made in a different second its own file.
            var output = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), $"CBus.Commission.Log.{DateTime.Now:yyyyMMdd-HHmmss}.txt");
            await using (var writer = new StreamWriter(output))
            {
                foreach (var file in files)
                {
                    // FileShare.ReadWrite allows reading the file NLog is still writing.
                    using var reader = new StreamReader(new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    await writer.WriteAsync(await reader.ReadToEndAsync());
                }
            }
            Log.Info($"Log extracted to {output}");
            Log.Trace("Exited ExtractLogToFile");
        }

        /// <inheritdoc />
        public async Task<string> ResetLayout(bool isAppstart)
        {
            Log.Trace("Entered ResetLayout");
            // At start the saved layout is restored while layouts are remembered; otherwise the
            // saved layout is removed and the window keeps the layout it was built with.
            if (isAppstart && this.Settings.General.Layout.RememberWindowLayout && File.Exists(this.LayoutPath))
            {
                return await File.ReadAllTextAsync(this.LayoutPath);
            }

            // Reached when not at start, when layouts are not remembered, or when no saved layout
            // exists.
            if (File.Exists(this.LayoutPath))
            {
                File.Delete(this.LayoutPath);
            }
            Log.Trace("Exited ResetLayout");
            return null;
        }

        /// <inheritdoc />
        public async Task SaveCurrentLayout(string layout)
        {
            // Creates the folder first, so the first layout save works before any settings have
            // been saved.
            Directory.CreateDirectory(this.folder);
            await File.WriteAllTextAsync(this.LayoutPath, layout);
        }
    }
}
