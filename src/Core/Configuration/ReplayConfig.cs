/*
 * Settings for replay files; HeaderMagic and FooterMagic are built by appending " HEADER" or "
 * FOOTER" to MagicBase, so only the base is stored.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Configuration;

using System.Text.Json.Serialization;

public class ReplayConfig
{
    public required string Extension { get; set; }
    
    public required string MinimumVersionWithModInfo { get; set; }

    public required int NullPaddingLength { get; set; }

    public required int EndingDataLength { get; set; }

    public required string MagicBase { get; set; }

    /// <summary>
    /// JsonIgnore keeps both built markers out of serialized JSON.
    /// </summary>
    [JsonIgnore]
    public string HeaderMagic => $"{MagicBase} HEADER";

    [JsonIgnore]
    public string FooterMagic => $"{MagicBase} FOOTER";
}
