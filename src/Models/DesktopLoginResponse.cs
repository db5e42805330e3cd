/*
 * Carries the fields of a desktop login request and its response; every string member starts empty
 * rather than null.
 */
namespace SELTEZA.B2BDesktop.Models;

public sealed class DesktopLoginRequest
{
    public DesktopLoginRequest()
    {
        KullaniciAdi = string.Empty;
        Sifre = string.Empty;
        DeviceGuid = string.Empty;
        AppVersion = string.Empty;
    }

    public string KullaniciAdi { get; set; }
    public string Sifre { get; set; }
    public string DeviceGuid { get; set; }
    /// <summary>
    /// Declared nullable although the constructor sets it to empty, so callers may still assign
    /// null.
    /// </summary>
    public string? AppVersion { get; set; }
}

public sealed class DesktopLoginResponse
{
    public DesktopLoginResponse()
    {
        CariGuid = string.Empty;
        PlasiyerGuid = string.Empty;
        SmsKodu = string.Empty;
        Uyari = string.Empty;
        Str1 = string.Empty;
        Str2 = string.Empty;
        Str3 = string.Empty;
    }

    public string CariGuid { get; set; }
    public string PlasiyerGuid { get; set; }
    public string SmsKodu { get; set; }
    public string Uyari { get; set; }
    public string Str1 { get; set; }
    public string Str2 { get; set; }
    public string Str3 { get; set; }
    /// <summary>
    /// Success depends only on PlasiyerGuid holding non-whitespace text; CariGuid and the other
    /// fields are not checked, so a response with an empty CariGuid still counts as successful.
    /// </summary>
    public bool Basarili => !string.IsNullOrWhiteSpace(PlasiyerGuid);
}
