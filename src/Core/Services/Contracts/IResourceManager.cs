/*
 * Contract for rebuilding the application's localized text and graphics resources.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Services.Contracts;

public interface IResourceManager
{
    void RefreshClientResources();
}
