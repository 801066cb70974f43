/*
 * Fullscreen is 0 and Windowed is 1, the range that settings loading clamps to.
 */
namespace BRAVIFEN.BattleLab.Client.MVVM.Models;

public enum DisplayMode { Fullscreen, Windowed }
