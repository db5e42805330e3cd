/*
 * Describes a browser by id, display name and executable path; all three start empty rather than
 * null.
 */
namespace SELTEZA.B2BDesktop.Models;

public sealed class BrowserInfo
{
    public BrowserInfo()
    {
        Id = string.Empty;
        DisplayName = string.Empty;
        ExecutablePath = string.Empty;
    }

    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string ExecutablePath { get; set; }

    /// <summary>
    /// Default string formatting of this object shows only DisplayName.
    /// </summary>
    public override string ToString()
    {
        return DisplayName;
    }
}
