/*
 * Checks UserSettings.ToArgsString, which joins saved settings with the remaining command line
 * into the game's argument string and picks the version to run. Command-line values replace saved
 * ones and are removed from the caller's list. Leftover arguments come after the settings, and the
 * saved extra arguments come last.
 */
namespace BRAVIFEN.BattleLab.Client.Tests;

using BRAVIFEN.BattleLab.Client.MVVM.Models;
using Xunit;

public class LaunchArgumentsTests
{
    private static UserSettings Saved() => new()
    {
        SelectedDisplayMode = DisplayMode.Windowed,
        Borderless = true,
        ResolutionWidth = 1024,
        ResolutionHeight = 768,
        PositionX = 0,
        PositionY = -1,
        AutoLogin = true,
        AdditionalCommandLineArgs = " -quickstart ",
        PreferredGameVersion = "1.12",
    };

    [Fact]
    public void SavedSettingsBecomeTheGameArguments()
    {
        var args = Saved().ToArgsString([], null, null, out var version);

        // Windowed with Borderless gives both -win and -fullscreen, a PositionY of -1 writes no
        // -ypos while a PositionX of 0 does, and the extra args are trimmed.
        Assert.Equal("-win -fullscreen -xres 1024 -yres 768 -xpos 0 -silentLogin -quickstart", args);
        Assert.Equal("1.12", version);
    }

    [Fact]
    public void CommandLineValuesWinAndLeaveTheList()
    {
        var settings = Saved();
        settings.SelectedDisplayMode = DisplayMode.Fullscreen;
        settings.Borderless = false;
        List<string> commandLine = ["-nologo", "-XRES", "1920", "-ypos", "5", "-win", "-fullscreen"];

        var args = settings.ToArgsString(commandLine, null, null, out _);

        // The command line's -win -fullscreen overrides the Fullscreen setting, -XRES matches
        // regardless of case and 1920 replaces 1024, and -ypos 5 is written although the saved -1
        // was not.
        Assert.Equal("-win -fullscreen -xres 1920 -yres 768 -xpos 0 -ypos 5 -silentLogin -nologo -quickstart", args);
        // Each recognised flag is removed from the caller's list together with its value, which
        // leaves only -nologo.
        Assert.Equal(["-nologo"], commandLine);
    }

    [Fact]
    public void FlagWithoutItsValueIsPassedOnAndAnUnusableValueIsDropped()
    {
        var settings = Saved();
        settings.AdditionalCommandLineArgs = "";

        // A trailing -xres with no value keeps the saved 1024, and the bare flag is passed on at
        // the end.
        Assert.Equal("-win -fullscreen -xres 1024 -yres 768 -xpos 0 -silentLogin -xres",
            settings.ToArgsString(["-xres"], null, null, out _));
        // "wide" is not a number, so both it and -xres are dropped and the saved width stays.
        Assert.Equal("-win -fullscreen -xres 1024 -yres 768 -xpos 0 -silentLogin",
            settings.ToArgsString(["-xres", "wide"], null, null, out _));
    }

    [Fact]
    public void VersionComesFromTheModThenRunverThenTheSavedOne()
    {
        var mod = new Mod("Alpha", "1.0", "1.11", "alpha.skudef", false);

        // The mod's game version, 1.11, wins over -runver 1.10.
        Saved().ToArgsString(["-runver", "1.10"], mod, null, out var fromMod);
        var commandLine = new List<string> { "-runver", "1.10" };
        Saved().ToArgsString(commandLine, null, null, out var fromRunver);
        // Neither an empty Mod nor "latest" gives a version here, so the saved 1.12 is used.
        Saved().ToArgsString(["-runver", "latest"], new Mod(), null, out var fromSaved);

        Assert.Equal("1.11", fromMod);
        Assert.Equal("1.10", fromRunver);
        // -runver and its value are taken out of the list once read.
        Assert.Empty(commandLine);
        Assert.Equal("1.12", fromSaved);
    }
}
