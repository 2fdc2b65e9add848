/*
 * Central access to the program's folders and version details. Each directory property works out
 * its path again every time it is read. Program folders come from the running executable's path.
 * Document and application data folders go through helpers that create the folder on disk if it is
 * missing, so reading one of those properties (or one built on them, such as the asset folders)
 * can touch the disk. The version and build helpers read the entry assembly or a given file. They
 * log entry and exit at trace level, and on any exception they log an error and return an empty
 * string or 0 instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Core
{
    #region CommonData
    public static class CommonData
    {
        /// <summary>
        /// Shared logger, used by the methods below for their entry, exit and error messages.
        /// </summary>
        public static NLog.Logger Log { get; } = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Folder of the running executable; Data, Firmware, Graphics and Help hang off it and are
        /// never created by this class.
        /// </summary>
        public static string ApplicationDirectory => Path.GetDirectoryName(Environment.ProcessPath);

        /// <summary>
        /// Built on DocumentsDirectory, so reading this, or the two asset folders below it, creates
        /// the documents folder if it does not exist yet.
        /// </summary>
        public static string AssetsDirectory => Path.Combine(DocumentsDirectory, "Assets");

        public static string CBusDaliGatewayFirmwareDirectory => Path.Combine(FirmwareDirectory, "CDG");

        public static string CBusDeviceGraphicsDirectory => Path.Combine(GraphicsDirectory, "C-Bus");

        /// <summary>
        /// Each read goes through GetApplicationDataDirectory, which creates the folder if needed.
        /// </summary>
        public static string CommonApplicationDataDirectory => GetApplicationDataDirectory(Environment.SpecialFolder.CommonApplicationData);

        public static string CustomKeyFunctionsStorageDirectory => Path.Combine(AssetsDirectory, "Custom Key Functions");

        public static string DataDirectory => Path.Combine(ApplicationDirectory, "Data");

        public static string DigitalDimmerFirmwareDirectory => Path.Combine(FirmwareDirectory, "DIMDD");

        /// <summary>
        /// Reading this creates the folder under My Documents if it is missing.
        /// </summary>
        public static string DocumentsDirectory => GetDocumentsDirectory(Environment.SpecialFolder.MyDocuments);

        public static string EdltFirmwareDirectory => Path.Combine(FirmwareDirectory, "EDLT");

        /// <summary>
        /// The firmware subfolders (CDG, DIMDD, EDLT, KEY, RELDN) are only joined onto this path
        /// and are not created.
        /// </summary>
        public static string FirmwareDirectory => Path.Combine(ApplicationDirectory, "Firmware");

        public static string GraphicsDirectory => Path.Combine(ApplicationDirectory, "Graphics");

        public static string HelpDirectory => Path.Combine(ApplicationDirectory, "Help");

        public static string KeyInputFirmwareDirectory => Path.Combine(FirmwareDirectory, "KEY");

        public static string LoadProfileDimmingCurveStorageDirectory => Path.Combine(AssetsDirectory, "Load Profile and Dimming Curve Files");

        public static string LocalApplicationDataDirectory => GetApplicationDataDirectory(Environment.SpecialFolder.LocalApplicationData);

        public static string RelayFirmwareDirectory => Path.Combine(FirmwareDirectory, "RELDN");

        public static string RoamingApplicationDataDirectory => GetApplicationDataDirectory(Environment.SpecialFolder.ApplicationData);


        // https://docs.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings
        public static string ConvertUTCTimeToLocalTime(DateTime? utctime)
        {
            // 31/12/2016 18:51
            return ConvertUTCTimeToLocalTime(utctime, "dd/MM/yyyy HH:mm");
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise the value is written with its default
        /// ToString and parsed back in the current culture, which drops fractions of a second. It
        /// is then marked as UTC, converted to the machine's local time, and formatted with the
        /// given pattern.
        /// </summary>
        public static string ConvertUTCTimeToLocalTime(DateTime? utctime, string format)
        {
            if (!utctime.HasValue)
            {
                return string.Empty;
            }

            var date = DateTime.Parse(utctime.ToString());
            // SpecifyKind only relabels the value without shifting the clock reading, so
            // ToLocalTime applies the local offset exactly once, whatever Kind the caller passed
            // in.
            var kindDate = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            var localtime = kindDate.ToLocalTime();

            return localtime.ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Reads the AssemblyConfigurationAttribute set on the entry assembly at build time. It
        /// returns that attribute's Configuration text, or an empty string when there is no such
        /// attribute or anything throws.
        /// </summary>
        public static string GetApplicationBuildType()
        {
            Log.Trace("Entered GetApplicationBuildType");
            try
            {

                var entryAssembly = Assembly.GetEntryAssembly();
                var attrs = entryAssembly.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);

                if (attrs.Length > 0)
                {
                    // Only the first matching attribute is used.
                    var ac = attrs.First() as AssemblyConfigurationAttribute;
                    return ac.Configuration;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in GetApplicationBuildType");
                return "";
            }
            finally
            {
                Log.Trace("Exited GetApplicationBuildType");
            }
        }

        private static string GetApplicationDataDirectory(Environment.SpecialFolder rootfolder)
        {
            // The path is the special folder, then the company name, then the product title. A
            // null title is replaced by an empty string, so the path then ends at the company
            // folder. CreateDirectory also creates any missing parent folders. Errors are not
            // caught here and reach the caller.
            var directory = Path.Combine(Environment.GetFolderPath(rootfolder), Common.Company, Common.Title_CBusCommission ?? "");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            return directory;
        }

        private static string GetDocumentsDirectory(Environment.SpecialFolder rootfolder)
        {
            // Unlike the application data path, the documents path has no company segment, only
            // the product title under the special folder.
            var directory = Path.Combine(Environment.GetFolderPath(rootfolder), Common.Title_CBusCommission ?? "");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            return directory;
        }

        /// <summary>
        /// Returns the major part of the entry assembly's file version, or 0 when reading it fails.
        /// </summary>
        public static int GetApplicationMajorVersion()
        {
            Log.Trace("Entered GetApplicationMajorVersion");
            try
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                var fileVersion = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
                return fileVersion.FileMajorPart;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in GetApplicationMajorVersion");
                return 0;
            }
            finally
            {
                Log.Trace("Exited GetApplicationMajorVersion");
            }
        }

        public static string GetApplicationVersion(bool wantFileVersion = true)
        {
            Log.Trace("Entered GetApplicationVersion");
            try
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                var fileVersion = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
                return wantFileVersion ? fileVersion.FileVersion : $"{fileVersion.ProductMajorPart}.{fileVersion.ProductMinorPart}.{fileVersion.ProductBuildPart}";
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in GetApplicationVersion");
                return "";
            }
            finally
            {
                Log.Trace("Exited GetApplicationVersion");
            }
        }
        
        /// <summary>
        /// Gets the product version of the given assembly file
        /// </summary>
        /// <param name="assemblyFile">path to the assembly file</param>
        /// <param name="wantFileVersion">boolean to indicates if this method should returns file version over product version</param>
        /// <returns>product version of the given assembly file or empty string if error occurs</returns>
        public static string GetAssemblyVersion(string assemblyFile, bool wantFileVersion = true)
        {
            Log.Trace("Entered GetAssemblyVersion");
            try
            {
                // Reads the given file instead of the entry assembly. A missing file throws inside
                // the try, which is logged and turned into an empty string.
                var fileVersion = FileVersionInfo.GetVersionInfo(assemblyFile);
                return wantFileVersion? fileVersion.FileVersion : $"{fileVersion.ProductMajorPart}.{fileVersion.ProductMinorPart}.{fileVersion.ProductBuildPart}";
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in GetAssemblyVersion");
                return "";
            }
            finally
            {
                Log.Trace("Exited GetAssemblyVersion");
            }
        }
    }
    #endregion
}
