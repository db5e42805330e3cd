/*
 * Stores one company profile: identifier, name, base URL and local logo and icon file paths, with
 * every string starting empty instead of null.
 */
using System;

namespace SELTEZA.B2BDesktop.Models;

public sealed class CompanyProfile
{
    public CompanyProfile()
    {
        ProfileId = string.Empty;
        CompanyName = string.Empty;
        BaseUrl = string.Empty;
        LogoFilePath = string.Empty;
        IconFilePath = string.Empty;
    }

    public string ProfileId { get; set; }
    public string CompanyName { get; set; }
    public string BaseUrl { get; set; }
    public string LogoFilePath { get; set; }
    public string IconFilePath { get; set; }
    /// <summary>
    /// The constructor leaves this at DateTime.MinValue until a caller assigns it.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; }
}
