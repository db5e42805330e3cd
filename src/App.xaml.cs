/*
 * Starts the desktop client by turning on TLS 1.2 and creating the user directories, then checks
 * for an update before any other window opens. If an installer is downloaded and launched, the app
 * shuts down with code 0 and passes the requested profile id to that installer. Otherwise a
 * `--profile` argument opens the login window for that stored profile, and without one the
 * bootstrap window lets the user choose a company. Any startup exception shows its message and
 * shuts down with code 1.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using SELTEZA.B2BDesktop.Services;
using SELTEZA.B2BDesktop.Views;

namespace SELTEZA.B2BDesktop
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                // The `|=` adds TLS 1.2 and keeps whatever protocols were already enabled.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                AppPaths.EnsureUserDirectories();

                var profileStore = new ProfileStore();
                var requestedProfileId = CommandLine.GetProfileId(e.Args);

                // Shutdown is explicit while the update window may open and close, so closing it
                // does not end the app before the next window is shown. The normal mode is
                // restored afterwards.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                if (await TryUpdateAsync(requestedProfileId))
                    return;
                ShutdownMode = ShutdownMode.OnLastWindowClose;

                if (!string.IsNullOrWhiteSpace(requestedProfileId))
                {
                    var existingProfile = await profileStore.LoadAsync(requestedProfileId);
                    // A profile id that was given but not found gives exit code 2, which keeps it
                    // apart from code 1 used for exceptions.
                    if (existingProfile == null)
                    {
                        MessageBox.Show("Firma profili bulunamadı. Uygulamayı B2B sitesinden yeniden kurunuz.",
                            "SELTEZA B2B Desktop", MessageBoxButton.OK, MessageBoxImage.Warning);
                        Shutdown(2);
                        return;
                    }

                    new LoginWindow(existingProfile).Show();
                    return;
                }

                new BootstrapWindow().Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SELTEZA B2B Desktop", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
            }
        }

        /// <summary>
        /// Returns true only once the installer has been launched and shutdown requested. Every
        /// failure path returns false so startup continues with the installed version.
        /// </summary>
        private async Task<bool> TryUpdateAsync(string requestedProfileId)
        {
            UpdateWindow updateWindow = null;
            try
            {
                var updateService = new UpdateService();
                var updateResult = await updateService.CheckAsync();
                if (!updateResult.UpdateAvailable)
                    return false;

                updateWindow = new UpdateWindow(updateResult.CurrentVersion, updateResult.LatestVersion);
                updateWindow.Show();
                updateWindow.Activate();
                updateWindow.SetStatus("Yeni sürüm indiriliyor...");

                var installerPath = await updateService.DownloadInstallerAsync(updateResult.LatestVersion, percent =>
                {
                    // Dispatcher.Invoke runs SetProgress on the UI thread, whichever thread the
                    // download reports progress from.
                    Dispatcher.Invoke(() => updateWindow.SetProgress(percent));
                });

                updateWindow.SetStatus("Güncelleme kurulumu başlatılıyor...");
                updateService.LaunchInstaller(installerPath, requestedProfileId);
                Shutdown(0);
                return true;
            }
            catch (System.ComponentModel.Win32Exception w)
            {
                // Error code 1223 gets the cancellation message and any other code gets the
                // generic one. The 1200 ms pause keeps the message readable before the window
                // closes.
                if (w.NativeErrorCode == 1223)
                    updateWindow?.SetError("Güncelleme kurulumu iptal edildi. Mevcut sürümle devam ediliyor.");
                else
                    updateWindow?.SetError("Güncelleme başlatılamadı. Mevcut sürümle devam ediliyor.");
                await Task.Delay(1200);
                updateWindow?.Close();
                return false;
            }
            catch (Exception)
            {
                // When the check itself fails, no window exists yet, so startup continues
                // silently.
                if (updateWindow != null)
                {
                    updateWindow.SetError("Güncelleme şu anda tamamlanamadı. Mevcut sürümle devam ediliyor.");
                    await Task.Delay(1200);
                    updateWindow.Close();
                }
                return false;
            }
        }
    }

    public static class CommandLine
    {
        public static string GetProfileId(string[] args)
        {
            // The loop stops one short of the end so `args[i + 1]` always exists, and a trailing
            // `--profile` with no value yields null. The first match wins and case is ignored, so
            // ["--PROFILE","abc"] returns "abc".
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], "--profile", StringComparison.OrdinalIgnoreCase))
                    return args[i + 1];
            }
            return null;
        }
    }
}
