/*
 * Builds the app's storage paths from two roots: per-user local app data for company profiles,
 * each in its own folder holding profile.json, and machine-wide common app data for the device
 * file.
 */
using System;
using System.IO;

namespace SELTEZA.B2BDesktop.Services
{
    public static class AppPaths
    {
        public static readonly string UserRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SELTEZA", "B2BDesktop");

        public static readonly string MachineRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SELTEZA", "B2BDesktop");

        public static readonly string DeviceFile = Path.Combine(MachineRoot, "device.json");

        /// <summary>
        /// Creates the Profiles folder and any missing parents; if it already exists, nothing
        /// happens.
        /// </summary>
        public static void EnsureUserDirectories()
        {
            Directory.CreateDirectory(Path.Combine(UserRoot, "Profiles"));
        }

        public static string GetProfileDirectory(string profileId)
        {
            return Path.Combine(UserRoot, "Profiles", profileId);
        }

        public static string GetProfileJson(string profileId)
        {
            return Path.Combine(GetProfileDirectory(profileId), "profile.json");
        }
    }
}
