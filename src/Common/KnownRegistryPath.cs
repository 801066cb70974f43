namespace BRAVIFEN.BattleLab.Common;

/// <summary>
/// Vendor keys under the local machine's SOFTWARE key. The member name is the key's name.
/// </summary>
public enum KnownRegistryPath
{
    ZalvaTra,
    CNCOnline,
}
