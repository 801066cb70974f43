/*
 * Supplies the launcher with the installed game versions and the replay and mod lists, and starts
 * the game. Versions come from skudef files in the install path named
 * ShortName_Language_Version.skudef, and the default-version choice, the mod fallback version and
 * the launch check all build on that list. Replays and mods are read from the Replays and Mods
 * folders under the user's Documents folder and padded with blank entries up to a fixed count.
 * StartGame shows the splash dialog, merges command-line arguments with user settings and picks an
 * installed version. It may write a temporary skudef for an older mod, then runs the game, waits
 * for it to exit and deletes that file.
 */
using BRAVIFEN.BattleLab.Client.Core.Configuration;
using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.Models;
using BRAVIFEN.BattleLab.Client.MVVM.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using System.IO;

namespace BRAVIFEN.BattleLab.Client.Core.Services
{
    public class GameInfoService : IGameInfoService
    {
        /// <summary>
        /// Replay lists shorter than this are padded with blank entries, so the returned list has
        /// at least 12 items; longer lists are returned whole.
        /// </summary>
        private const int ReplaysPageSize = 12;
        /// <summary>
        /// Minimum length of the returned mod list, filled the same way with blank entries.
        /// </summary>
        private const int ModsPageSize = 19;

        private readonly IOptions<ClientConfig> clientConfig;
        private readonly IOptions<ReplayConfig> replayConfig;
        private readonly IRegistryService registry;
        private readonly IUserSettingsProvider userSettings;
        private readonly IServiceProvider serviceProvider;

        public GameInfoService(
            IOptions<ClientConfig> clientConfig,
            IOptions<ReplayConfig> replayConfig,
            IRegistryService registry,
            IUserSettingsProvider userSettings,
            IServiceProvider serviceProvider)
        {
            this.clientConfig = clientConfig;
            this.replayConfig = replayConfig;
            this.registry = registry;
            this.userSettings = userSettings;
            this.serviceProvider = serviceProvider;
        }

        private ClientConfig ClientConfiguration => clientConfig.Value;

        private ReplayConfig ReplayConfiguration => replayConfig.Value;

        /// <summary>
        /// Each access calls LoadOrCreateUserSettings again, so a single method here may load the
        /// settings several times.
        /// </summary>
        private UserSettings UserSettings => userSettings.LoadOrCreateUserSettings();

        /// <summary>
        /// Strips the "ShortName_Language_" prefix from each matching file name and keeps only
        /// names that parse as a Version at or above DefaultGameVersion, newest first; e.g. with
        /// prefix "x_english_", "x_english_2.1.skudef" yields "2.1". The Version constructor throws
        /// if DefaultGameVersion is not a valid version string.
        /// </summary>
        public List<string> GetAllSupportedVersions()
        {
            var minVersion = new Version(ClientConfiguration.DefaultGameVersion);
            var skudefPrefix = ClientConfiguration.ShortName + '_' + UserSettings.PreferredLanguage + '_';
            return [.. Directory.EnumerateFiles(registry.InstallPath, skudefPrefix + "*.skudef")
                .Select(Path.GetFileNameWithoutExtension).Cast<string>()
                .Select(file => file[skudefPrefix.Length..])
                .Where(version => Version.TryParse(version, out var res) && res >= minVersion)
                .OrderByDescending(version => new Version(version))];
        }

        /// <summary>
        /// Comparison is by string, so "2.0" and "2.00" differ; when the configured default is not
        /// installed the newest version is used, and First throws if no version was found.
        /// </summary>
        public string GetDefaultVersion()
        {
            var supportedVersions = GetAllSupportedVersions();
            var defaultVersion = ClientConfiguration.DefaultGameVersion;
            return supportedVersions.Contains(defaultVersion) ? defaultVersion : supportedVersions.First();
        }

        /// <summary>
        /// Files for which Replay.FromFile returns null are skipped; subfolders are searched too.
        /// </summary>
        public List<Replay> EnumerateReplays()
        {
            // Gather all valid replay files
            string replaysFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), registry.UserDataLeafName, "Replays");
            // Creates the folder if absent, so the enumeration below does not fail on a first run.
            Directory.CreateDirectory(replaysFolder);
            List<Replay> replays = [];
            foreach (string path in Directory.EnumerateFiles(replaysFolder, "*" + ReplayConfiguration.Extension, SearchOption.AllDirectories))
            {
                var replay = Replay.FromFile(path, ReplayConfiguration, ClientConfiguration);
                if (replay != null)
                    replays.Add(replay);
            }

            // Pad the remaining space with empty replays
            if (replays.Count < ReplaysPageSize)
                replays.AddRange(Enumerable.Repeat(new Replay(), ReplaysPageSize - replays.Count));

            return replays;
        }

        public List<Mod> EnumerateMods()
        {
            // Gather all valid mod files
            string modsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), registry.UserDataLeafName, "Mods");
            Directory.CreateDirectory(modsFolder);
            List<string> versions = GetAllSupportedVersions();
            // The list is newest first, so the element after the minimum is the newest installed
            // version below it; e.g. versions [3.0, 2.5, 2.0] with minimum "2.5" give "2.0". If
            // the minimum is not installed, IndexOf gives -1 and the newest version is taken; if
            // it is the oldest, "N/A" is used.
            string minimumVersionWithModInfo = ReplayConfiguration.MinimumVersionWithModInfo; // Do not want to use a game version where the mod information was not stored
            string safeDefaultVersion = versions.ElementAtOrDefault(versions.IndexOf(minimumVersionWithModInfo) + 1) ?? "N/A";
            List<Mod> mods = [];
            foreach (string path in Directory.EnumerateFiles(modsFolder, "*_*.skudef", SearchOption.AllDirectories))
            {
                // A name such as "MyMod_2.1" gives name "MyMod" and version "2.1"; anything after
                // a second underscore is ignored.
                string[] parts = Path.GetFileNameWithoutExtension(path).Split('_');
                string name = parts[0]; // Mod name
                string ver = parts.Length > 1 ? parts[1] : "1.0"; // Mod version
                // Takes the first line starting with "mod-game", e.g. "mod-game 2.0" gives tokens
                // ["mod-game", "2.0"]. With no such line or no second token, safeDefaultVersion is
                // used and the last constructor argument is true.
                string[] modGameTokens = File.ReadLines(path).FirstOrDefault(line => line.StartsWith("mod-game"))?.Split(' ') ?? []; // Game version required to run this mod
                mods.Add(new(name, ver, modGameTokens.ElementAtOrDefault(1) ?? safeDefaultVersion, path, modGameTokens.Length < 2));
            }

            // Pad the remaining space with empty mods
            if (mods.Count < ModsPageSize)
                mods.AddRange(Enumerable.Repeat(new Mod(), ModsPageSize - mods.Count));

            return mods;
        }

        /// <summary>
        /// Returns false when the splash dialog returns true or no executable is found in the
        /// skudef; otherwise blocks until the game process exits and returns true.
        /// </summary>
        public bool StartGame(Mod? mod, Replay? replay)
        {
            // Prompt user with our brand!
            var splash = serviceProvider.GetRequiredService<SplashWindow>();
            // Only a true dialog result stops the launch; false or null continue.
            if (splash.ShowDialog() == true)
                return false;

            // Get arguments from exe path and pass through to parsing
            var originalArgs = Environment.GetCommandLineArgs().ToList();
            var firstArg = originalArgs.FirstOrDefault();
            // The first element of GetCommandLineArgs is dropped when its lowercased file name
            // equals ShortName exactly, so this only matches when ShortName is lowercase.
            if (firstArg != null && ClientConfiguration.ShortName == Path.GetFileNameWithoutExtension(firstArg.ToLowerInvariant()))
                originalArgs = [.. originalArgs.Skip(1)];

            // ToArgsString removes the flags it recognises from originalArgs and reports the
            // version chosen from -runver, the mod, the replay or the stored preference.
            var args = UserSettings.ToArgsString(originalArgs, mod, replay, out string gameVersion);

            // Verify selected game version is valid to run
            gameVersion = !GetAllSupportedVersions().Contains(gameVersion)
                ? GetDefaultVersion()
                : gameVersion;

            // Load the correct skudef version
            var skudefPath = Path.Combine(registry.InstallPath, $"{ClientConfiguration.ShortName}_{UserSettings.PreferredLanguage}_{gameVersion}.skudef");
            // Takes the text after "set-exe " on the first matching line, e.g. "set-exe
            // bin\game.exe" gives "bin\game.exe"; ReadLines throws if the skudef file does not
            // exist.
            var exePath = File.ReadLines(skudefPath).FirstOrDefault(line => line.StartsWith("set-exe", StringComparison.OrdinalIgnoreCase))?[("set-exe ".Length)..];
            if (string.IsNullOrEmpty(exePath))
            {
                System.Windows.MessageBox.Show("Could not locate desired version of game.", "Launch Failure", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            string? tempSkudefPath = null;
            var minimumVersionWithModInfo = ReplayConfiguration.MinimumVersionWithModInfo;
            // Older game versions do not carry mod information, so a copy of the skudef is written
            // with an add-config line for the mod placed ahead of the original lines. A mod whose
            // game version is "N/A" has no such older version installed and needs no copy.
            if (mod != null && Version.TryParse(mod.GameVersion, out var modGameVersion) && modGameVersion < Version.Parse(minimumVersionWithModInfo))
            {
                List<string> skudefLines = ["add-config " + mod.SkudefPath.Replace(Environment.NewLine, @"\")];
                skudefLines.AddRange(File.ReadAllLines(skudefPath));
                // The mod name with spaces removed is appended, e.g. mod "Big Map" on version 2.0
                // gives a name ending "_2.0_BigMap.skudef"; an existing file with that name is
                // replaced.
                var tempName = $"{ClientConfiguration.ShortName}_{UserSettings.PreferredLanguage}_{gameVersion}_{mod.Name.Replace(" ", "")}.skudef";
                tempSkudefPath = Path.Combine(registry.InstallPath, tempName);
                if (File.Exists(tempSkudefPath))
                    File.Delete(tempSkudefPath);
                File.WriteAllLines(tempSkudefPath, skudefLines);
            }

            // The -config path is the temporary skudef when one was written, otherwise the
            // original. A null replay or mod contributes an empty string, which leaves extra
            // spaces in the argument line.
            var info = new ProcessStartInfo
            {
                FileName = Path.Combine(registry.InstallPath, exePath),
                Arguments = string.Join(" ",
                [
                    "-config \"" + (tempSkudefPath ?? skudefPath) + "\"",
                    replay?.ToArg() ?? "",
                    mod?.ToArg() ?? "",
                    args,
                ]),
                WorkingDirectory = registry.InstallPath,
                UseShellExecute = false
            };
            // Waiting here keeps the temporary skudef in place while the game runs; if
            // Process.Start returns null there is nothing to wait for.
            Process.Start(info)?.WaitForExit();

            // tempSkudefPath is already a full path, so Path.Combine returns it unchanged.
            if (tempSkudefPath != null && File.Exists(tempSkudefPath))
                File.Delete(Path.Combine(registry.InstallPath, tempSkudefPath));
            return true;
        }
    }
}
