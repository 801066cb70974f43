/*
 * Holds a mod's name, version, game version, definition-file path and direct-loading flag as
 * read-only values, and builds a quoted -modConfig launch argument from the path.
 */
namespace BRAVIFEN.BattleLab.Client.MVVM.Models;

public class Mod
{
    public Mod(string Name, string Version, string GameVersion, string SkudefPath, bool UseDirectLoading)
    {
        this.Name            = Name;
        this.Version         = Version;
        this.GameVersion     = GameVersion;
        this.SkudefPath      = SkudefPath;
        this.UseDirectLoading = UseDirectLoading;
    }

    public Mod() : this(string.Empty, string.Empty, string.Empty, string.Empty, false)
    {
    }

    public string Name             { get; }
    public string Version          { get; }
    public string GameVersion      { get; }
    public string SkudefPath       { get; }
    public bool   UseDirectLoading { get; }

    public string ToArg()
    {
        // Quotes keep a path with spaces as one argument, e.g. C:\My Mods\a.skudef gives
        // -modConfig "C:\My Mods\a.skudef".
        return "-modConfig \"" + this.SkudefPath + "\"";
    }
}
