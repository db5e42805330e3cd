/*
 * Shows the current and new version numbers and lets a caller report download status, progress and
 * errors.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SELTEZA.B2BDesktop.Views
{
    public partial class UpdateWindow : Window
    {
        public UpdateWindow(Version currentVersion, Version latestVersion)
        {
            InitializeComponent();
            CurrentVersionText.Text = "Mevcut sürüm: " + currentVersion;
            LatestVersionText.Text = "Yeni sürüm: " + latestVersion;
        }

        public void SetStatus(string message)
        {
            StatusText.Text = message ?? string.Empty;
        }

        public void SetProgress(int percent)
        {
            // The percent is passed on unscaled, so it is read against the bar's own Minimum and
            // Maximum.
            DownloadProgressBar.Value = percent;
        }

        public void SetError(string message)
        {
            StatusText.Text = message ?? string.Empty;
            // The red colour stays after this, because SetStatus changes only the text.
            StatusText.Foreground = new SolidColorBrush(Color.FromRgb(255, 107, 107));
        }
    }
}
