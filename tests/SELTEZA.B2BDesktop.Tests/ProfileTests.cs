/*
 * Saves a profile and finds it again through the id that CommandLine reads from shortcut-style
 * arguments. An unknown id must load as null, and --profile with no value must give a null id.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SELTEZA.B2BDesktop.Models;
using SELTEZA.B2BDesktop.Services;
using Xunit;

namespace SELTEZA.B2BDesktop.Tests
{
    public sealed class ProfileTests
    {
        [Fact]
        public async Task ShortcutArgumentsOpenTheSavedCompany()
        {
            var store = new ProfileStore();
            var saved = new CompanyProfile { ProfileId = "test-" + Guid.NewGuid().ToString("N"), CompanyName = "Kayıtlı Firma", BaseUrl = "https://b2b.firma.example" };
            await store.SaveAsync(saved);

            var loaded = await store.LoadAsync(CommandLine.GetProfileId(new[] { "--profile", saved.ProfileId }));

            Assert.Equal(saved.CompanyName, loaded.CompanyName);
            Assert.Equal(saved.BaseUrl, loaded.BaseUrl);
            Assert.Null(await store.LoadAsync("test-" + Guid.NewGuid().ToString("N")));
            Assert.Null(CommandLine.GetProfileId(new[] { "--profile" }));
            // Removes the profile folder so that test runs leave nothing under the user root.
            Directory.Delete(AppPaths.GetProfileDirectory(saved.ProfileId), true);
        }
    }
}
