/*
 * Builds the list of web browsers installed on this Windows machine. It reads the
 * StartMenuInternet registry keys of the current user, then of the 64-bit and 32-bit machine
 * views, then a fixed table of usual install folders. Every candidate goes through AddBrowser,
 * which normalizes the path, skips an executable already recorded under any key, and derives an id
 * and display name mostly from the file name. The shared dictionary is filled in that order, so
 * the first source to report an executable decides its entry. The result drops missing files and
 * Internet Explorer and is sorted by a fixed id rank, then by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SELTEZA.B2BDesktop.Models;

namespace SELTEZA.B2BDesktop.Services
{
    public sealed class BrowserService
    {
        public IList<BrowserInfo> GetInstalledBrowsers()
        {
            var found = new Dictionary<string, BrowserInfo>(StringComparer.OrdinalIgnoreCase);

            // Order matters: current-user registrations are read first, so when the same
            // executable shows up again in a machine hive or in the known-path table, the earlier
            // entry, with its id and name, is kept.
            ReadRegisteredBrowsers(found, RegistryHive.CurrentUser, RegistryView.Default);
            ReadRegisteredBrowsers(found, RegistryHive.LocalMachine, RegistryView.Registry64);
            ReadRegisteredBrowsers(found, RegistryHive.LocalMachine, RegistryView.Registry32);
            AddKnownBrowserPaths(found);

            // Each entry already passed File.Exists in AddBrowser; this filter repeats the check
            // on the final list and keeps blank paths away from the later steps.
            return found.Values
                .Where(x => !string.IsNullOrWhiteSpace(x.ExecutablePath) && File.Exists(x.ExecutablePath))
                .Where(x => !IsLegacyInternetExplorer(x))
                .OrderBy(GetSortOrder)
                .ThenBy(x => x.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Each subkey under SOFTWARE\Clients\StartMenuInternet in the given hive and view is one
        /// browser. The subkey name becomes the raw id and its default value the raw display name.
        /// The default value of shell\open\command supplies the executable.
        /// </summary>
        private static void ReadRegisteredBrowsers(IDictionary<string, BrowserInfo> found, RegistryHive hive, RegistryView view)
        {
            // Any failure opening the hive or the key is swallowed, so an inaccessible hive just
            // contributes no browsers.
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (var browsersKey = baseKey.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
                {
                    if (browsersKey == null)
                        return;

                    foreach (var subKeyName in browsersKey.GetSubKeyNames())
                    {
                        // A per-subkey try keeps one unreadable or malformed entry from aborting
                        // the rest of the loop.
                        try
                        {
                            using (var browserKey = browsersKey.OpenSubKey(subKeyName))
                            using (var commandKey = browserKey == null ? null : browserKey.OpenSubKey(@"shell\open\command"))
                            {
                                if (browserKey == null || commandKey == null)
                                    continue;

                                var exePath = ExtractExecutablePath(commandKey.GetValue(null) as string);
                                if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
                                    continue;

                                var displayName = browserKey.GetValue(null) as string;
                                AddBrowser(found, subKeyName, displayName, exePath);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fallback for browsers not registered under StartMenuInternet. It checks fixed locations
        /// under Program Files, Program Files (x86) and the local application data folder for seven
        /// known ids.
        /// </summary>
        private static void AddKnownBrowserPaths(IDictionary<string, BrowserInfo> found)
        {
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            var programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            AddKnown(found, "chrome", "Google Chrome",
                Path.Combine(programFiles, "Google", "Chrome", "Application", "chrome.exe"),
                Path.Combine(programFilesX86, "Google", "Chrome", "Application", "chrome.exe"),
                Path.Combine(localAppData, "Google", "Chrome", "Application", "chrome.exe"));

            AddKnown(found, "edge", "Microsoft Edge",
                Path.Combine(programFiles, "Microsoft", "Edge", "Application", "msedge.exe"),
                Path.Combine(programFilesX86, "Microsoft", "Edge", "Application", "msedge.exe"));

            AddKnown(found, "firefox", "Mozilla Firefox",
                Path.Combine(programFiles, "Mozilla Firefox", "firefox.exe"),
                Path.Combine(programFilesX86, "Mozilla Firefox", "firefox.exe"));

            AddKnown(found, "opera", "Opera",
                Path.Combine(localAppData, "Programs", "Opera", "opera.exe"),
                Path.Combine(programFiles, "Opera", "opera.exe"),
                Path.Combine(programFilesX86, "Opera", "opera.exe"));

            // This path contains "Opera GX", which NormalizeId and NormalizeDisplayName use to
            // tell it apart from the plain entry that shares the file name opera.exe.
            AddKnown(found, "operagx", "Opera GX",
                Path.Combine(localAppData, "Programs", "Opera GX", "opera.exe"));

            AddKnown(found, "brave", "Brave",
                Path.Combine(programFiles, "BraveSoftware", "Brave-Browser", "Application", "brave.exe"),
                Path.Combine(programFilesX86, "BraveSoftware", "Brave-Browser", "Application", "brave.exe"),
                Path.Combine(localAppData, "BraveSoftware", "Brave-Browser", "Application", "brave.exe"));

            AddKnown(found, "vivaldi", "Vivaldi",
                Path.Combine(programFiles, "Vivaldi", "Application", "vivaldi.exe"),
                Path.Combine(programFilesX86, "Vivaldi", "Application", "vivaldi.exe"),
                Path.Combine(localAppData, "Vivaldi", "Application", "vivaldi.exe"));
        }

        /// <summary>
        /// Adds only the first candidate that exists, so argument order sets priority and at most
        /// one entry per id comes from here. AddBrowser may still skip it if a registry source
        /// already recorded the same executable.
        /// </summary>
        private static void AddKnown(IDictionary<string, BrowserInfo> found, string id, string displayName, params string[] candidates)
        {
            foreach (var candidate in candidates)
            {
                if (string.IsNullOrWhiteSpace(candidate) || !File.Exists(candidate))
                    continue;

                AddBrowser(found, id, displayName, candidate);
                return;
            }
        }

        /// <summary>
        /// Central insert used by both discovery paths. Quotes and surrounding whitespace are
        /// stripped and the path is made absolute; if GetFullPath throws, the trimmed raw path is
        /// used as is.
        /// </summary>
        private static void AddBrowser(IDictionary<string, BrowserInfo> found, string rawId, string rawDisplayName, string executablePath)
        {
            if (string.IsNullOrWhiteSpace(executablePath))
                return;

            string normalizedPath;
            try
            {
                normalizedPath = Path.GetFullPath(executablePath.Trim().Trim('"'));
            }
            catch
            {
                normalizedPath = executablePath.Trim().Trim('"');
            }

            if (!File.Exists(normalizedPath))
                return;

            // Deduplicates by executable path, case-insensitively, across every entry already
            // stored, whatever key it sits under.
            var existing = found.Values.FirstOrDefault(x => string.Equals(x.ExecutablePath, normalizedPath, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return;

            // The raw id and name are only fallbacks; known executable names override them (see
            // NormalizeId and NormalizeDisplayName).
            var id = NormalizeId(rawId, normalizedPath);
            var displayName = NormalizeDisplayName(rawDisplayName, normalizedPath);

            // Two different executables with the same id get suffixed keys. For example, a second
            // chrome.exe in another folder is stored as "chrome-2" and a third as "chrome-3". The
            // suffixed key is also the stored Id, so GetSortOrder ranks it with the unknown ids at
            // 100.
            var key = id;
            var i = 2;
            while (found.ContainsKey(key))
            {
                key = id + "-" + i.ToString();
                i++;
            }

            found[key] = new BrowserInfo
            {
                Id = key,
                DisplayName = displayName,
                ExecutablePath = normalizedPath
            };
        }

        /// <summary>
        /// Maps known executable file names to fixed ids, whatever the registry subkey is called.
        /// Otherwise it uses the raw id, or the file name if the raw id is blank, lowercased and
        /// with invalid file-name characters removed, and falls back to "browser" when nothing is
        /// left.
        /// </summary>
        private static string NormalizeId(string rawId, string executablePath)
        {
            var fileName = Path.GetFileNameWithoutExtension(executablePath) ?? string.Empty;
            var fullPath = executablePath ?? string.Empty;

            if (fileName.Equals("msedge", StringComparison.OrdinalIgnoreCase)) return "edge";
            if (fileName.Equals("chrome", StringComparison.OrdinalIgnoreCase)) return "chrome";
            if (fileName.Equals("firefox", StringComparison.OrdinalIgnoreCase)) return "firefox";
            if (fileName.Equals("brave", StringComparison.OrdinalIgnoreCase)) return "brave";
            if (fileName.Equals("vivaldi", StringComparison.OrdinalIgnoreCase)) return "vivaldi";
            // opera.exe serves both variants, so the full path decides: a path containing "Opera
            // GX" anywhere yields "operagx".
            if (fileName.Equals("opera", StringComparison.OrdinalIgnoreCase))
                return fullPath.IndexOf("Opera GX", StringComparison.OrdinalIgnoreCase) >= 0 ? "operagx" : "opera";

            var cleaned = string.IsNullOrWhiteSpace(rawId) ? fileName : rawId;
            cleaned = (cleaned ?? "browser").Trim().ToLowerInvariant();

            // Example: a raw id "My:Browser" is lowercased to "my:browser" and becomes "mybrowser"
            // once ':' is removed.
            foreach (var c in Path.GetInvalidFileNameChars())
                cleaned = cleaned.Replace(c.ToString(), string.Empty);

            return string.IsNullOrWhiteSpace(cleaned) ? "browser" : cleaned;
        }

        /// <summary>
        /// Uses the same file-name mapping as NormalizeId, so known browsers get fixed names
        /// whatever the registry says. Otherwise it takes the registry default value unless that
        /// starts with "@", and as a last resort the file name without extension.
        /// </summary>
        private static string NormalizeDisplayName(string rawDisplayName, string executablePath)
        {
            var fileName = Path.GetFileName(executablePath) ?? string.Empty;
            var fullPath = executablePath ?? string.Empty;

            if (fileName.Equals("msedge.exe", StringComparison.OrdinalIgnoreCase)) return "Microsoft Edge";
            if (fileName.Equals("chrome.exe", StringComparison.OrdinalIgnoreCase)) return "Google Chrome";
            if (fileName.Equals("firefox.exe", StringComparison.OrdinalIgnoreCase)) return "Mozilla Firefox";
            if (fileName.Equals("brave.exe", StringComparison.OrdinalIgnoreCase)) return "Brave";
            if (fileName.Equals("vivaldi.exe", StringComparison.OrdinalIgnoreCase)) return "Vivaldi";
            if (fileName.Equals("opera.exe", StringComparison.OrdinalIgnoreCase))
                return fullPath.IndexOf("Opera GX", StringComparison.OrdinalIgnoreCase) >= 0 ? "Opera GX" : "Opera";

            // A value starting with "@" is an indirect resource string reference rather than
            // readable text, so it is not shown.
            if (!string.IsNullOrWhiteSpace(rawDisplayName) && !rawDisplayName.StartsWith("@", StringComparison.Ordinal))
                return rawDisplayName.Trim();

            return Path.GetFileNameWithoutExtension(executablePath) ?? "Tarayıcı";
        }

        /// <summary>
        /// Pulls the executable out of a shell open command line after expanding environment
        /// variables. A quoted first token is returned without its quotes: "\"C:\A B\x.exe\" --
        /// \"%1\"" gives C:\A B\x.exe. An unquoted command is cut right after the first ".exe";
        /// otherwise the whole trimmed text is returned.
        /// </summary>
        private static string ExtractExecutablePath(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return string.Empty;

            var value = Environment.ExpandEnvironmentVariables(command.Trim());

            if (value.StartsWith("\"", StringComparison.Ordinal))
            {
                var closing = value.IndexOf('"', 1);
                // closing > 1 rejects an empty pair of quotes; that case, like an unmatched
                // opening quote, falls through to the .exe search.
                if (closing > 1)
                    return value.Substring(1, closing - 1);
            }

            var exeIndex = value.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (exeIndex >= 0)
                return value.Substring(0, exeIndex + 4).Trim().Trim('"');

            return value.Trim().Trim('"');
        }

        /// <summary>
        /// Matches either the executable name or a display name containing "Internet Explorer", so
        /// an entry is excluded if either one matches.
        /// </summary>
        private static bool IsLegacyInternetExplorer(BrowserInfo browser)
        {
            if (browser == null)
                return false;

            var fileName = Path.GetFileName(browser.ExecutablePath ?? string.Empty);
            if (string.Equals(fileName, "iexplore.exe", StringComparison.OrdinalIgnoreCase))
                return true;

            return (browser.DisplayName ?? string.Empty).IndexOf("Internet Explorer", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Gives known ids a fixed rank in steps of ten. Every other id, including suffixed ones
        /// such as "chrome-2", gets 100 and is then ordered by display name.
        /// </summary>
        private static int GetSortOrder(BrowserInfo browser)
        {
            switch ((browser.Id ?? string.Empty).ToLowerInvariant())
            {
                case "chrome": return 10;
                case "edge": return 20;
                case "firefox": return 30;
                case "opera": return 40;
                case "operagx": return 50;
                case "brave": return 60;
                case "vivaldi": return 70;
                default: return 100;
            }
        }
    }
}
