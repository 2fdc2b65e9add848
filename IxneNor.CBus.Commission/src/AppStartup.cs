/*
 * Runs two integrity checks over the executable's folder before the WPF application is allowed to
 * start. The checksum pass hashes each .dll, .exe, .com, .bat and .jar file outside a few excluded
 * subfolders with SHA-512. It then compares the resulting relative-path map against a blocklist of
 * names and against the path|hash lines in CBus.Commission.dat. The signature pass checks the
 * Authenticode signature of the remaining .dll and .exe files, skipping a fixed set of third-party
 * libraries. Each check returns 0 on success or a small positive code, and Main shows that code in
 * an error box and exits before creating the application when either check is non-zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Windows;
using System.IO;

using IxneNor.CBus.Commission.Classes;

namespace IxneNor.CBus.Commission;

public static class AppStartup
{
    /// <summary>
    /// Names are matched case-insensitively against the relative-path keys from GetActualFiles, so
    /// an entry only matches a file directly in the install folder, not one in a subfolder.
    /// </summary>
    private static IList<string> GetRestrictedFiles()
    {
        var result = new List<string>
        {
            // Windows
            "ADVAPI32.dll",
            "BCrypt.dll",
            "bcryptPrimitives.dll",
            "cfgmgr32.dll",
            "clbcatq.dll",
            "clrjit.dll",
            "combase.dll",
            "coreclr.dll",
            "CoreMessaging.dll",
            "CoreUIComponents.dll",
            "CRYPT32.dll",
            "CRYPTBASE.dll",
            "cryptnet.dll",
            "CRYPTSP.dll",
            "d3d9.dll",
            "D3DCompiler_47_cor3.dll",
            "d3d11.dll",
            "dataexchange.dll",
            "dcomp.dll",
            "devobj.dll",
            "DirectWriteForwarder.dll",
            "drvstore.dll",
            "DWMAPI.dll",
            "dwrite.dll",
            "dxcore.dll",
            "dxgi.dll",
            "GDI32.dll",
            "gdi32full.dll",
            "gpapi.dll",
            "hostfxr.dll",
            "hostpolicy.dll",
            "icu.dll",
            "iertutil.dll",
            "igc64.dll",
            "igd9dxva64.dll",
            "igdgmm64.dll",
            "igdinfo64.dll",
            "igdumdim64.dll",
            "imagehlp.dll",
            "IMM32.DLL",
            "InProcessClient64.dll",
            "kern3l32.dll",
            "KERNEL32.DLL",
            "kernel.appcore.dll",
            "KERNELBASE.dll",
            "Microsoft.Win32.Primitives.dll",
            "Microsoft.Win32.Registry.dll",
            "MSASN1.dll",
            "mscorlib.dll",
            "MSCTF.dll",
            "msctfui.dll",
            "msvcp_win.dll",
            "msvcrt.dll",
            "netstandard.dll",
            "netutils.dll",
            "ntd1l.dll",
            "ntdll.dll",
            "ntmarta.dll",
            "nvd3dumx_cfg.dll",
            "nvldumdx.dll",
            "ole32.dll",
            "OLEAUT32.dll",
            "powrprof.dll",
            "PresentationCore.dll",
            "PresentationFramework.dll",
            "PresentationFramework.Aero2.dll",
            "PresentationNative_cor3.dll",
            "profapi.dll",
            "PROPSYS.dll",
            "RPCRT4.dll",
            "rsaenh.dll",
            "sechost.dll",
            "SETUPAPI.dll",
            "SHCORE.dll",
            "SHELL32.dll",
            "shlwapi.dll",
            "srvcli.dll",
            "System.dll",
            "System.Collections.dll",
            "System.Collections.NonGeneric.dll",
            "System.Collections.Specialized.dll",
            "System.ComponentModel.dll",
            "System.ComponentModel.EventBasedAsync.dll",
            "System.ComponentModel.Primitives.dll",
            "System.ComponentModel.TypeConverter.dll",
            "System.Core.dll",
            "System.Diagnostics.Debug.dll",
            "System.Diagnostics.FileVersionInfo.dll",
            "System.Diagnostics.Process.dll",
            "System.Diagnostics.StackTrace.dll",
            "System.Diagnostics.TraceSource.dll",
            "System.IO.FileSystem.dll",
            "System.IO.FileSystem.Watcher.dll",
            "System.Memory.dll",
            "System.Net.Mail.dll",
            "System.Net.Primitives.dll",
            "System.Net.Requests.dll",
            "System.Net.Sockets.dll",
            "System.Net.WebClient.dll",
            "System.Net.WebHeaderCollection.dll",
            "System.Numerics.Vectors.dll",
            "System.Private.CoreLib.dll",
            "System.Private.Uri.dll",
            "System.Private.Xml.dll",
            "System.Reflection.Primitives.dll",
            "System.Resources.ResourceManager.dll",
            "System.Runtime.dll",
            "System.Runtime.CompilerServices.VisualC.dll",
            "System.Runtime.Extensions.dll",
            "System.Runtime.InteropServices.dll",
            "System.Runtime.InteropServices.RuntimeInformation.dll",
            "System.Runtime.Intrinsics.dll",
            "System.Runtime.Loader.dll",
            "System.Security.Cryptography.Algorithms.dll",
            "System.Security.Cryptography.Csp.dll",
            "System.Security.Cryptography.Primitives.dll",
            "System.Text.Encoding.Extensions.dll",
            "System.Threading.Overlapped.dll",
            "System.Threading.Thread.dll",
            "System.Threading.ThreadPool.dll",
            "System.Val",
            "System.Windows.Controls.Ribbon.dll",
            "System.Xaml.dll",
            "System.Xml.dll",
            "textinputframework.dll",
            "TextShaping.dll",
            "twinapi.appcore.dll",
            "ucrtbase.dll",
            "UIAutomationCore.dll",
            "UIAutomationProvider.dll",
            "UIAutomationTypes.dll",
            "UMPDC.dll",
            "urlmon.dll",
            "USER32.dll",
            "uxtheme.dll",
            "VERSION.dll",
            "win32u.dll",
            "windows.storage.dll",
            "WindowsBase.dll",
            "WindowsCodecs.dll",
            "WINMM.dll",
            "WINSTA.dll",
            "wintrust.dll",
            "wintypes.dll",
            "Wldp.dll",
            "wpfgfx_cor3.dll",
            "WS2_32.dll",
            "wtsapi32.dll"            
        };

        return result;
    }

    /// <summary>
    /// Builds a map from lower-cased relative path to lower-cased hex SHA-512 hash for each
    /// matching file under folder, searching all subfolders.
    /// </summary>
    private static IDictionary<string, string> GetActualFiles(string folder)
    {
        var result = new Dictionary<string, string>();

        // IgnoreInaccessible is false, so an unreadable subfolder makes GetFiles throw, which
        // VerifyFileChecksums turns into code 5.
        var options = new EnumerationOptions
        {
            IgnoreInaccessible = false,
            MatchCasing = MatchCasing.CaseInsensitive,
            MatchType = MatchType.Win32,
            RecurseSubdirectories = true,
            ReturnSpecialDirectories = false
        };

        var files = Directory.GetFiles(folder, "*.*", options);

        foreach (var file in files)
        {
            // These are plain substring tests on the full path, so the uninstaller name is skipped
            // wherever it appears, and files at any depth below these folder names are skipped
            // too.
            if (file.Contains("unins000.exe", StringComparison.OrdinalIgnoreCase) ||
                file.Contains(@"\Firmware\", StringComparison.OrdinalIgnoreCase) ||
                file.Contains(@"\Drivers\", StringComparison.OrdinalIgnoreCase) ||
                file.Contains(@"\Graphics\", StringComparison.OrdinalIgnoreCase) ||
                file.Contains(@"\Licenses\", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Only these extensions are hashed; any other file, including CBus.Commission.dat
            // itself, never enters the map and so is neither blocked nor compared.
            if (file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
                file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ||
                file.EndsWith(".com", StringComparison.OrdinalIgnoreCase) ||
                file.EndsWith(".bat", StringComparison.OrdinalIgnoreCase) ||
                file.EndsWith(".jar", StringComparison.OrdinalIgnoreCase))
            {
                // Example: with folder C:\App\ and file C:\App\Sub\Tool.DLL, the slice gives
                // Sub\Tool.DLL and the key becomes sub\tool.dll; TrimStart also copes with a
                // folder given without a trailing separator. The left side of each .dat line must
                // use this same form.
                var key = file[folder.Length..].TrimStart(Path.DirectorySeparatorChar).ToLowerInvariant();
                var value = HashUtilities.ByteArrayToHexString(HashUtilities.GetSha512HashCodeForFile(file)).ToLowerInvariant();

                result.Add(key, value);
            }
        }

        return result;
    }

    /// <summary>
    /// Reads the expected path-to-hash map; a missing .dat file makes ReadLines throw, which the
    /// caller reports as code 5.
    /// </summary>
    private static IDictionary<string, string> GetExpectedFiles(string folder)
    {
        var result = new Dictionary<string, string>();

        var datPath = Path.Combine(folder, "CBus.Commission.dat");

        var lines = File.ReadLines(datPath);

        foreach (string line in lines)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // The line is split at its first pipe only, so the hash side keeps any later pipes. A
            // non-blank line with no pipe gives -1 here, the range below throws, and the whole
            // check ends with code 5.
            var pipeAt = line.IndexOf('|');
            var key = line[..pipeAt];
            var value = line[(pipeAt + 1)..];

            // Both sides are lower-cased to match GetActualFiles, so a path repeated in the file,
            // even with different casing, makes Add throw.
            result.Add(key.ToLowerInvariant(), value.ToLowerInvariant());
        }

        return result;
    }

    /// <summary>
    /// Verify all files in the installation directory, minus a few common application locations that the user might
    /// be using as a for-instance repository of CNI files etc, for integrity compared to when they were packaged.
    /// 
    /// Any file that was not packaged, renamed file, or file with compromised contents/hash will result in failure
    /// of this integrity verification.
    /// </summary>
    private static int VerifyFileChecksums()
    {
        // Return codes: 0 all files pass, 1 a blocklisted name is present, 2 a hashed file has no
        // .dat entry, 3 its hash differs, 4 an actual entry has no identical pair in the expected
        // map, 5 any exception.
        try
        {
            // This is the executable's folder, so launching from elsewhere still checks the
            // install folder.
            var workingDirectory = AppContext.BaseDirectory;

            // The expected map is read first, so a missing or malformed .dat file fails with code
            // 5 before any file is hashed.
            var skeletonFiles = GetExpectedFiles(workingDirectory);
            var actualFiles = GetActualFiles(workingDirectory);
            var restrictedFiles = GetRestrictedFiles();

            // The blocklist pass covers every file before any hash comparison, so a blocked name
            // yields 1 even if it is also unlisted or altered. Sorting only fixes which file is
            // met first; the result is just the code.
            foreach (var actualFile in actualFiles.OrderBy(kvp => kvp.Key))
            {
                if (restrictedFiles.Contains(actualFile.Key, StringComparer.OrdinalIgnoreCase))
                {
                    return 1;
                }
            }

            foreach (var actualFile in actualFiles.OrderBy(kvp => kvp.Key))
            {
                // The loop walks the files found on disk, so each of them needs a .dat entry; .dat
                // entries with no matching file are not looked at.
                if (!skeletonFiles.TryGetValue(actualFile.Key, out var skeletonHash))
                {
                    return 2;
                }

                if (actualFile.Value.ToLowerInvariant() != skeletonHash.ToLowerInvariant())
                {
                    return 3;
                }
            }

            // Except compares whole key/value pairs, yielding any actual entry with no identical
            // entry in the expected map; the first one returns 4.
            foreach (var actualFile in actualFiles.Except(skeletonFiles).OrderBy(kvp => kvp.Key))
            {
                return 4;
            }                
            
            return 0;
        }
        catch
        {
            // Something actually went wrong doing the task, some kind of programatic exception or misbehaving .NET
            // runtime... Do not allow the application to launch.
            return 5;
        }
    }

    /// <summary>
    /// Returns 0 when every inspected file is acceptable, 1 at the first unacceptable result, and 2
    /// on any exception.
    /// </summary>
    private static int VerifyFileSignatures()
    {
        try
        {
            var workingDirectory = AppContext.BaseDirectory;

            // Skipping uses the bare file name and the array's default string comparison, which is
            // case-sensitive, so a file named nlog.dll would still be inspected.
            var thirdPartyFiles = new string[]
            {
                "ActiproSoftware.Editors.Interop.DataGrid.Wpf.dll",
                "ActiproSoftware.Editors.Interop.Grids.Wpf.dll",
                "CountryData.dll",
                "DotNetZip.dll",
                "DynamicData.dll",
                "FluentValidation.dll",
                "Flurl.dll",
                "Flurl.Http.dll",
                "NLog.dll",
                "OxyPlot.dll",
                "OxyPlot.Wpf.dll",
                "OxyPlot.Wpf.Shared.dll",
                "CBus.Language.resources.dll",
                "WPFLocalizeExtension.dll",
                "XAMLMarkupExtensions.dll"
            };

            var options = new EnumerationOptions
            {
                IgnoreInaccessible = false,
                MatchCasing = MatchCasing.CaseInsensitive,
                MatchType = MatchType.Win32,
                RecurseSubdirectories = true,
                ReturnSpecialDirectories = false
            };

            var filesToInspect = new List<string>();

            var files = Directory.GetFiles(workingDirectory, "*.*", options);
            foreach (var file in files)
            {
                // Same excluded folders as the checksum pass, but the uninstaller name is not
                // excluded here, so that .exe is signature-checked.
                if (file.Contains(@"\Firmware\", StringComparison.OrdinalIgnoreCase) ||
                    file.Contains(@"\Drivers\", StringComparison.OrdinalIgnoreCase) ||
                    file.Contains(@"\Graphics\", StringComparison.OrdinalIgnoreCase) ||
                    file.Contains(@"\Licenses\", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (thirdPartyFiles.Contains(Path.GetFileName(file)))
                {
                    continue;
                }

                // .com, .bat and .jar files get the checksum pass only.
                if (file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
                    file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    filesToInspect.Add(file);
                }
            }

            foreach (var fileToInspect in filesToInspect)
            {
                var inspector = new AuthenticodeExaminer.FileInspector(fileToInspect);
                var result = inspector.Validate(AuthenticodeExaminer.RevocationChecking.Offline);

                switch (result)
                {
                    // Expired certificates are still accepted. An untrusted root, or any other
                    // result, rejects the file.
                    case AuthenticodeExaminer.SignatureCheckResult.Valid:
                    case AuthenticodeExaminer.SignatureCheckResult.CertificateExpired:
                        break;

                    case AuthenticodeExaminer.SignatureCheckResult.UntrustedRoot:
                    default:
                        return 1;
                }
            }

            return 0;
        }
        catch
        {
            // Something actually went wrong doing the task, some kind of programatic exception or misbehaving .NET
            // runtime... Do not allow the application to launch.
            return 2;
        }
    }

    /// <summary>
    /// WPF needs its UI thread to be a single-threaded apartment, so this attribute must stay on
    /// the entry point.
    /// </summary>
    [STAThread()]
    public static void Main(string[] args)
    {
        var verifyChecksumResult = VerifyFileChecksums();
        if (verifyChecksumResult > 0)
        {
            // The dialog shows the internal code, but the process exit code is always 1, and codes
            // 1 and 2 from the two passes are told apart only by the message text.
            var message = $"One or more files failed validation checks.{Environment.NewLine}{Environment.NewLine}" +
                $"This could represent an attempt to compromise the security of your system. The application " +
                $"will be terminated as a precaution.{Environment.NewLine}{Environment.NewLine}Error code: {verifyChecksumResult}";

            MessageBox.Show(message, "C-Bus Commission", MessageBoxButton.OK, MessageBoxImage.Error);

            // Environment.Exit ends the process here, so after a failure neither the second check
            // nor the application runs.
            Environment.Exit(1);
        }

        verifyChecksumResult = VerifyFileSignatures();
        if (verifyChecksumResult > 0)
        {
            var message = $"One or more files failed signature checks.{Environment.NewLine}{Environment.NewLine}" +
                $"This could represent an attempt to compromise the security of your system. The application " +
                $"will be terminated as a precaution.{Environment.NewLine}{Environment.NewLine}Error code: {verifyChecksumResult}";

            MessageBox.Show(message, "C-Bus Commission", MessageBoxButton.OK, MessageBoxImage.Error);

            Environment.Exit(1);
        }

        // Both checks have returned 0 by this point; InitializeComponent loads the application's
        // markup before Run starts the message loop, which blocks until shutdown.
        using (var application = new App())
        {
            application.InitializeComponent();

            application.Run();
        }
    }
}
