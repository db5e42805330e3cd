/*
 * Holds the panel base URL, read from the PanelBaseUrl app setting with a built-in fallback, and
 * relative request paths; UpdateService joins the version and installer paths to PanelBaseUrl.
 */
using System.Configuration;

namespace SELTEZA.B2BDesktop.Infrastructure;

public static class AppConstants
{
    /// <summary>
    /// Read once when the class is first used; the fallback applies only when the setting is
    /// absent.
    /// </summary>
    public static readonly string PanelBaseUrl = ConfigurationManager.AppSettings["PanelBaseUrl"] ?? "https://panel.vendor.example";
    public const string PanelDesktopQueryPath = "/Musteri/MasaustuSorgu";
    public const string PanelDesktopVersionPath = "/Musteri/MasaustuVersiyonKontrol";
    public const string PanelDesktopInstallerPath = "/Musteri/Masaustu";
    public const string CompanyDesktopNamePath = "/Login/MasaustuName";
    public const string CompanyDesktopLoginPath = "/Login/GetJsonCari";
    public const string CompanyFastLoginPath = "/Login/HizliGiris/";
}
