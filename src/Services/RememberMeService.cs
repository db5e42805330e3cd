/*
 * Stores one remembered username and password per profile in remember.json in that profile's
 * directory. The password is encrypted with Windows DPAPI for the current user, using a fixed
 * entropy string, and kept as Base64; the username is stored as plain text. Load reverses this,
 * and Clear deletes the file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace SELTEZA.B2BDesktop.Services
{
    /// <summary>
    /// Both properties start as empty strings, so a new instance has no null fields.
    /// </summary>
    public sealed class RememberedCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public RememberedCredentials()
        {
            Username = string.Empty;
            Password = string.Empty;
        }
    }

    public sealed class RememberMeService
    {
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();
        /// <summary>
        /// Extra entropy passed to both Protect and Unprotect; changing it makes previously saved
        /// passwords fail to decrypt.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("SELTEZA.B2BDesktop.RememberMe.v1");

        /// <summary>
        /// On-disk shape: the password appears only in its protected Base64 form.
        /// </summary>
        private sealed class StoredCredentials
        {
            public string Username { get; set; }
            public string ProtectedPassword { get; set; }
        }

        public void Save(string profileId, string username, string password)
        {
            var filePath = GetPath(profileId);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // CurrentUser scope ties decryption to the same Windows user account that saved the
            // data.
            var protectedBytes = ProtectedData.Protect(
                Encoding.UTF8.GetBytes(password ?? string.Empty),
                Entropy,
                DataProtectionScope.CurrentUser);

            var stored = new StoredCredentials
            {
                Username = username ?? string.Empty,
                ProtectedPassword = Convert.ToBase64String(protectedBytes)
            };

            File.WriteAllText(filePath, _serializer.Serialize(stored), Encoding.UTF8);
        }

        public RememberedCredentials Load(string profileId)
        {
            var filePath = GetPath(profileId);
            if (!File.Exists(filePath))
                return null;

            var json = File.ReadAllText(filePath, Encoding.UTF8);
            var stored = _serializer.Deserialize<StoredCredentials>(json);
            // No file, a null deserialization or a blank protected password all return null. A
            // malformed Base64 value or a failed decryption throws to the caller.
            if (stored == null || string.IsNullOrWhiteSpace(stored.ProtectedPassword))
                return null;

            var protectedBytes = Convert.FromBase64String(stored.ProtectedPassword);
            var unprotected = ProtectedData.Unprotect(protectedBytes, Entropy, DataProtectionScope.CurrentUser);

            return new RememberedCredentials
            {
                Username = stored.Username ?? string.Empty,
                Password = Encoding.UTF8.GetString(unprotected)
            };
        }

        public void Clear(string profileId)
        {
            var filePath = GetPath(profileId);
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        private static string GetPath(string profileId)
        {
            return Path.Combine(AppPaths.GetProfileDirectory(profileId), "remember.json");
        }
    }
}
