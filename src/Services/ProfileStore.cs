/*
 * Reads and writes a CompanyProfile as JSON at the per-profile path from AppPaths, keyed by
 * profile id. Both methods run synchronously and return completed tasks.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using SELTEZA.B2BDesktop.Models;

namespace SELTEZA.B2BDesktop.Services
{
    public sealed class ProfileStore
    {
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public Task<CompanyProfile> LoadAsync(string profileId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var file = AppPaths.GetProfileJson(profileId);
            // A missing file yields null rather than an exception, but a file holding bad JSON
            // still throws from Deserialize.
            if (!File.Exists(file))
                return Task.FromResult<CompanyProfile>(null);

            var json = File.ReadAllText(file);
            return Task.FromResult(_serializer.Deserialize<CompanyProfile>(json));
        }

        public Task SaveAsync(CompanyProfile profile, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Creates the profile directory first, then overwrites any existing profile JSON.
            Directory.CreateDirectory(AppPaths.GetProfileDirectory(profile.ProfileId));
            var json = _serializer.Serialize(profile);
            File.WriteAllText(AppPaths.GetProfileJson(profile.ProfileId), json);
            return Task.CompletedTask;
        }
    }
}
