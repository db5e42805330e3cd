/*
 * Puts a desktop .lnk for one company profile that starts the running executable again with
 * --profile and that profile's id. It goes through the WScript.Shell COM object, bound late
 * through dynamic.
 */
using System;
using System.IO;
using System.Reflection;
using SELTEZA.B2BDesktop.Models;

namespace SELTEZA.B2BDesktop.Services
{
    public sealed class ShortcutService
    {
        public void CreateCompanyDesktopShortcut(CompanyProfile profile)
        {
            var name = profile.CompanyName;
            // Strips characters that are not allowed in file names, so "A/B: Ltd" becomes "AB
            // Ltd".
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c.ToString(), string.Empty);

            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var exePath = Assembly.GetExecutingAssembly().Location;

            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
            var shortcut = shell.CreateShortcut(Path.Combine(desktop, name + ".lnk"));
            shortcut.TargetPath = exePath;
            shortcut.Arguments = "--profile " + profile.ProfileId;
            shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
            // The icon is set only when the file exists; otherwise the shortcut shows its target's
            // icon.
            if (File.Exists(profile.IconFilePath))
                shortcut.IconLocation = profile.IconFilePath;
            shortcut.Save();
        }
    }
}
