/*
 * Contract for loading settings, or defaults, and saving them back.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Services.Contracts;

using MVVM.Models;

public interface IUserSettingsProvider
{
    UserSettings LoadOrCreateUserSettings();

    void SaveUserSettings(UserSettings userSettings);
}
