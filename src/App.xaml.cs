/*
 * Boots the WPF client by choosing which game's embedded settings to layer over the base settings,
 * registering services and windows in a DI container, and then showing the main window and
 * starting an update check. Game choice tries the first command-line argument, then this
 * executable's own name, then a supported game executable beside the app. If none match, it
 * launches a helper from the install folder with elevation, or shows an error, and exits the
 * process. The static Configuration is assigned during ConfigureServices, before any service is
 * resolved.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BRAVIFEN.BattleLab.Client.Core.Configuration;
using BRAVIFEN.BattleLab.Client.Core.Extensions;
using BRAVIFEN.BattleLab.Client.Core.Services;
using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.ViewModels;
using BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.Views;
using BRAVIFEN.BattleLab.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Updatum;

namespace BRAVIFEN.BattleLab.Client;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Null until OnStartup builds it; OnExit disposes it, which also disposes the disposable
    /// services the container created.
    /// </summary>
    private IServiceProvider? _serviceProvider;

    /// <summary>
    /// Falls back to the working directory when the process path is unavailable; serves as the
    /// configuration base path and as the folder searched for game executables.
    /// </summary>
    public static string CurrentDirectory => Path.GetDirectoryName(Environment.ProcessPath) ?? Directory.GetCurrentDirectory();

    public static IConfiguration Configuration { get; private set; } = null!;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Forces software rendering for the whole process before any window is created.
        RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

        var services = new ServiceCollection();
        // May end the process inside GetConfiguration when no game can be determined, so nothing
        // below runs in that case.
        ConfigureServices(services, e.Args);
        _serviceProvider = services.BuildServiceProvider();

        var cfg = _serviceProvider.GetRequiredService<IOptions<ClientConfig>>();
        _serviceProvider.GetRequiredService<ILogger<App>>()
            .LogInformation("Application started with configuration {gameShortName}", cfg.Value.ShortName.ToUpper());

        // Resources are refreshed before MainWindow is resolved, so the window is constructed
        // after the refresh.
        _serviceProvider.GetRequiredService<IResourceManager>().RefreshClientResources();

        _serviceProvider.GetRequiredService<MainWindow>().Show();

        // The returned task is not awaited, so startup finishes without waiting for the update
        // check.
        _serviceProvider.GetRequiredService<IUpdateService>()
            .CheckForUpdatesAsync(suppressAdditionalMessages: true);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        (_serviceProvider as IDisposable)?.Dispose();
    }

    private static void ConfigureServices(IServiceCollection services, string[] args)
    {
        Configuration = GetConfiguration(args);

        services.AddSingleton(Configuration);
        // GetRequiredSection throws when a section is absent, so the merged configuration must
        // contain all three sections.
        services.Configure<ClientConfig>(Configuration.GetRequiredSection(nameof(ClientConfig)));
        services.Configure<RegistryConfig>(Configuration.GetRequiredSection(nameof(RegistryConfig)));
        services.Configure<ReplayConfig>(Configuration.GetRequiredSection(nameof(ReplayConfig)));
        services.AddLogging();
        services.AddSingleton(_ => new UpdatumManager("example-org", "BattleLab"));
        services.AddTransient<IRegistryService, RegistryService>();
        services.AddTransient<IUserSettingsProvider, UserSettingsProvider>();
        services.AddTransient<IGameInfoService, GameInfoService>();
        services.AddTransient<IResourceManager, ResourceManager>();
        services.AddTransient<IUpdateService, UpdateService>();
        services.AddTransient<IOptionsViewModel, OptionsViewModel>();
        services.AddTransient<IGameBrowserViewModel, GameBrowserViewModel>();
        // The main view model and MainWindow are singletons and resolve to one shared instance;
        // the other view models and windows are transient and are new on each resolution.
        services.AddSingleton<IMainViewModel, MainViewModel>();
        services.AddTransient<SplashWindow>();
        services.AddTransient<OptionsWindow>();
        services.AddTransient<GameBrowserWindow>();
        services.AddSingleton<MainWindow>();
    }

    private static List<string> GetSupportedGames()
    {
        var asm = System.Reflection.Assembly.GetExecutingAssembly();
        var resources = asm.GetManifestResourceNames();
        var supportedGames = new List<string>();
        foreach (var res in resources)
        {
            var start = res.IndexOf("appsettings.", StringComparison.OrdinalIgnoreCase);
            var end = res.LastIndexOf(".json", StringComparison.OrdinalIgnoreCase);
            // Requiring the ".json" suffix to start after the prefix skips the base file. For
            // "appsettings.json", ".json" sits 11 characters after start, which is not greater
            // than start + 12, while "X.appsettings.pr2.json" yields "pr2".
            if (start >= 0 && end > start + "appsettings.".Length)
            {
                var game = res.Substring(start + "appsettings.".Length, end - (start + "appsettings.".Length))
                    .ToLowerInvariant();
                supportedGames.Add(game);
            }
        }

        return supportedGames;
    }

    private static IConfiguration GetConfiguration(string[] args)
    {
        var builder = new ConfigurationBuilder()
            .SetBasePath(CurrentDirectory)
            .AddJsonFileEmbedded("appsettings.json");

        var supportedGames = GetSupportedGames();
        // Only the file name without extension is compared, so "C:\games\PR2.exe" selects "pr2";
        // no argument gives null.
        string? requestedGame = Path.GetFileNameWithoutExtension(args.FirstOrDefault())?.ToLowerInvariant();
        if (requestedGame != null && supportedGames.Contains(requestedGame))
        {
            return builder.AddJsonFileEmbedded($"appsettings.{requestedGame}.json").Build();
        }

        // If the .exe is named e.g. PR2.exe, run this game.
        string? exeName = Path.GetFileNameWithoutExtension(Environment.ProcessPath?.ToLowerInvariant());
        if (exeName != null && supportedGames.Contains(exeName))
        {
            return builder.AddJsonFileEmbedded($"appsettings.{exeName}.json").Build();
        }

        // Otherwise, see if there's an executable nearby and run that game.
        string? existingExe = supportedGames.Select(game => Path.Combine(CurrentDirectory, game + ".exe"))
            .FirstOrDefault(File.Exists);
        // This is the first supported game, in manifest resource order, whose executable exists
        // beside this app.
        if (existingExe != null)
        {
            return builder.AddJsonFileEmbedded($"appsettings.{Path.GetFileNameWithoutExtension(existingExe)}.json").Build();
        }

        // And if all else fails, ping the launcher to get us there.
        string installDir = RegistryHelper.GetString(KnownRegistryPath.ZalvaTra, "BattleLab", "InstallDir");
        // An empty or missing registry value falls back to the working directory.
        installDir = string.IsNullOrEmpty(installDir) ? Directory.GetCurrentDirectory() : installDir;
        string ifeoPath = Path.Combine(installDir, "IFEOHelper.exe");
        if (!File.Exists(ifeoPath))
        {
            MessageBox.Show(
                "Unable to locate BattleLab install!\n\n If not on Windows, just put BattleLab.exe in your game directory. You don't need this application.",
                "Installation Not Found", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else
        {
            // A path containing spaces is quoted, and "runas" with shell execute requests
            // elevation.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = ifeoPath.Contains(' ') ? '"' + ifeoPath + '"' : ifeoPath, Verb = "runas", UseShellExecute = true
            });
        }

        // Both branches end the process with exit code 1, so the final Build only satisfies the
        // return type.
        Environment.Exit(1);

        return builder.Build(); // Never reached.
    }
}
