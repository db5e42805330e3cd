/*
 * Gives the machine a persistent GUID stored as JSON in the machine-wide data folder. It reads the
 * GUID if the file is present and valid, and otherwise creates and saves a new one. All the work
 * is synchronous; the returned Task only wraps the result.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using SELTEZA.B2BDesktop.Models;

namespace SELTEZA.B2BDesktop.Services
{
    public sealed class DeviceIdentityService
    {
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public Task<DeviceIdentity> GetOrCreateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            Directory.CreateDirectory(AppPaths.MachineRoot);

            if (File.Exists(AppPaths.DeviceFile))
            {
                try
                {
                    var json = File.ReadAllText(AppPaths.DeviceFile);
                    var existing = _serializer.Deserialize<DeviceIdentity>(json);
                    // A file that fails to parse, or whose DeviceGuid is not a valid GUID, is
                    // treated as absent and replaced by a fresh identity.
                    if (existing != null && Guid.TryParse(existing.DeviceGuid, out _))
                        return Task.FromResult(existing);
                }
                catch
                {
                    // Bozuk cihaz dosyası yeniden üretilir.
                }
            }

            var identity = new DeviceIdentity
            {
                DeviceGuid = Guid.NewGuid().ToString("D"),
                CreatedAtUtc = DateTime.UtcNow
            };

            // The JSON is written to a .tmp file first and then moved into place; File.Move throws
            // if the target exists, which is why the old file is deleted first.
            var tmp = AppPaths.DeviceFile + ".tmp";
            File.WriteAllText(tmp, _serializer.Serialize(identity));

            if (File.Exists(AppPaths.DeviceFile))
                File.Delete(AppPaths.DeviceFile);

            File.Move(tmp, AppPaths.DeviceFile);

            return Task.FromResult(identity);
        }
    }
}
