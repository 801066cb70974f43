/*
 * Checks the launcher's embedded JSON settings as TestLauncher.LoadConfiguration layers them. The
 * sections must bind to ClientConfig, RegistryConfig and ReplayConfig with usable values, a
 * missing embedded file must throw, and the English strings file must hold the caption keys that
 * the settings name.
 */
namespace BRAVIFEN.BattleLab.Client.Tests;

using BRAVIFEN.BattleLab.Client.Core.Configuration;
using BRAVIFEN.BattleLab.Client.Core.Extensions;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.Extensions.Configuration;
using Xunit;

public class ConfigurationTests
{
    [Fact]
    public void EmbeddedSettingsBindToTheConfigClasses()
    {
        var configuration = TestLauncher.LoadConfiguration();

        var client = configuration.GetRequiredSection(nameof(ClientConfig)).Get<ClientConfig>()!;
        var registry = configuration.GetRequiredSection(nameof(RegistryConfig)).Get<RegistryConfig>()!;
        var replay = configuration.GetRequiredSection(nameof(ReplayConfig)).Get<ReplayConfig>()!;

        Assert.Equal("pr2", client.ShortName);
        // Parsing into Version makes "1.10" mean minor version ten, not 1.1.
        Assert.Equal(new Version(1, 10), Version.Parse(client.DefaultGameVersion));
        Assert.All([client.ButtonBitmapName, client.CaptionResourceKey, client.ErrorCaptionResourceKey, client.ExecutablePathString,
            registry.UserDataLeafName, registry.InstallPathKey, registry.RootPath], Assert.NotEmpty);
        Assert.Equal(("PR2 HEADER", "PR2 FOOTER"), (replay.HeaderMagic, replay.FooterMagic));
        // This is compared as Version, so a default of 1.10 sorts below, for example, 1.11.
        Assert.True(Version.Parse(replay.MinimumVersionWithModInfo) > Version.Parse(client.DefaultGameVersion));
        Assert.True(replay.NullPaddingLength > 0 && replay.EndingDataLength > 0);
    }

    [Fact]
    public void MissingEmbeddedSettingsThrow()
    {
        // The exception comes from adding the source, before Build is ever called.
        Assert.Throws<FileNotFoundException>(() => new ConfigurationBuilder().AddJsonFileEmbedded("appsettings.missing.json"));
    }

    [Fact]
    public void EnglishStringsHoldTheConfiguredCaptionKeysButNotTheOnesRefreshAdds()
    {
        var client = TestLauncher.LoadConfiguration().GetRequiredSection(nameof(ClientConfig)).Get<ClientConfig>()!;
        XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        // Each top-level element's x:Key attribute is read, and an element without one adds null
        // to the list.
        var keys = XDocument.Load(StringsFile()).Root!.Elements().Select(e => (string?)e.Attribute(xaml + "Key")).ToList();

        Assert.Contains(client.CaptionResourceKey, keys);
        Assert.Contains(client.ErrorCaptionResourceKey, keys);
        Assert.Contains("SPLASH.FADETEXT", keys);
        // These two keys must be absent from the file, while the keys named in the settings must
        // be present.
        Assert.DoesNotContain("LAUNCHER.CAPTION", keys);
        Assert.DoesNotContain("LAUNCHER.ERRORCAPTION", keys);
    }

    /// <summary>
    /// CallerFilePath gives this source file's path at compile time, so strings-english.xaml is
    /// found two folders above the test project in the source tree, not in the build output.
    /// </summary>
    private static string StringsFile([CallerFilePath] string testFile = "") =>
        Path.Combine(Path.GetDirectoryName(testFile)!, "..", "..", "src", "Resources", "Localization", "strings-english.xaml");
}
