/*
 * First-run window where the user picks the company's B2B address. On load it asks the discovery
 * service for an address and shows it for confirmation. The user can switch to a manual panel
 * instead and type an address, which is normalised to an HTTPS origin. Both paths end in
 * OpenCompanyAsync, which creates or updates the profile, tries to add a desktop shortcut, opens
 * the login window and closes this one. SetBusy and the `_busy` flag disable the buttons while a
 * step runs, and status text goes to whichever panel is visible.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SELTEZA.B2BDesktop.Models;
using SELTEZA.B2BDesktop.Services;

namespace SELTEZA.B2BDesktop.Views
{
    public partial class BootstrapWindow : Window
    {
        private readonly PanelDiscoveryService _discoveryService = new PanelDiscoveryService();
        private readonly CompanyBootstrapService _bootstrapService = new CompanyBootstrapService();
        private readonly ShortcutService _shortcutService = new ShortcutService();
        /// <summary>
        /// Holds the discovered address, or null after discovery fails. While it is null, SetBusy
        /// keeps Continue disabled.
        /// </summary>
        private Uri _companyUri;
        /// <summary>
        /// Set only through SetBusy. The click and key handlers return early while it is true, so a
        /// second OpenCompanyAsync cannot start during one already running.
        /// </summary>
        private bool _busy;

        public BootstrapWindow()
        {
            InitializeComponent();
            Loaded += BootstrapWindow_Loaded;
        }

        private async void BootstrapWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await DiscoverAsync();
        }

        private void SeltezaLogo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Shell execute opens the vendor site in the default browser. A failure only shows
                // an information message.
                Process.Start(new ProcessStartInfo("https://www.vendor.example/")
                {
                    UseShellExecute = true
                });
            }
            catch
            {
                MessageBox.Show("SELTEZA Yazılım web sitesi açılamadı.",
                    "SELTEZA B2B Desktop", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async System.Threading.Tasks.Task DiscoverAsync()
        {
            try
            {
                SetBusy(true, "Kontrol ediliyor...");
                _companyUri = await _discoveryService.DiscoverCompanyAsync();
                CompanyUrlTextBox.Text = ToDisplayAddress(_companyUri);
                ContinueButton.IsEnabled = true;
                // Clears the "checking" text that SetBusy put in the confirm status.
                SetConfirmStatus(string.Empty, false);
            }
            catch (Exception ex)
            {
                // Discovery failure is not fatal. Continue stays off, and the exception text is
                // appended so the user can still switch to manual entry.
                _companyUri = null;
                CompanyUrlTextBox.Text = string.Empty;
                ContinueButton.IsEnabled = false;
                SetConfirmStatus("Firma otomatik bulunamadı. Adresi elle girebilirsiniz. " + ex.Message, true);
            }
            finally
            {
                SetBusy(false, null);
            }
        }

        private async void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            if (_companyUri == null || _busy)
                return;

            await OpenCompanyAsync(_companyUri);
        }

        private void ManualButton_Click(object sender, RoutedEventArgs e)
        {
            ConfirmPanel.Visibility = Visibility.Collapsed;
            ManualPanel.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Visible;
            ManualStatusText.Text = string.Empty;
            // Prefills the discovered address in its display form, so the user can edit it rather
            // than retype it.
            ManualUrlTextBox.Text = _companyUri == null ? string.Empty : ToDisplayAddress(_companyUri);
            ManualUrlTextBox.Focus();
            ManualUrlTextBox.SelectAll();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ManualPanel.Visibility = Visibility.Collapsed;
            ConfirmPanel.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Collapsed;
            ManualStatusText.Text = string.Empty;
        }

        private async void ManualContinueButton_Click(object sender, RoutedEventArgs e)
        {
            if (_busy)
                return;

            if (!TryCreateCompanyUri(ManualUrlTextBox.Text, out var uri, out var error))
            {
                ManualStatusText.Text = error;
                return;
            }

            await OpenCompanyAsync(uri);
        }

        private async void ManualUrlTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops Return from being processed further by other
                // handlers, even when the input is then rejected.
                e.Handled = true;
                if (_busy)
                    return;

                if (!TryCreateCompanyUri(ManualUrlTextBox.Text, out var uri, out var error))
                {
                    ManualStatusText.Text = error;
                    return;
                }

                await OpenCompanyAsync(uri);
            }
        }

        private async System.Threading.Tasks.Task OpenCompanyAsync(Uri uri)
        {
            try
            {
                SetBusy(true, "Firma bilgileri hazırlanıyor...");
                ManualStatusText.Text = string.Empty;
                SetConfirmStatus("Firma bilgileri hazırlanıyor...", false);

                // Any failure here, including profile creation, falls to the catch below. The
                // message appears in whichever panel is visible.
                var profile = await _bootstrapService.CreateOrUpdateAsync(uri);

                try
                {
                    // Shortcut errors are swallowed so a failed shortcut never blocks reaching the
                    // login window.
                    _shortcutService.CreateCompanyDesktopShortcut(profile);
                }
                catch
                {
                }

                var login = new LoginWindow(profile);
                login.Show();
                // The login window is shown before this one closes, so the app keeps an open
                // window throughout.
                Close();
            }
            catch (Exception ex)
            {
                var message = "Firma bilgileri alınamadı: " + ex.Message;
                if (ManualPanel.Visibility == Visibility.Visible)
                    ManualStatusText.Text = message;
                else
                    SetConfirmStatus(message, true);
            }
            finally
            {
                SetBusy(false, null);
            }
        }

        private void SetBusy(bool busy, string message)
        {
            _busy = busy;
            // Continue re-enables only when an address was discovered, even after the busy state
            // ends.
            ContinueButton.IsEnabled = !busy && _companyUri != null;
            ManualButton.IsEnabled = !busy;
            ManualContinueButton.IsEnabled = !busy;
            BackButton.IsEnabled = !busy;

            // A null or blank message leaves the current status untouched. This is why
            // SetBusy(false, null) in a finally block does not erase an error just written by a
            // catch.
            if (!string.IsNullOrWhiteSpace(message))
            {
                if (ManualPanel.Visibility == Visibility.Visible)
                    ManualStatusText.Text = message;
                else
                    SetConfirmStatus(message, false);
            }
        }

        private void SetConfirmStatus(string message, bool error)
        {
            ConfirmStatusText.Text = message ?? string.Empty;
            // Errors use a fixed colour. Normal text uses the muted brush looked up with
            // FindResource.
            ConfirmStatusText.Foreground = error
                ? new SolidColorBrush(Color.FromRgb(255, 107, 107))
                : (Brush)FindResource("SeltezaMutedBrush");
        }

        private static bool TryCreateCompanyUri(string value, out Uri uri, out string error)
        {
            uri = null;
            error = string.Empty;

            // Strips whitespace, surrounding quotes and trailing slashes, so ` "b2b.example.com/"
            // ` becomes `b2b.example.com`.
            var rawValue = (value ?? string.Empty).Trim().Trim('"').TrimEnd('/');
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                error = "Lütfen bir web adresi giriniz.";
                return false;
            }

            if (!rawValue.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !rawValue.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                rawValue = "https://" + rawValue;
            }

            if (!Uri.TryCreate(rawValue, UriKind.Absolute, out var parsed) || string.IsNullOrWhiteSpace(parsed.Host))
            {
                error = "Geçerli bir B2B web adresi giriniz.";
                return false;
            }

            if (!string.Equals(parsed.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                error = "B2B bağlantısı HTTPS olmalıdır.";
                return false;
            }

            uri = new Uri(parsed.GetLeftPart(UriPartial.Authority).TrimEnd('/') + "/", UriKind.Absolute);
            return true;
        }

        private static string ToDisplayAddress(Uri uri)
        {
            if (uri == null)
                return string.Empty;

            return uri.Host + (uri.IsDefaultPort ? string.Empty : ":" + uri.Port);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Exceptions from DragMove are ignored, so a drag that cannot start simply does
                // nothing.
                try { DragMove(); } catch { }
            }
        }
    }
}
