/*
 * Opens a named help page in the system's default viewer, but only after checking the help
 * folder's script files against a list of expected SHA-512 checksums. Topic titles map to page
 * file names through a table that is built lazily from a CSV file in the help directory the first
 * time TopicMap is read. Every DisplayTopic call repeats the check: it hashes each .js file found
 * under the help directory and compares it with the entries read from Help.dat. It refuses to open
 * anything if a file is not listed or its hash differs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NLog;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.Classes
{
    public static class HelpManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static Logger Log => logger;

        private static IDictionary<string, string> topicmap;

        public static IDictionary<string, string> TopicMap
        {
            get
            {
                // The map is built only once; if loading fails, it stays empty and is not retried,
                // because the field is no longer null.
                if (topicmap is null)
                {
                    topicmap = new Dictionary<string, string>();

                    LoadTopicMap();
                }

                return topicmap;
            }
        }

        public static void DisplayTopic(string topic)
        {
            if (!VerifyHelpFiles())
            {
                // When verification fails, callers get a plain exception rather than a false
                // result.
                throw new Exception("The online help system failed the verification process.");
            }

            // An unknown topic makes the indexer throw KeyNotFoundException.
            var filename = TopicMap[topic];
            // Only the built-in Index entry opens an .htm page; every topic read from the CSV
            // opens as .html.
            var extension = topic.Equals("Index", StringComparison.OrdinalIgnoreCase) ? "htm" : "html";
            var lookup = Path.Combine(CommonData.HelpDirectory, $"{filename}.{extension}");
            // UseShellExecute hands the file to whatever application is associated with its
            // extension.
            var psi = new ProcessStartInfo(lookup)
            {
                UseShellExecute = true,
                WorkingDirectory = CommonData.HelpDirectory
            };

            Process.Start(psi);
        }

        private static void LoadTopicMap()
        {
            // TopicMap assigns the field before it calls this method, so this guard only matters
            // for other callers.
            if (topicmap is null)
            {
                return;
            }

            try
            {
                topicmap.Clear();
                // Index is added first, so a CSV row titled Index is later skipped as a duplicate.
                topicmap.Add("Index", "index");

                var lookup = Path.Combine(CommonData.HelpDirectory, "id-out.csv");

                if (!File.Exists(lookup))
                {
                    return;
                }

                var lines = File.ReadAllLines(lookup); // skips first line (header of csv if there is one)
                // Each row needs exactly three comma-separated fields: the first is the title key,
                // the second is the page name, and the third is not used. A title that contains a
                // comma produces more fields and is rejected.
                for (int index = 1; index < lines.Length; index++)
                {
                    var sectionExtractor = lines[index]
                        .Split(",", StringSplitOptions.None);

                    if (sectionExtractor.Length != 3)
                    {
                        Log.Warn($"Help topic \"{lines[index]}\" has an invalid format and could not be mapped as a result.");
                        continue;
                    }

                    if (sectionExtractor[0].Equals("--- No Element Title Found ---", StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Info("Internal help topic reference encountered in map has been ignored.");
                        continue;
                    }

                    // Keys compare case-sensitively, since the dictionary uses the default
                    // comparer.
                    if (topicmap.ContainsKey(sectionExtractor[0]))
                    {
                        Log.Warn($"Topic title \"{sectionExtractor[0]}\" already exists in map and has been ignored.");
                        continue;
                    }

                    topicmap.Add(sectionExtractor[0], sectionExtractor[1]);

                    var msg = $"Added help topic map \"{sectionExtractor[0]}\" > \"{sectionExtractor[1]}\"";

                    Log.Debug(msg);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name} - {ex.Message}");
                // A failure partway through leaves the map empty, without even the Index entry.
                topicmap.Clear();
            }
        }

        private static bool VerifyHelpFiles()
        {
            try
            {
                // A read error in Help.dat produces an empty expected map, which makes any .js
                // file on disk count as unexpected.
                var expected = GetExpectedFiles();
                // Errors while listing or hashing files are rethrown and reach the catch below,
                // which reports verification as failed.
                var actual = GetActualFiles();

                // Cycle each actual file to check if it is unexpected or matches
                foreach (var af in actual.OrderBy(kvp => kvp.Key))
                {
                    // if the actual file is not expected to be there fail the checksum
                    if (!expected.TryGetValue(af.Key, out var value))
                    {
                        // Sorting by key only fixes the order of the checks; the first file that
                        // fails ends the loop with false.
                        Log.Error("Online help verification error (unexpected file). Help will not be started as a precaution");
                        return false;
                    }

                    // If a file is expected and found check the hashes for equality
                    if (af.Value.ToLowerInvariant() == value.ToLowerInvariant()) continue;

                    Log.Error("Online help verification error (checksum mismatch). Help will not be started as a precaution");
                    return false; // if the equality fails then fail the checksum
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                Log.Error($"Online help verification error ({ex.GetType().Name}). Help will not be started as a precaution");
                return false;
            }
        }

        private static IDictionary<string, string> GetActualFiles()
        {
            var results = new Dictionary<string, string>();

            try
            {
                var options = new EnumerationOptions
                {
                    IgnoreInaccessible = false,            // throw if any folder cannot be read
                    MatchCasing = MatchCasing.CaseInsensitive,  // ignores casing on windows systems
                    MatchType = MatchType.Win32,
                    RecurseSubdirectories = true,
                    ReturnSpecialDirectories = false
                };

                // Searches all subfolders for .js files only; with IgnoreInaccessible off, an
                // unreadable folder throws instead of being skipped.
                var files = Directory.GetFiles(CommonData.HelpDirectory, "*.js", options);

                foreach (var file in files)
                {
                    // Make all the strings lower case so the comparison is explicit
                    var key = file.Substring(CommonData.HelpDirectory.Length, file.Length - CommonData.HelpDirectory.Length)
                        .TrimStart(Path.DirectorySeparatorChar).ToLowerInvariant();
                    // The key is the path relative to the help directory, lowercased and without a
                    // leading separator, so scripts\app.js under the help folder gives
                    // "scripts\app.js". The value is 128 lowercase hex digits, or an empty string
                    // if hashing failed, and an empty string never matches a listed checksum.
                    var value = HashUtilities.ByteArrayToHexString(HashUtilities.GetSha512HashCodeForFile(file)).ToLowerInvariant();

                    // Add throws on a repeated key; the exception is logged and rethrown.
                    results.Add(key, value);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name} - {ex.Message}");
                throw;
            }

            return results;
        }

        private static IDictionary<string, string> GetExpectedFiles()
        {
            var results = new Dictionary<string, string>();

            try
            {
                // Each non-blank line has the form "relative path|checksum"; the path must use the
                // same separators as the keys built in GetActualFiles, or it will not match.
                foreach (var line in File.ReadLines(Path.Combine(CommonData.HelpDirectory, "Help.dat")))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    // Splits at the first '|', so the checksum keeps any later '|' characters. A
                    // line with no '|' gives -1 here, which makes Substring throw and clears the
                    // whole map.
                    var index = line.IndexOf('|');
                    var filename = line.Substring(0, index);
                    var checksum = line[(index + 1)..];

                    // Make all the strings lower case so the comparison is explicit
                    results.Add(filename.ToLowerInvariant(), checksum.ToLowerInvariant());
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name} - {ex.Message}");
                // Any error, including a duplicate file name, clears the map, so partly read data
                // is never used.
                results.Clear();
            }

            return results;
        }
    }
}
