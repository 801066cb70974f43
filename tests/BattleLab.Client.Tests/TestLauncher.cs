using Xunit;

// HOME is process-wide, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRAVIFEN.BattleLab.Client.Tests;

using BRAVIFEN.BattleLab.Client.Core.Configuration;
using BRAVIFEN.BattleLab.Client.Core.Extensions;
using BRAVIFEN.BattleLab.Client.Core.Services;
using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The launcher's services joined as App.ConfigureServices joins them, over a temporary home and
/// install folder. The registry, which is Windows-only, is replaced by <see cref="TestRegistry"/>.
/// </summary>
internal sealed class TestLauncher : IDisposable
{
    public TestLauncher()
    {
        Root = Directory.CreateTempSubdirectory("battlelab-tests-").FullName;
        Directory.CreateDirectory(Path.Combine(Root, "Documents"));
        Directory.CreateDirectory(Path.Combine(Root, ".config"));
        // Both variables point into Root, so the services' home and config folders resolve under
        // it, and UserSettingsProviderTests looks for its file under this .config folder.
        Environment.SetEnvironmentVariable("HOME", Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));

        Registry = new TestRegistry { InstallPath = Directory.CreateDirectory(Path.Combine(Root, "install")).FullName };

        var configuration = LoadConfiguration();
        var services = new ServiceCollection();
        // RegistryConfig is not bound; the registry is the shared TestRegistry singleton, so a
        // test can change PreferredLanguage after the provider is built.
        services.Configure<ClientConfig>(configuration.GetRequiredSection(nameof(ClientConfig)));
        services.Configure<ReplayConfig>(configuration.GetRequiredSection(nameof(ReplayConfig)));
        services.AddSingleton<IRegistryService>(Registry);
        services.AddTransient<IUserSettingsProvider, UserSettingsProvider>();
        // Both are transient, so each GetRequiredService call makes a fresh instance.
        services.AddTransient<IGameInfoService, GameInfoService>();
        Services = services.BuildServiceProvider();
    }

    public string Root { get; }

    public TestRegistry Registry { get; }

    public ServiceProvider Services { get; }

    /// <summary>
    /// Creates Documents/&lt;UserDataLeafName&gt;/&lt;folderName&gt; under Root if it is missing
    /// and returns its full path.
    /// </summary>
    public string UserDataFolder(string folderName) =>
        Directory.CreateDirectory(Path.Combine(Root, "Documents", Registry.UserDataLeafName, folderName)).FullName;

    /// <summary>
    /// Writes an empty skudef for each version into the install folder.
    /// </summary>
    public void InstallVersions(params string[] versions)
    {
        foreach (var version in versions)
            File.WriteAllText(Path.Combine(Registry.InstallPath, $"pr2_english_{version}.skudef"), "set-exe game.exe");
    }

    /// <summary>
    /// Later sources override earlier ones, so appsettings.pr2.json replaces any keys it shares
    /// with appsettings.json.
    /// </summary>
    public static IConfiguration LoadConfiguration() => new ConfigurationBuilder()
        .AddJsonFileEmbedded("appsettings.json")
        .AddJsonFileEmbedded("appsettings.pr2.json")
        .Build();

    public void Dispose()
    {
        // The provider is disposed before the recursive delete, which removes everything the test
        // wrote under Root.
        Services.Dispose();
        Directory.Delete(Root, true);
    }
}

internal sealed class TestRegistry : IRegistryService
{
    public string ReadmePath => "";

    public string UserDataLeafName => "PR2 Data";

    public required string InstallPath { get; init; }

    /// <summary>
    /// This is settable so tests can seed it, and saving user settings writes the chosen language
    /// back here.
    /// </summary>
    public string PreferredLanguage { get; set; } = "english";
}
