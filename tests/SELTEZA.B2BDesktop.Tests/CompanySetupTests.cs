/*
 * Checks company discovery and profile creation against the shared server, which answers for both
 * the panel and the company site. Discovery must turn the panel's address answer into an https
 * root URI and refuse plain http or an empty answer. Bootstrapping must save a profile whose name,
 * base URL, logo and icon come from the site, and fall back to the host name and empty file paths
 * when the site gives none.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SELTEZA.B2BDesktop.Services;
using Xunit;

namespace SELTEZA.B2BDesktop.Tests
{
    public sealed class CompanySetupTests
    {
        [Fact]
        public async Task PanelAddressIsNormalisedAndMustBeHttps()
        {
            var discovery = new PanelDiscoveryService();

            StandIn.Server.CompanyAddress = "b2b.firma.example:8443/Login";
            Assert.Equal(new Uri("https://b2b.firma.example:8443/"), await discovery.DiscoverCompanyAsync());

            StandIn.Server.CompanyAddress = "http://b2b.firma.example";
            await Assert.ThrowsAsync<InvalidOperationException>(() => discovery.DiscoverCompanyAsync());

            StandIn.Server.CompanyAddress = string.Empty;
            await Assert.ThrowsAsync<InvalidOperationException>(() => discovery.DiscoverCompanyAsync());
        }

        [Fact]
        public async Task ProfileIsBuiltFromTheCompanySite()
        {
            var site = new Uri(StandIn.Server.BaseUrl);
            StandIn.Server.CompanyName = " Örnek Ticaret ";
            StandIn.Server.Logo = Guid.NewGuid().ToByteArray();
            StandIn.Server.Icon = Guid.NewGuid().ToByteArray();

            var profile = await new CompanyBootstrapService().CreateOrUpdateAsync(site);
            var loaded = await new ProfileStore().LoadAsync(profile.ProfileId);

            Assert.Equal("Örnek Ticaret", loaded.CompanyName);
            Assert.Equal(site.GetLeftPart(UriPartial.Authority), loaded.BaseUrl);
            Assert.Equal(StandIn.Server.Logo, File.ReadAllBytes(loaded.LogoFilePath));
            Assert.Equal(StandIn.Server.Icon, File.ReadAllBytes(loaded.IconFilePath));

            // Deleting the folder and clearing the site data makes the second run start with no
            // profile files. The server then answers an empty name, and 404 for the logo and the
            // icon.
            Directory.Delete(AppPaths.GetProfileDirectory(profile.ProfileId), true);
            StandIn.Server.CompanyName = null;
            StandIn.Server.Logo = null;
            StandIn.Server.Icon = null;

            var bare = await new CompanyBootstrapService().CreateOrUpdateAsync(site);

            Assert.Equal(site.Host, bare.CompanyName);
            Assert.Equal(string.Empty, bare.LogoFilePath);
            Assert.Equal(string.Empty, bare.IconFilePath);
        }
    }
}
