/*
 * Holds a device identity made of GUID text and creation time, plus the result of an update check.
 */
using System;

namespace SELTEZA.B2BDesktop.Models;

public sealed class DeviceIdentity
{
    public DeviceIdentity()
    {
        DeviceGuid = string.Empty;
    }

    public string DeviceGuid { get; set; }
    public DateTime CreatedAtUtc { get; set; }
}

public sealed class UpdateCheckResult
{
    /// <summary>
    /// Both version properties stay null until assigned.
    /// </summary>
    public Version CurrentVersion { get; set; }
    public Version LatestVersion { get; set; }
    public bool UpdateAvailable { get; set; }
}
