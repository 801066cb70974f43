/*
 * Contract for an update check; extra messages are suppressed by default.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Services.Contracts;

using System.Threading.Tasks;

public interface IUpdateService
{
    Task CheckForUpdatesAsync(bool suppressAdditionalMessages = true);
}
