/*
 * Plain holder of three required strings; object initializers must set each one.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Configuration;

class RegistryConfig
{
    public required string UserDataLeafName { get; set; }

    public required string InstallPathKey { get; set; }

    public required string RootPath { get; set; }
}
