/*
 * Names and paths for one client; ShortName feeds the icon and settings file names, and the two
 * caption keys are resource lookup keys.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Configuration;

public class ClientConfig
{
    public required string ShortName { get; set; }

    public required string ButtonBitmapName { get; set; }

    public required string CaptionResourceKey { get; set; }

    public required string ErrorCaptionResourceKey { get; set; }

    public required string ExecutablePathString { get; set; }

    public required string DefaultGameVersion { get; set; }
}
