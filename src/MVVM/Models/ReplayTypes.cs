/*
 * Byte-sized replay type codes; only the values 4 and 5 are named.
 */
namespace BRAVIFEN.BattleLab.Client.MVVM.Models;

internal enum ReplayTypes : byte
{
    Skirmish = 4,
    OnlineOrNetwork = 5,
}
