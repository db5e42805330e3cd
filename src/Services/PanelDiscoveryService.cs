/*
 * Asks the central panel, with an empty JSON POST, which company server this app should use, and
 * returns it as an HTTPS base address ending in a slash. The answer may be a JSON string or bare
 * text. An HTTP error status, an empty or unparsable address, or a non-HTTPS address throws.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using SELTEZA.B2BDesktop.Infrastructure;

namespace SELTEZA.B2BDesktop.Services
{
    public sealed class PanelDiscoveryService
    {
        private readonly HttpClient _httpClient;
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public PanelDiscoveryService(HttpClient httpClient = null)
        {
            _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        }

        public async Task<Uri> DiscoverCompanyAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var panelUri = new Uri(new Uri(AppConstants.PanelBaseUrl), AppConstants.PanelDesktopQueryPath);

            using (var content = new StringContent(string.Empty, System.Text.Encoding.UTF8, "application/json"))
            using (var response = await _httpClient.PostAsync(panelUri, content, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                var raw = (await response.Content.ReadAsStringAsync()).Trim();

                if (string.IsNullOrWhiteSpace(raw))
                    throw new InvalidOperationException("Panel firma adresi döndürmedi.");

                string address;
                try
                {
                    // A body that is not a JSON string literal falls back to the raw text with
                    // quotes trimmed.
                    address = _serializer.Deserialize<string>(raw);
                }
                catch
                {
                    address = raw.Trim().Trim('"');
                }

                return NormalizeCompanyUri(address);
            }
        }

        private static Uri NormalizeCompanyUri(string address)
        {
            address = (address ?? string.Empty).Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(address))
                throw new InvalidOperationException("Panel firma adresi döndürmedi.");

            if (!address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                address = "https://" + address;
            }

            Uri parsed;
            if (!Uri.TryCreate(address, UriKind.Absolute, out parsed) || string.IsNullOrWhiteSpace(parsed.Host))
                throw new InvalidOperationException("Panel geçersiz bir firma adresi döndürdü: " + address);

            if (!string.Equals(parsed.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("B2B masaüstü bağlantısı HTTPS olmalıdır: " + address);

            // Keeping only the scheme and authority, with exactly one trailing slash, makes later
            // relative paths resolve from the server root.
            return new Uri(parsed.GetLeftPart(UriPartial.Authority).TrimEnd('/') + "/");
        }
    }
}
