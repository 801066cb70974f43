/*
 * Contract for a browser of replays and mods: tab and selection state, lists, the visibility and
 * enabling of the fix, open-replay and open-mods buttons, and commands to browse a folder, close
 * the window or launch the game. Each command is paired with a method that takes the same
 * parameter type.
 */
namespace BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;

using CommunityToolkit.Mvvm.Input;
using Models;
using System.Collections.Generic;
using System.Windows;

public interface IGameBrowserViewModel
{
    int TabIndex { get; set; }
    
    Replay SelectedReplay { get; set; }

    Mod SelectedMod { get; set; }

    List<Replay> Replays { get; }

    List<Mod> Mods { get; }

    bool EnableFixReplayButton { get; }

    Visibility ShowFixReplayButton { get; }
    
    Visibility ShowOpenReplayButton { get; }
    
    Visibility ShowOpenModsButton { get; }

    IRelayCommand<string> BrowseFolderCommand { get; }
    
    void BrowseFolder(string folderName);

    IRelayCommand<Window> CloseBrowserCommand { get; }
   
    void CloseBrowser(Window window);

    IRelayCommand<Window> LaunchGameCommand { get; }

    void LaunchGame(Window window);
}
