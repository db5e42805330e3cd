/*
 * Posts the user's credentials, together with this machine's persistent device GUID, to the
 * company server's desktop login endpoint. HTTP failures, empty bodies and parse errors become a
 * DesktopLoginResponse carrying an Uyari text rather than an exception. OpenBrowser then opens the
 * fast-login address built from the response's PlasiyerGuid, either in a chosen browser executable
 * or through the shell's default handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using SELTEZA.B2BDesktop.Infrastructure;
using SELTEZA.B2BDesktop.Models;

namespace SELTEZA.B2BDesktop.Services
{
    public sealed class DesktopLoginService
    {
        private readonly HttpClient _httpClient;
        private readonly DeviceIdentityService _deviceIdentityService;
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public DesktopLoginService(DeviceIdentityService deviceIdentityService = null, HttpClient httpClient = null)
        {
            _deviceIdentityService = deviceIdentityService ?? new DeviceIdentityService();
            _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        }

        public async Task<DesktopLoginResponse> LoginAsync(CompanyProfile profile, string username, string password, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (profile == null)
                throw new ArgumentNullException("profile");

            // The device GUID comes from DeviceIdentityService, which creates and saves one on
            // first use and reuses it afterwards.
            var device = await _deviceIdentityService.GetOrCreateAsync(cancellationToken);
            var requestUri = new Uri(new Uri(profile.BaseUrl.TrimEnd('/') + "/"), AppConstants.CompanyDesktopLoginPath.TrimStart('/'));

            // These field names, casing included, are exactly what the server receives; the device
            // GUID goes in the MacAdres field.
            var form = new Dictionary<string, string>
            {
                { "Username", username ?? string.Empty },
                { "password", password ?? string.Empty },
                { "MacAdres", device.DeviceGuid ?? string.Empty }
            };

            using (var content = new FormUrlEncodedContent(form))
            using (var response = await _httpClient.PostAsync(requestUri, content, cancellationToken))
            {
                // The body is read before the status check, but on failure only the numeric status
                // code is reported.
                var raw = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    return new DesktopLoginResponse
                    {
                        Uyari = "B2B sunucusuna giriş isteği gönderilemedi. HTTP " + ((int)response.StatusCode)
                    };
                }

                if (string.IsNullOrWhiteSpace(raw))
                {
                    return new DesktopLoginResponse
                    {
                        Uyari = "B2B sunucusu boş cevap döndürdü."
                    };
                }

                // A body that deserializes to null falls through to the generic failure message
                // below; a parse exception reports its own message instead.
                try
                {
                    var parsed = _serializer.Deserialize<DesktopLoginResponse>(raw);
                    if (parsed != null)
                        return parsed;
                }
                catch (Exception ex)
                {
                    return new DesktopLoginResponse
                    {
                        Uyari = "B2B sunucusunun cevabı okunamadı: " + ex.Message
                    };
                }

                return new DesktopLoginResponse
                {
                    Uyari = "Giriş başarısız. Lütfen bilgilerinizi kontrol edin."
                };
            }
        }

        /// <summary>
        /// Requires a non-blank PlasiyerGuid. The GUID is escaped and appended directly after the
        /// fast-login path constant, with no separator added.
        /// </summary>
        public static void OpenBrowser(CompanyProfile profile, DesktopLoginResponse result, BrowserInfo browser)
        {
            if (profile == null)
                throw new ArgumentNullException("profile");

            if (result == null || string.IsNullOrWhiteSpace(result.PlasiyerGuid))
                throw new InvalidOperationException("Hızlı giriş bilgisi boş.");

            var targetUrl = profile.BaseUrl.TrimEnd('/') + AppConstants.CompanyFastLoginPath + Uri.EscapeDataString(result.PlasiyerGuid);

            // The chosen browser is used only if its executable still exists, and the URL is
            // passed in quotes as a single argument. Otherwise the URL is handed to the shell
            // below.
            if (browser != null && !string.IsNullOrWhiteSpace(browser.ExecutablePath) && File.Exists(browser.ExecutablePath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = browser.ExecutablePath,
                    Arguments = "\"" + targetUrl + "\"",
                    UseShellExecute = true
                });
                return;
            }

            // UseShellExecute must be true here because the file name is a URL, not an executable.
            Process.Start(new ProcessStartInfo(targetUrl) { UseShellExecute = true });
        }
    }
}
