/*
 * Turns a company base address into a stored CompanyProfile. The profile id is derived from the
 * host name alone, so repeated runs for the same host reuse the same directory and overwrite its
 * files. The company name request must succeed, while the logo and icon downloads are optional.
 * The assembled profile is then saved through ProfileStore and returned.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using SELTEZA.B2BDesktop.Infrastructure;
using SELTEZA.B2BDesktop.Models;

namespace SELTEZA.B2BDesktop.Services
{
    public sealed class CompanyBootstrapService
    {
        private readonly HttpClient _httpClient;
        private readonly ProfileStore _profileStore;
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public CompanyBootstrapService(ProfileStore profileStore = null, HttpClient httpClient = null)
        {
            _profileStore = profileStore ?? new ProfileStore();
            // The default client gives up after 15 seconds; an injected client keeps its own
            // settings.
            _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        }

        public async Task<CompanyProfile> CreateOrUpdateAsync(Uri companyBaseUri, CancellationToken cancellationToken = default(CancellationToken))
        {
            var profileId = CreateProfileId(companyBaseUri.Host);
            var profileDir = AppPaths.GetProfileDirectory(profileId);
            // The directory is created before any download so the logo and icon files can be
            // written into it.
            System.IO.Directory.CreateDirectory(profileDir);

            // An HTTP error status or network failure here is not caught and propagates to the
            // caller, so no profile is saved; only a blank name falls back to the host.
            var companyName = await ReadCompanyNameAsync(companyBaseUri, cancellationToken);
            if (string.IsNullOrWhiteSpace(companyName))
                companyName = companyBaseUri.Host;

            var logoPath = System.IO.Path.Combine(profileDir, "logo.png");
            var iconPath = System.IO.Path.Combine(profileDir, "icon.ico");

            // A failed download leaves the file absent, or leaves one written by an earlier run in
            // place. The File.Exists checks below decide whether each path is stored.
            await TryDownloadAsync(new Uri(companyBaseUri, "/Content/Desktop/logo.png"), logoPath, cancellationToken);
            await TryDownloadAsync(new Uri(companyBaseUri, "/Content/Desktop/icon.ico"), iconPath, cancellationToken);

            // BaseUrl keeps only the scheme and authority, so any path in the given address is
            // dropped.
            var profile = new CompanyProfile
            {
                ProfileId = profileId,
                CompanyName = companyName.Trim(),
                BaseUrl = companyBaseUri.GetLeftPart(UriPartial.Authority),
                LogoFilePath = System.IO.File.Exists(logoPath) ? logoPath : string.Empty,
                IconFilePath = System.IO.File.Exists(iconPath) ? iconPath : string.Empty,
                CreatedAtUtc = DateTime.UtcNow
            };

            await _profileStore.SaveAsync(profile, cancellationToken);
            return profile;
        }

        /// <summary>
        /// Accepts either a JSON string literal or plain text: if deserializing as a string throws,
        /// surrounding quotes are trimmed from the raw body instead.
        /// </summary>
        private async Task<string> ReadCompanyNameAsync(Uri companyBaseUri, CancellationToken cancellationToken)
        {
            var uri = new Uri(companyBaseUri, AppConstants.CompanyDesktopNamePath);
            using (var response = await _httpClient.GetAsync(uri, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                var json = (await response.Content.ReadAsStringAsync()).Trim();

                try
                {
                    return _serializer.Deserialize<string>(json) ?? string.Empty;
                }
                catch
                {
                    return json.Trim('"');
                }
            }
        }

        /// <summary>
        /// Writes the body only on a success status; any exception from the request or the write
        /// leaves the destination untouched.
        /// </summary>
        private async Task TryDownloadAsync(Uri uri, string destination, CancellationToken cancellationToken)
        {
            try
            {
                using (var response = await _httpClient.GetAsync(uri, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                        return;

                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    System.IO.File.WriteAllBytes(destination, bytes);
                }
            }
            catch
            {
                // Logo/ikon firma sunucusunda yoksa masaüstü uygulama çökmesin.
            }
        }

        /// <summary>
        /// Hashes the trimmed, lowercased host with SHA-256 and keeps the first 16 hex digits (8
        /// bytes), so "Example.com " and "example.com" map to the same id. The loop stops once 16
        /// characters are present, which the 32-byte hash always reaches.
        /// </summary>
        private static string CreateProfileId(string host)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(host.Trim().ToLowerInvariant()));
                var sb = new StringBuilder();
                for (var i = 0; i < hash.Length && sb.Length < 16; i++)
                    sb.Append(hash[i].ToString("x2"));
                return sb.ToString().Substring(0, 16);
            }
        }
    }
}
