/*
 * Checks the panel for a newer desktop build, downloads its installer and starts it silently.
 * CheckAsync compares the running file version with the version text the panel returns.
 * DownloadInstallerAsync takes the version to expect, such as CheckAsync's LatestVersion; it
 * clears older installers from the per-user Updates folder, downloads the new one and verifies its
 * size and file version. LaunchInstaller then runs the returned path elevated. Version text from
 * the panel and from file metadata goes through NormalizeVersionText before it is parsed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SELTEZA.B2BDesktop.Infrastructure;
using SELTEZA.B2BDesktop.Models;

namespace SELTEZA.B2BDesktop.Services;

public sealed class UpdateService
{
    public async Task<UpdateCheckResult> CheckAsync()
    {
        var currentVersion = GetCurrentVersion();
        // Throws InvalidOperationException if the panel reply is not a version, so a returned
        // result never has a null LatestVersion.
        var latestVersion = await GetLatestVersionAsync();

        return new UpdateCheckResult
        {
            CurrentVersion = currentVersion,
            LatestVersion = latestVersion,
            UpdateAvailable = latestVersion.CompareTo(currentVersion) > 0
        };
    }

    public async Task<string> DownloadInstallerAsync(Version expectedVersion, Action<int>? progressChanged)
    {
        // Adds TLS 1.2 to the process-wide protocol set without removing others, which affects
        // every later request in the process.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

        var updatesDir = Path.Combine(AppPaths.UserRoot, "Updates");
        Directory.CreateDirectory(updatesDir);

        // Only files matching the installer name pattern are removed, so other files in the folder
        // are kept.
        foreach (var filePath in Directory.GetFiles(updatesDir, "B2BSETUP-*.exe"))
        {
            try
            {
                File.Delete(filePath);
            }
            catch
            {
                // Temp temizligi yapilamazsa yeni kurulum denemesi yine de devam eder.
            }
        }

        // The name carries the expected version, for example B2BSETUP-1.2.10.0.exe, so the next
        // run's cleanup pattern matches it.
        var installerPath = Path.Combine(updatesDir, $"B2BSETUP-{expectedVersion}.exe");
        // The URL does not name a version; the downloaded file's own version is checked
        // afterwards.
        var downloadUrl = BuildInstallerDownloadUrl();
        using (var client = new WebClient())
        {
            client.Headers[HttpRequestHeader.UserAgent] = "SELTEZA-B2BDesktop-Updater/" + GetCurrentVersion();
            client.DownloadProgressChanged += (_, e) => progressChanged?.Invoke(e.ProgressPercentage);
            await client.DownloadFileTaskAsync(new Uri(downloadUrl), installerPath);
        }
        // A failed check throws but leaves the file on disk until the next download clears it.
        ValidateInstaller(installerPath, expectedVersion);

        return installerPath;
    }

    public void LaunchInstaller(string installerPath, string profileId)
    {
        if (string.IsNullOrWhiteSpace(installerPath) || !File.Exists(installerPath))
            throw new FileNotFoundException("Güncelleme kurulum dosyası bulunamadı.", installerPath);

        var args = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /CLOSEAPPLICATIONS /AUTOUPDATE=1";
        // Double quotes are stripped so the id fits one quoted argument: a"b becomes
        // /PROFILE="ab".
        if (!string.IsNullOrWhiteSpace(profileId))
            args += $" /PROFILE=\"{profileId.Replace("\"", string.Empty)}\"";

        // The runas verb with shell execute requests elevation; if the user declines,
        // Process.Start throws.
        Process.Start(new ProcessStartInfo
        {
            FileName = installerPath,
            Arguments = args,
            UseShellExecute = true,
            Verb = "runas",
            WorkingDirectory = Path.GetDirectoryName(installerPath)
        });
    }

    /// <summary>
    /// Prefers the executing assembly's file version, then its assembly version, then 0.0.0.0.
    /// </summary>
    public static Version GetCurrentVersion()
    {
        var productVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        return Version.TryParse(NormalizeVersionText(productVersion), out var parsed)
            ? parsed
            : System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);
    }

    private static async Task<Version> GetLatestVersionAsync()
    {
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        var url = $"{AppConstants.PanelBaseUrl.TrimEnd('/')}{AppConstants.PanelDesktopVersionPath}";
        string responseText;
        using (var client = new WebClient())
        {
            client.Encoding = Encoding.UTF8;
            client.Headers[HttpRequestHeader.UserAgent] = "SELTEZA-B2BDesktop-Updater/" + GetCurrentVersion();
            // Sends a POST with an empty form body and expects plain version text back, possibly
            // quoted or preceded by a byte-order mark.
            var responseBytes = await client.UploadValuesTaskAsync(url, "POST", new System.Collections.Specialized.NameValueCollection());
            responseText = Encoding.UTF8.GetString(responseBytes);
        }

        if (!Version.TryParse(NormalizeVersionText(responseText), out var version))
            throw new InvalidOperationException($"Panel geçerli bir masaüstü sürümü döndürmedi: {responseText}");

        return version;
    }

    private static string BuildInstallerDownloadUrl()
    {
        // Round-trip local time, escaped so colons become %3A, makes each download URL distinct.
        var tarih = Uri.EscapeDataString(DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
        return $"{AppConstants.PanelBaseUrl.TrimEnd('/')}{AppConstants.PanelDesktopInstallerPath}?Tarih={tarih}";
    }

    private static void ValidateInstaller(string installerPath, Version expectedVersion)
    {
        var fileInfo = new FileInfo(installerPath);
        // Files under 64 KiB (65,536 bytes) are rejected before their version is read.
        if (!fileInfo.Exists || fileInfo.Length < 64 * 1024)
            throw new InvalidOperationException("İndirilen güncelleme dosyası geçersiz görünüyor.");

        var installerVersionText = FileVersionInfo.GetVersionInfo(installerPath).FileVersion;
        if (!Version.TryParse(NormalizeVersionText(installerVersionText), out var installerVersion))
            throw new InvalidOperationException("İndirilen kurulum dosyasının sürümü okunamadı.");

        if (installerVersion != expectedVersion)
            throw new InvalidOperationException($"İndirilen kurulum dosyasının sürümü beklenen sürümle uyuşmuyor. Beklenen: {expectedVersion}, İndirilen: {installerVersion}");
    }

    private static string NormalizeVersionText(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        var normalized = value.Trim().Trim('\uFEFF').Trim();
        if (normalized.Length >= 2 && normalized[0] == '"' && normalized[normalized.Length - 1] == '"')
            normalized = normalized.Substring(1, normalized.Length - 2);

        normalized = normalized.Replace("\\\"", "\"");
        normalized = normalized.Trim('"');
        return normalized.Trim();
    }
}
