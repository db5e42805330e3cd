/*
 * Runs the desktop login against the shared server and follows a good login through to the
 * browser. A correct password must yield the account's PlasiyerGuid and send the DeviceGuid as
 * MacAdres, and remembered credentials must round-trip and clear. A wrong password or an unserved
 * path must come back as a failed result that carries the reason.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using SELTEZA.B2BDesktop.Models;
using SELTEZA.B2BDesktop.Services;
using SELTEZA.B2BDesktop.Stubs;
using Xunit;

namespace SELTEZA.B2BDesktop.Tests
{
    public sealed class LoginTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own profile id. BaseUrl
        /// has no trailing slash, so paths appended to it join with a single slash.
        /// </summary>
        private readonly CompanyProfile _profile = new CompanyProfile
        {
            ProfileId = "test-" + Guid.NewGuid().ToString("N"),
            CompanyName = "Örnek Ticaret",
            BaseUrl = StandIn.Server.BaseUrl.TrimEnd('/')
        };

        [Fact]
        public async Task LoginOpensTheSiteInTheChosenBrowser()
        {
            var plasiyerGuid = Guid.NewGuid().ToString();
            StandIn.Server.Accounts["bayi"] = new StandInServer.Account { Password = "Sifre.1", CariGuid = Guid.NewGuid().ToString(), PlasiyerGuid = plasiyerGuid };

            var result = await new DesktopLoginService().LoginAsync(_profile, "bayi", "Sifre.1");

            Assert.True(result.Basarili);
            Assert.Equal(plasiyerGuid, result.PlasiyerGuid);
            Assert.Equal((await new DeviceIdentityService().GetOrCreateAsync()).DeviceGuid, StandIn.Server.LastMacAdres);

            var rememberMe = new RememberMeService();
            rememberMe.Save(_profile.ProfileId, "bayi", "Sifre.1");
            var remembered = rememberMe.Load(_profile.ProfileId);
            Assert.Equal("bayi", remembered.Username);
            Assert.Equal("Sifre.1", remembered.Password);
            rememberMe.Clear(_profile.ProfileId);
            Assert.Null(rememberMe.Load(_profile.ProfileId));

            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var script = Path.Combine(dir, "tarayici.sh");
            var opened = Path.Combine(dir, "acilan.txt");
            // The browser is a shell script that writes its first argument to a temp file and then
            // renames it, so the poll below never reads a half-written file.
            File.WriteAllText(script, $"#!/bin/sh\necho \"$1\" > '{opened}.tmp' && mv '{opened}.tmp' '{opened}'\n");
            Process.Start("chmod", $"+x '{script}'").WaitForExit();
            // Registering the script as the open command of a StartMenuInternet client is what
            // lets GetInstalledBrowsers list it.
            using (var command = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Clients\StartMenuInternet\TestTarayici\shell\open\command"))
                command.SetValue(null, $"\"{script}\"");

            var browser = new BrowserService().GetInstalledBrowsers().Single(x => x.ExecutablePath == script);
            DesktopLoginService.OpenBrowser(_profile, result, browser);

            // Polls up to 100 times at 100 ms, about ten seconds, for the script to run.
            for (var i = 0; i < 100 && !File.Exists(opened); i++)
                Thread.Sleep(100);
            Assert.Equal(_profile.BaseUrl + "/Login/HizliGiris/" + plasiyerGuid, File.ReadAllText(opened).Trim());
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Clients\StartMenuInternet\TestTarayici");
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task FailedLoginGivesTheReason()
        {
            var service = new DesktopLoginService();

            var wrong = await service.LoginAsync(_profile, "bayi", "yanlis");
            Assert.False(wrong.Basarili);
            Assert.Equal(StandInServer.WrongLoginMessage, wrong.Uyari);

            // The server does not serve this extra path, so the login POST gets a 404, and that
            // status must appear in the message.
            _profile.BaseUrl += "/olmayan";
            var failed = await service.LoginAsync(_profile, "bayi", "Sifre.1");
            Assert.False(failed.Basarili);
            Assert.Equal("B2B sunucusuna giriş isteği gönderilemedi. HTTP 404", failed.Uyari);
        }
    }
}
