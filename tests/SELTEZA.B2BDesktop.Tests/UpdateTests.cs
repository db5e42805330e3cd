/*
 * Tests the update check and the installer download against the shared server, using the xUnit
 * assembly as the installer. A newer version must be reported, and its download must match the
 * served bytes exactly. A mismatched version, a 1 KB file and a non-version answer must each
 * throw, and reporting the current version must mean no update.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using SELTEZA.B2BDesktop.Services;
using Xunit;

namespace SELTEZA.B2BDesktop.Tests
{
    public sealed class UpdateTests
    {
        // A real PE file of the test output, over 64 KB, with a file version above the exe's.
        private static readonly string Installer = typeof(Assert).Assembly.Location;
        /// <summary>
        /// The whole FileVersion is parsed; the same Version is both what the server reports and
        /// what the download asks for.
        /// </summary>
        private static readonly Version InstallerVersion = Version.Parse(FileVersionInfo.GetVersionInfo(Installer).FileVersion);

        [Fact]
        public async Task NewerVersionIsFoundAndItsInstallerDownloaded()
        {
            StandIn.Server.LatestVersion = InstallerVersion.ToString();
            StandIn.Server.InstallerFile = Installer;
            var service = new UpdateService();

            var result = await service.CheckAsync();
            Assert.True(result.UpdateAvailable);
            Assert.Equal(UpdateService.GetCurrentVersion(), result.CurrentVersion);
            Assert.Equal(InstallerVersion, result.LatestVersion);

            var installerPath = await service.DownloadInstallerAsync(result.LatestVersion, null);
            Assert.Equal(File.ReadAllBytes(Installer), File.ReadAllBytes(installerPath));
        }

        [Fact]
        public async Task BadAnswersAndInstallersAreRefused()
        {
            var service = new UpdateService();
            StandIn.Server.InstallerFile = Installer;
            var other = await Assert.ThrowsAsync<InvalidOperationException>(() => service.DownloadInstallerAsync(new Version(9, 9, 9), null));
            Assert.Contains("uyuşmuyor", other.Message);

            StandIn.Server.InstallerFile = Path.GetTempFileName();
            // These are 1024 zero bytes. The matching version is requested, so only the file's
            // content can cause the refusal.
            File.WriteAllBytes(StandIn.Server.InstallerFile, new byte[1024]);
            var small = await Assert.ThrowsAsync<InvalidOperationException>(() => service.DownloadInstallerAsync(InstallerVersion, null));
            Assert.Contains("geçersiz", small.Message);
            File.Delete(StandIn.Server.InstallerFile);

            StandIn.Server.LatestVersion = "yok";
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.CheckAsync());

            StandIn.Server.LatestVersion = UpdateService.GetCurrentVersion().ToString();
            Assert.False((await service.CheckAsync()).UpdateAvailable);
        }
    }
}
