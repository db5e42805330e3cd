/*
 * Runs the sign-in window for one company profile. On open it shows the profile's name, logo and
 * icon, lists the installed browsers, and pre-fills any stored credentials. On a login click it
 * checks the input and awaits the login service. After a successful login it saves or clears the
 * stored credentials according to the checkbox, then opens the chosen browser with the result and
 * closes. A _busy flag, set through SetBusy, blocks repeat clicks while the await is pending. Each
 * failure is shown as red status text rather than thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SELTEZA.B2BDesktop.Models;
using SELTEZA.B2BDesktop.Services;

namespace SELTEZA.B2BDesktop.Views
{
    public partial class LoginWindow : Window
    {
        private readonly DesktopLoginService _loginService = new DesktopLoginService();
        private readonly BrowserService _browserService = new BrowserService();
        private readonly RememberMeService _rememberMeService = new RememberMeService();
        private readonly CompanyProfile _profile;
        private bool _busy;

        public LoginWindow(CompanyProfile profile)
        {
            InitializeComponent();
            _profile = profile;
            CompanyNameText.Text = profile.CompanyName;

            try
            {
                // Each image loads only if its file exists, and any read error is swallowed so the
                // window still opens without it.
                if (File.Exists(profile.LogoFilePath))
                    LogoImage.Source = LoadImage(profile.LogoFilePath);
                if (File.Exists(profile.IconFilePath))
                    Icon = LoadImage(profile.IconFilePath);
            }
            catch
            {
                // Logo/ikon okunamazsa giriş ekranı yine açılır.
            }

            BrowserComboBox.ItemsSource = _browserService.GetInstalledBrowsers();
            // With no browsers found nothing is selected, so the `as BrowserInfo` cast in the
            // click handler passes null.
            if (BrowserComboBox.Items.Count > 0)
                BrowserComboBox.SelectedIndex = 0;

            try
            {
                var remembered = _rememberMeService.Load(profile.ProfileId);
                // A stored entry fills both fields and ticks the checkbox, so unticking it before
                // the next successful login removes the entry.
                if (remembered != null)
                {
                    UserNameTextBox.Text = remembered.Username;
                    PasswordBox.Password = remembered.Password;
                    RememberMeCheckBox.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                SetStatus("Kayıtlı giriş bilgileri okunamadı: " + ex.Message, true);
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops a second click from starting another login while the first await is still
            // running.
            if (_busy)
                return;

            var username = UserNameTextBox.Text;
            var password = PasswordBox.Password;
            // Empty or whitespace-only input is rejected before any login call is made.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                SetStatus("Lütfen kullanıcı adı ve şifrenizi giriniz.", true);
                return;
            }

            try
            {
                SetBusy(true);
                SetStatus("Giriş yapılıyor...", false);

                var result = await _loginService.LoginAsync(_profile, username, password);
                if (!result.Basarili)
                {
                    SetStatus(result.Uyari, true);
                    // This early return still runs the finally block, so the button is enabled
                    // again.
                    return;
                }

                // IsChecked is a nullable bool, so a null (indeterminate) state counts as unticked
                // and clears the stored entry.
                if (RememberMeCheckBox.IsChecked == true)
                    _rememberMeService.Save(_profile.ProfileId, username, password);
                else
                    _rememberMeService.Clear(_profile.ProfileId);

                // Credentials are already saved by this point, so if opening the browser throws,
                // the catch shows the error but the saved entry stays.
                DesktopLoginService.OpenBrowser(_profile, result, BrowserComboBox.SelectedItem as BrowserInfo);
                Close();
            }
            catch (Exception ex)
            {
                SetStatus("Giriş yapılamadı: " + ex.Message, true);
            }
            finally
            {
                SetBusy(false);
            }
        }

        private void SetBusy(bool busy)
        {
            _busy = busy;
            LoginButton.IsEnabled = !busy;
        }

        private void SetStatus(string message, bool error)
        {
            StatusText.Text = message ?? string.Empty;
            // Errors use a fixed red. Other messages use the SeltezaMutedBrush resource, and
            // FindResource throws if that key cannot be found.
            StatusText.Foreground = error
                ? new SolidColorBrush(Color.FromRgb(255, 107, 107))
                : (Brush)FindResource("SeltezaMutedBrush");
        }

        private static ImageSource LoadImage(string path)
        {
            // OnLoad caching reads the whole image when it is created, so the file is not kept
            // open afterwards.
            return BitmapFrame.Create(new Uri(path), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws when the left button is not actually down, and that exception is
                // ignored.
                try { DragMove(); } catch { }
            }
        }
    }
}
