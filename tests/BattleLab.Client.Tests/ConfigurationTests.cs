namespace BRAVIFEN.BattleLab.Client.Tests;

using BRAVIFEN.BattleLab.Client.Core.Configuration;
using BRAVIFEN.BattleLab.Client.Core.Extensions;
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
        Assert.Equal(new Version(1, 10), Version.Parse(client.DefaultGameVersion));
        Assert.All([client.ButtonBitmapName, client.CaptionResourceKey, client.ErrorCaptionResourceKey, client.ExecutablePathString,
            registry.UserDataLeafName, registry.InstallPathKey, registry.RootPath], Assert.NotEmpty);
        Assert.Equal(("PR2 HEADER", "PR2 FOOTER"), (replay.HeaderMagic, replay.FooterMagic));
        Assert.True(Version.Parse(replay.MinimumVersionWithModInfo) > Version.Parse(client.DefaultGameVersion));
        Assert.True(replay.NullPaddingLength > 0 && replay.EndingDataLength > 0);
    }

    [Fact]
    public void MissingEmbeddedSettingsThrow()
    {
        Assert.Throws<FileNotFoundException>(() => new ConfigurationBuilder().AddJsonFileEmbedded("appsettings.missing.json"));
    }
}
