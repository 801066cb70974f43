/*
 * Loads and saves per-client user settings as camel-cased, indented JSON with enums written as
 * names, in a file under the roaming application data folder. Loading returns defaults that carry
 * the registry's preferred language when the file is missing or cannot be read or parsed, and it
 * pulls out-of-range values back into range. Saving also writes the language back to the registry.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Services;

using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Contracts;
using Microsoft.Extensions.Options;
using MVVM.Models;
using Configuration;

public class UserSettingsProvider : IUserSettingsProvider
{
    private readonly IRegistryService registry;
    private readonly string UserSettingsFilePath;

    public UserSettingsProvider(IRegistryService registry, IOptions<ClientConfig> clientConfig)
    {
        this.registry = registry;

        // Example: ShortName "X" gives %AppData%\ZalvaTra\BattleLab\UserConfig.X.json.
        UserSettingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ZalvaTra", "BattleLab", $"UserConfig.{clientConfig.Value.ShortName}.json");
    }

    /// <summary>
    /// Load and save must use the same options, so that property names and enum strings round-trip.
    /// </summary>
    private static JsonSerializerOptions GetSerializerOptions()
    {
        return new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    public UserSettings LoadOrCreateUserSettings()
    {
        var defaults = new UserSettings
        {
            PreferredLanguage = this.registry.PreferredLanguage,
        };

        if (!File.Exists(UserSettingsFilePath))
        {
            return defaults;
        }

        try
        {
            using var reader = File.OpenRead(UserSettingsFilePath);
            var maybeNull = JsonSerializer.Deserialize<UserSettings>(reader, GetSerializerOptions());
            var loaded = maybeNull ?? new UserSettings { PreferredLanguage = this.registry.PreferredLanguage };

            // Display mode is clamped to 0 or 1, sizes to at least 0 and positions to at least -1;
            // e.g. a width of -5 becomes 0.
            loaded.SelectedDisplayMode = (DisplayMode)Math.Clamp((int)loaded.SelectedDisplayMode, 0, 1);
            loaded.ResolutionWidth = Math.Max(loaded.ResolutionWidth, 0);
            loaded.ResolutionHeight = Math.Max(loaded.ResolutionHeight, 0);
            loaded.PositionX = Math.Max(loaded.PositionX, -1);
            loaded.PositionY = Math.Max(loaded.PositionY, -1);

            // Keeps the version only if it parses as a positive number, e.g. "1.04"; anything
            // else, including null, becomes "default".
            loaded.PreferredGameVersion = double.TryParse(loaded.PreferredGameVersion, out var version) && version > 0
                ? loaded.PreferredGameVersion
                : "default";

            loaded.AdditionalCommandLineArgs ??= "";

            return loaded;
        }
        catch
        {
            return defaults;
        }
    }

    public void SaveUserSettings(UserSettings userSettings)
    {
        var fileContent = JsonSerializer.Serialize(userSettings, GetSerializerOptions());

        Directory.CreateDirectory(Path.GetDirectoryName(UserSettingsFilePath)!);
        File.WriteAllText(UserSettingsFilePath, fileContent);

        this.registry.PreferredLanguage = userSettings.PreferredLanguage;
    }
}
