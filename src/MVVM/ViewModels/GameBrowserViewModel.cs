using System.Diagnostics;
using System.IO;
using System.Windows;

using BRAVIFEN.BattleLab.Client.Core.Configuration;
using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.Models;
using BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Options;

namespace BRAVIFEN.BattleLab.Client.MVVM.ViewModels;

/// <summary>
/// The game browser view model contains all the information stored in the game browser window.
/// </summary>
public partial class GameBrowserViewModel : ObservableObject, IGameBrowserViewModel
{
  /// <summary>
  /// Creates an instance of a <see cref="GameBrowserViewModel"/>.
  /// </summary>
  /// <param name="registry">The <see cref="IRegistryService"/> to use for configuring the class.</param>
  /// <param name="gameInfo">The <see cref="IGameInfoService"/> to use for scanning mods and replays.</param>
  /// <param name="clientConfig">The <see cref="ClientConfig"/> configuration for the program.</param>
  /// <param name="replayConfig">The <see cref="ReplayConfig"/> configuration for the program.</param>
  public GameBrowserViewModel(IRegistryService registry, IGameInfoService gameInfo, IOptions<ClientConfig> clientConfig, IOptions<ReplayConfig> replayConfig)
  {
    _gameInfo = gameInfo;
    _registry = registry;
    _clientConfig = clientConfig.Value;
    _replayConfig = replayConfig.Value;
    Replays = _gameInfo.EnumerateReplays();
    Mods = _gameInfo.EnumerateMods();
    // Entries with an empty name are skipped. The selection stays null when no named replay or mod
    // exists.
    SelectedReplay = Replays.FirstOrDefault(r => r.Name != "");
    SelectedMod = Mods.FirstOrDefault(m => m.Name != "");
  }

  /// <summary>
  /// Gets a boolean indicating whether the Fix Replay button is available.
  /// </summary>
  public bool EnableFixReplayButton => TabIndex == 0 ? SelectedReplay?.MatchInfoCaption.Contains("!!!CORRUPT!!!") ?? false : false;

  /// <summary>
  /// Gets a value indicating whether to show the Fix Replay button.
  /// </summary>
  public Visibility ShowFixReplayButton => TabIndex == 0 ? Visibility.Visible : Visibility.Collapsed;

  /// <summary>
  /// Gets a value indicating whether to show the Open Replay button.
  /// </summary>
  public Visibility ShowOpenReplayButton => TabIndex == 0 ? Visibility.Visible : Visibility.Collapsed;

  /// <summary>
  /// Gets a value indicating whether to show the Open Mods button.
  /// </summary>
  public Visibility ShowOpenModsButton => TabIndex == 1 ? Visibility.Visible : Visibility.Collapsed;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(EnableFixReplayButton))]
  [NotifyPropertyChangedFor(nameof(ShowFixReplayButton))]
  private Replay? _selectedReplay;

  [ObservableProperty]
  private Mod? _selectedMod;

  /// <summary>
  /// Tab 1 lists mods and tab 0 lists replays, so the browser opens on mods. Every button state
  /// depends on this index, so each one is notified when it changes.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(EnableFixReplayButton))]
  [NotifyPropertyChangedFor(nameof(ShowFixReplayButton))]
  [NotifyPropertyChangedFor(nameof(ShowOpenReplayButton))]
  [NotifyPropertyChangedFor(nameof(ShowOpenModsButton))]
  private int _tabIndex = 1;

  [ObservableProperty]
  private List<Replay> _replays = new();

  [ObservableProperty]
  private List<Mod> _mods = new();

  private readonly IRegistryService _registry;
  private readonly IGameInfoService _gameInfo;
  private readonly ClientConfig _clientConfig;
  private readonly ReplayConfig _replayConfig;

  #region Commands

  [RelayCommand]
  public void BrowseFolder(string folderName)
  {
    // The folder sits in My Documents under the registry's user data leaf. It is created first so
    // Explorer always opens an existing path, and it is quoted so paths with spaces survive.
    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _registry.UserDataLeafName, folderName);
    Directory.CreateDirectory(path);
    Process.Start("explorer.exe", $"\"{path}\"");
  }

  [RelayCommand]
  public void CloseBrowser(Window window)
  {
    window?.Close();
  }

  [RelayCommand]
  public void Refresh()
  {
    // The folders are read again, and the selection resets as when the browser opens.
    Replays = _gameInfo.EnumerateReplays();
    Mods = _gameInfo.EnumerateMods();
    SelectedReplay = Replays.FirstOrDefault(r => r.Name != "");
    SelectedMod = Mods.FirstOrDefault(m => m.Name != "");
  }

  [RelayCommand]
  public void FixReplay()
  {
    // This uses the same corrupt-marker test as EnableFixReplayButton, so the command does nothing
    // when the button would be disabled.
    if (SelectedReplay is null || !SelectedReplay.MatchInfoCaption.Contains("!!!CORRUPT!!!"))
    {
      return;
    }

    if (SelectedReplay.TryRepairSelf(_replayConfig))
    {
      MessageBox.Show(Application.Current.TryFindResource("GAMEBROWSER.REPLAYFIXED") as string, Application.Current.TryFindResource("GAMEBROWSER.REPLAYFIXEDCAPTION") as string, MessageBoxButton.OK, MessageBoxImage.Information);
      OnPropertyChanged(nameof(ShowFixReplayButton));
      OnPropertyChanged(nameof(EnableFixReplayButton));
    }
    else
    {
      MessageBox.Show(Application.Current.TryFindResource("GAMEBROWSER.REPLAYFIXFAILED") as string, Application.Current.TryFindResource("LAUNCHER.ERRORCAPTION") as string, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    // The list is rescanned after both success and failure. The selection then resets to the first
    // named replay, not necessarily the one just repaired.
    Replays = _gameInfo.EnumerateReplays();
    SelectedReplay = Replays.FirstOrDefault(r => r.Name != "");
  }

  [RelayCommand]
  public void LaunchGame(Window window)
  {
    // Only the selection on the visible tab is used, so at most one of replay or mod is set here.
    Replay? replay = TabIndex == 0 && SelectedReplay is not null ? SelectedReplay : null;
    Mod? mod = TabIndex == 1 && SelectedMod is not null ? SelectedMod : null;

    // A replay made with anything other than the base game needs that exact mod name and version
    // installed. Names are compared ignoring case.
    if (replay is not null && !replay.ModName.Equals(_clientConfig.ShortName, StringComparison.CurrentCultureIgnoreCase))
    {
      mod = Mods.FirstOrDefault(m => m.Name.Equals(replay.ModName, StringComparison.InvariantCultureIgnoreCase) && m.Version.Equals(replay.ModVersion));

      if (mod is null)
      {
        MessageBox.Show(Application.Current.TryFindResource("GAMEBROWSER.MODNOTINSTALLED") as string, Application.Current.TryFindResource("LAUNCHER.ERRORCAPTION") as string, MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
    }

    // DialogResult can only be set on a window shown with ShowDialog. Owner must be non-null
    // because it is hidden before the game starts.
    window.DialogResult = true;
    window.Close();
    window.Owner.Hide();
    _gameInfo.StartGame(mod, replay);
  }

  #endregion

}
