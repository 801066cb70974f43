using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls.Primitives;
using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.Models;
using BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;
using BRAVIFEN.BattleLab.Common;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Path = System.IO.Path;

namespace BRAVIFEN.BattleLab.Client.MVVM.ViewModels;

public partial class OptionsViewModel : ObservableObject, IOptionsViewModel
{
    //=============================
    // General
    //=============================
    [ObservableProperty] private UserSettings _options;

    // Windowed/fullscreen settings
    [ObservableProperty] private List<string> _availableDisplayModes;
    [ObservableProperty] private List<string> _availableResolutions;

    /// <summary>
    /// The Custom fields bind to EnableCustomResolution, which is derived from this index, so it
    /// must be re-raised whenever the index changes.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(EnableCustomResolution))] [ObservableProperty]
    private int _selectedResolutionIndex;

    // Position settings
    [ObservableProperty] private List<string> _availablePositions;

    /// <summary>
    /// EnableCustomPosition is derived from this index and must be re-raised whenever the index
    /// changes.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(EnableCustomPosition))] [ObservableProperty]
    private int _selectedPositionIndex;

    // Language settings
    [ObservableProperty] private string? _selectedLanguage = "English";

    [ObservableProperty] private List<string>? _availableLanguages = new();
    private readonly Dictionary<string, string> _displayNameToLanguage = new();

    // Version settings
    [ObservableProperty] private List<string>? _availableVersions = new();

    [ObservableProperty] private string? _selectedVersion = "";

    public bool EnableCustomResolution => SelectedResolutionIndex == 1;
    public bool EnableCustomPosition => SelectedPositionIndex == 1;

    private readonly IUserSettingsProvider _optionsProvider;
    private readonly IResourceManager _resourceManager;

    public OptionsViewModel(
        IUserSettingsProvider optionsProvider,
        IRegistryService registry,
        IGameInfoService gameInfo,
        IResourceManager resourceManager)
    {
        //=============================
        // General
        //=============================

        AvailableDisplayModes = new List<string>
        {
            Application.Current.TryFindResource("OPTIONS.DISPLAYMODEFULLSCREEN") as string,
            Application.Current.TryFindResource("OPTIONS.DISPLAYMODEWINDOWED") as string,
        };

        // The order is fixed: 0 is Default, 1 is Custom, and monitor modes start at 2. The index
        // mapping below and OnSelectedResolutionIndexChanged depend on this layout.
        AvailableResolutions =
        [
            Application.Current.TryFindResource("OPTIONS.DEFAULT") as string,
            Application.Current.TryFindResource("OPTIONS.CUSTOM") as string,
            ..GetAvailableResolutionsFromPrimaryDisplay()
        ];

        AvailablePositions = new List<string>
        {
            Application.Current.TryFindResource("OPTIONS.DEFAULT") as string,
            Application.Current.TryFindResource("OPTIONS.CUSTOM") as string,
        };

        // Load settings
        _optionsProvider = optionsProvider;
        _resourceManager = resourceManager;
        // Options must be loaded before the index properties are set, because their change
        // handlers write into Options.
        Options = _optionsProvider.LoadOrCreateUserSettings();

        // Convert resolution values back into their corresponding "combobox index"
        var resolutionFromSettings = $"{Options.ResolutionWidth}x{Options.ResolutionHeight}";
        // A width and height of 0x0 means Default. A saved size not offered by the monitor maps to
        // Custom. For example, 1920x1080 found at position 5 selects 5.
        SelectedResolutionIndex = resolutionFromSettings switch
        {
            "0x0" => 0,
            _ when AvailableResolutions.Contains(resolutionFromSettings) => AvailableResolutions.IndexOf(
                resolutionFromSettings),
            _ => 1 // Custom
        };

        // A position of -1,-1 means Default. Any other pair is treated as Custom.
        SelectedPositionIndex = Options is { PositionX: -1, PositionY: -1 } ? 0 : 1;

        // Version settings
        AvailableVersions.Add($"{Application.Current.TryFindResource("OPTIONS.DEFAULT") as string} " +
                              $"({gameInfo.GetDefaultVersion()})");
        AvailableVersions.AddRange(gameInfo.GetAllSupportedVersions());
        // The first entry is the "Default (version)" label, and the stored sentinel for it is
        // "default".
        SelectedVersion = Options.PreferredGameVersion != "default"
            ? Options.PreferredGameVersion
            : AvailableVersions.First();

        // Language settings
        // Each *.csf file name gives a language. For example, German.csf gives key
        // LANGUAGENAME.GERMAN and stored value "german".
        var installedLanguages = Directory.EnumerateFiles(Path.Combine(registry.InstallPath, "Launcher"), "*.csf")
            .Select(Path.GetFileNameWithoutExtension)
            .Cast<string>()
            .Select(lang => lang.ToUpperInvariant());
        foreach (var lang in installedLanguages)
        {
            var displayName = Application.Current.TryFindResource($"LANGUAGENAME.{lang}") as string;
            displayName ??= $"MISSING: LANGUAGENAME.{lang}";

            // Add it to our list
            AvailableLanguages?.Add(displayName);
            // The indexer lets a duplicate display name overwrite the earlier mapping instead of
            // throwing.
            _displayNameToLanguage[displayName] = lang.ToLowerInvariant();
        }

        // Get the language dictionary's display name and override
        // to make this easier to match between UI and file system.
        SelectedLanguage = Application.Current
                .TryFindResource($"LANGUAGENAME.{Options.PreferredLanguage.ToUpperInvariant()}") as string
                           ?? $"MISSING: LANGUAGENAME.{Options.PreferredLanguage.ToUpperInvariant()}";
    }

    [RelayCommand]
    public void CloseWindowOk(Window window)
    {
        _optionsProvider.SaveUserSettings(Options);
        // The save happens first so the reloaded translations follow the newly chosen language.
        _resourceManager.RefreshClientResources(); // load new string translations if applicable
        window.Close();
    }

    private static List<string> GetAvailableResolutionsFromPrimaryDisplay()
    {
        // Get the primary display
        uint devNum = 0;
        var devices = new List<DISPLAY_DEVICEW>();
        // EnumDisplayDevices requires cb to be set to the structure size before the call.
        var device = new DISPLAY_DEVICEW { cb = (uint)Marshal.SizeOf<DISPLAY_DEVICEW>() };
        // The loop ends when the index passes the last device and the call returns false.
        while (PInvoke.EnumDisplayDevices(null, devNum++, ref device, 1))
        {
            devices.Add(device);
        }

        var targetDevice = devices
            .Where(d => ((uint)d.StateFlags & (uint)DISPLAY_DEVICE_STATE_FLAGS.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) >
                        0)
            .FirstOrDefault(d =>
                ((uint)d.StateFlags & (uint)DISPLAY_DEVICE_STATE_FLAGS.DISPLAY_DEVICE_PRIMARY_DEVICE) > 0);

        // Get all display modes for this device
        uint modeNum = 0;
        var modes = new List<DEVMODEW>();
        // EnumDisplaySettings requires dmSize to be set to the structure size before the call.
        var mode = new DEVMODEW { dmSize = (ushort)Marshal.SizeOf<DEVMODEW>() };
        while (PInvoke.EnumDisplaySettings(targetDevice.DeviceName.ToString(), (ENUM_DISPLAY_SETTINGS_MODE)modeNum++,
                   ref mode))
        {
            modes.Add(mode);
        }

        // Return distinct, reversed collection of resolutions
        return modes
            .Select(m => $"{m.dmPelsWidth}x{m.dmPelsHeight}")
            .Distinct()
            .Reverse()
            .ToList();
    }

    [RelayCommand]
    public void CloseWindowCancel(Window window)
    {
        window.Close();
    }

    [RelayCommand]
    public void CallUninstaller(Window parent)
    {
        // Use the path passed from installer via registry, or default to current location
        var installPath = RegistryHelper.GetString(KnownRegistryPath.CNCOnline, "BattleLab", "InstallPath");
        // An empty or missing registry value falls back to the current working directory.
        installPath = string.IsNullOrEmpty(installPath) ? Directory.GetCurrentDirectory() : installPath;

        // Generate the uninstaller path; assert that it exists
        var uninstallerPath = Path.Combine(installPath, "uninstall.exe");
        if (!File.Exists(uninstallerPath))
        {
            MessageBox.Show("Unable to locate BattleLab uninstaller!", "Installation Not Found", MessageBoxButton.OK,
                MessageBoxImage.Error);
            return;
        }

        // Wrap path with quotes if it contains a space
        uninstallerPath = uninstallerPath.Contains(' ') ? $"\"{uninstallerPath}\"" : uninstallerPath;

        // Start the uninstaller process with elevation
        var startInfo = new ProcessStartInfo
        {
            FileName = uninstallerPath,
            UseShellExecute = true,
            Verb = "runas"
        };
        try
        {
            Process.Start(startInfo);
        }
        catch (Win32Exception)
        {
            // The elevation prompt was declined, so the launcher stays open.
            return;
        }

        // Close the windows and exit the application
        parent?.Close();
        // This ends the process immediately, whether or not other windows are still open.
        Environment.Exit(0);
    }

    partial void OnSelectedResolutionIndexChanged(int value)
    {
        switch (value)
        {
            case 0:
                Options.ResolutionWidth = Options.ResolutionHeight = 0;
                break;
            case 1:
                // Custom leaves the current width and height for manual editing.
                break;
            default:
                // Entries have the form "WxH", so "1920x1080" gives 1920 and 1080.
                var resolutionComponents = AvailableResolutions[value].Split('x');
                Options.ResolutionWidth = int.Parse(resolutionComponents[0]);
                Options.ResolutionHeight = int.Parse(resolutionComponents[1]);
                break;
        }
    }

    partial void OnSelectedPositionIndexChanged(int value)
    {
        // Index 0 is "Default"
        if (value != 0)
        {
            return;
        }

        Options.PositionX = Options.PositionY = -1;
    }

    // Language is set in a translated string, but different dictionary file may
    // have different "display name" string value. Use this mapping to bridge the gap.
    partial void OnSelectedLanguageChanged(string value)
    {
        // A display name with no mapped file falls back to "english".
        Options.PreferredLanguage = _displayNameToLanguage.ContainsKey(value)
            ? _displayNameToLanguage[value]
            : "english";
    }

    partial void OnSelectedVersionChanged(string value)
    {
        // Index 0 is the Default label and is stored as "default".
        Options.PreferredGameVersion = AvailableVersions.IndexOf(value) == 0 ? "default" : value;
    }
}
