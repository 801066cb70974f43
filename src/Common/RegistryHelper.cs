namespace BRAVIFEN.BattleLab.Common;

using Microsoft.Win32;

public static class RegistryHelper
{
    /// <summary>
    /// Reads SOFTWARE\&lt;path&gt;\&lt;key&gt; from the local machine's 32-bit view, as RegistryService
    /// does. A missing key or value, or one that is not a string, gives an empty string.
    /// </summary>
    public static string GetString(KnownRegistryPath path, string key, string valueName)
    {
        using RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        using RegistryKey? subKey = hklm.OpenSubKey($@"SOFTWARE\{path}\{key}");
        return subKey?.GetValue(valueName) as string ?? string.Empty;
    }
}
