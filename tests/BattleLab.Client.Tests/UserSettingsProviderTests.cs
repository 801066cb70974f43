/*
 * Checks that UserSettingsProvider saves settings as JSON under the temporary config folder and
 * reads them back. Values out of range are clamped on load, and a file that cannot be parsed gives
 * defaults. Each test builds its own TestLauncher, so the settings file starts absent.
 */
namespace BRAVIFEN.BattleLab.Client.Tests;

using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

public class UserSettingsProviderTests
{
    /// <summary>
    /// The path is the config home, then ZalvaTra/BattleLab, then UserConfig.pr2.json, where pr2 is
    /// the configured short name.
    /// </summary>
    private static string SettingsFile(TestLauncher launcher) =>
        Path.Combine(launcher.Root, ".config", "ZalvaTra", "BattleLab", "UserConfig.pr2.json");

    [Fact]
    public void SavedSettingsLoadBack()
    {
        using var launcher = new TestLauncher();
        var provider = launcher.Services.GetRequiredService<IUserSettingsProvider>();

        provider.SaveUserSettings(new UserSettings
        {
            SelectedDisplayMode = DisplayMode.Windowed,
            ResolutionWidth = 1280,
            PositionX = 10,
            LockCursorToClient = true,
            PreferredGameVersion = "1.11",
            PreferredLanguage = "german",
            AdditionalCommandLineArgs = "-nologo",
        });
        var loaded = provider.LoadOrCreateUserSettings();

        Assert.True(File.Exists(SettingsFile(launcher)));
        Assert.Equal((DisplayMode.Windowed, 1280, 10, true, "1.11", "german", "-nologo"),
            (loaded.SelectedDisplayMode, loaded.ResolutionWidth, loaded.PositionX, loaded.LockCursorToClient,
                loaded.PreferredGameVersion, loaded.PreferredLanguage, loaded.AdditionalCommandLineArgs));
        // Saving also copies the chosen language into the registry service.
        Assert.Equal("german", launcher.Registry.PreferredLanguage);
    }

    [Fact]
    public void OutOfRangeValuesAreClamped()
    {
        using var launcher = new TestLauncher();
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile(launcher))!);
        // The property names are camelCase; 5 is not a defined display mode, the sizes and
        // positions are negative, the version is "0" and the extra args are null.
        File.WriteAllText(SettingsFile(launcher),
            """{ "selectedDisplayMode": 5, "resolutionWidth": -5, "resolutionHeight": -1, "positionX": -10, "positionY": -2, "preferredGameVersion": "0", "additionalCommandLineArgs": null }""");

        var loaded = launcher.Services.GetRequiredService<IUserSettingsProvider>().LoadOrCreateUserSettings();

        // Mode 5 becomes Windowed, the negative sizes become 0, positions below -1 become -1,
        // version "0" becomes "default" and the null args become "".
        Assert.Equal((DisplayMode.Windowed, 0, 0, -1, -1, "default", ""),
            (loaded.SelectedDisplayMode, loaded.ResolutionWidth, loaded.ResolutionHeight, loaded.PositionX,
                loaded.PositionY, loaded.PreferredGameVersion, loaded.AdditionalCommandLineArgs));
    }

    [Fact]
    public void MalformedFileGivesTheDefaultsWithTheRegistrysLanguage()
    {
        using var launcher = new TestLauncher();
        launcher.Registry.PreferredLanguage = "german";
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile(launcher))!);
        // The JSON is cut off, so parsing fails.
        File.WriteAllText(SettingsFile(launcher), "{ \"resolutionWidth\": ");

        var loaded = launcher.Services.GetRequiredService<IUserSettingsProvider>().LoadOrCreateUserSettings();

        // The defaults take their language from the registry, with a width of 0 and Fullscreen
        // mode.
        Assert.Equal(("german", 0, DisplayMode.Fullscreen), (loaded.PreferredLanguage, loaded.ResolutionWidth, loaded.SelectedDisplayMode));
    }
}
