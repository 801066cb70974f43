/*
 * Checks how GameInfoService reads game versions and mods from the skudef files in the temporary
 * install and user data folders that TestLauncher builds. Versions come back newest first, and
 * versions older than the configured default are left out. A mod takes its game version from a
 * mod-game line, or else it is flagged for direct loading.
 */
namespace BRAVIFEN.BattleLab.Client.Tests;

using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

public class GameInfoServiceTests
{
    [Fact]
    public void InstalledVersionsAreNewestFirstWithoutUnparsableOrOlderThanDefault()
    {
        using var launcher = new TestLauncher();
        launcher.InstallVersions("1.9", "1.10", "1.12", "beta", "1.11");
        File.WriteAllText(Path.Combine(launcher.Registry.InstallPath, "pr2_german_1.13.skudef"), "");
        var gameInfo = launcher.Services.GetRequiredService<IGameInfoService>();

        // "1.9" is older than the configured default 1.10 and "beta" is not a version, so both
        // drop out, and the rest sort as versions with 1.12 before 1.11.
        Assert.Equal(["1.12", "1.11", "1.10"], gameInfo.GetAllSupportedVersions());
        Assert.Equal("1.10", gameInfo.GetDefaultVersion());
    }

    [Fact]
    public void DefaultVersionIsTheNewestWhenTheConfiguredOneIsMissing()
    {
        using var launcher = new TestLauncher();
        launcher.InstallVersions("1.11", "1.12");

        // 1.10 is not installed, so the newest installed version, 1.12, is chosen.
        Assert.Equal("1.12", launcher.Services.GetRequiredService<IGameInfoService>().GetDefaultVersion());
    }

    [Fact]
    public void ModsTakeTheirGameVersionOrAreFlaggedForDirectLoading()
    {
        using var launcher = new TestLauncher();
        launcher.InstallVersions("1.10", "1.11", "1.12");
        var mods = launcher.UserDataFolder("Mods");
        File.WriteAllLines(Path.Combine(mods, "Alpha_2.1.skudef"), ["add-big alpha.big", "mod-game 1.12"]);
        File.WriteAllLines(Path.Combine(mods, "Beta_1.0.skudef"), ["add-big beta.big"]);

        var list = launcher.Services.GetRequiredService<IGameInfoService>().EnumerateMods();

        // The list holds the two named mods plus the 17 nameless entries counted at the end.
        Assert.Equal(19, list.Count);
        var alpha = Assert.Single(list, m => m.Name == "Alpha");
        Assert.Equal(("2.1", "1.12", false), (alpha.Version, alpha.GameVersion, alpha.UseDirectLoading));
        // Without mod-game, the mod runs on the version just older than the first with mod info.
        var beta = Assert.Single(list, m => m.Name == "Beta");
        // Beta has no game version of its own, so it is flagged for direct loading while Alpha is
        // not.
        Assert.Equal(("1.11", true), (beta.GameVersion, beta.UseDirectLoading));
        Assert.Equal(17, list.Count(m => m.Name == ""));
    }
}
