/*
 * Contract for game versions, replay and mod listing, and starting the game with an optional mod
 * and replay.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Services.Contracts;

using System.Collections.Generic;
using MVVM.Models;

public interface IGameInfoService
{
    List<string> GetAllSupportedVersions();
    
    string GetDefaultVersion();
    
    List<Replay> EnumerateReplays();
    
    List<Mod> EnumerateMods();
    
    bool StartGame(Mod mod = null, Replay replay = null);
}
