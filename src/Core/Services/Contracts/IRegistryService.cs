/*
 * Read-only install and readme paths plus a writable preferred language.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Services.Contracts;

public interface IRegistryService
{
    string ReadmePath { get; }

    string UserDataLeafName { get; }

    string InstallPath { get; }

    string PreferredLanguage { get; set; }
}
