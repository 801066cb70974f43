/*
 * Holds launch options as observable properties produced by the toolkit source generator.
 * ToArgsString merges them with a command-line list: recognised flags are removed from that list
 * and override the stored values. The result is rebuilt as one string with the remaining arguments
 * and AdditionalCommandLineArgs appended.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace BRAVIFEN.BattleLab.Client.MVVM.Models
{
    public partial class UserSettings : ObservableObject
    {
        [ObservableProperty] private string _preferredGameVersion = "";
        [ObservableProperty] private DisplayMode _selectedDisplayMode;
        [ObservableProperty] private string _additionalCommandLineArgs = "";
        [ObservableProperty] private int _resolutionWidth;
        [ObservableProperty] private int _resolutionHeight;
        [ObservableProperty] private int _positionX;
        [ObservableProperty] private int _positionY;
        [ObservableProperty] private bool _borderless;
        [ObservableProperty] private bool _lockCursorToClient;
        [ObservableProperty] private bool _enableWindowedEdgeScrolling;
        [ObservableProperty] private bool _autoLogin;
        [ObservableProperty] private bool _enableLocalRelay;
        [ObservableProperty] private string _preferredLanguage = "english";

        private delegate bool TryParseHandler<T>(string input, out T value);

        /// <summary>
        /// argsList is modified in place, so the caller's list loses every recognised flag. Version
        /// precedence is replay, then mod, then -runver, then PreferredGameVersion, each taken only
        /// if it parses as a double.
        /// </summary>
        public string ToArgsString(List<string> argsList, Mod? mod, Replay? replay, out string preferredGameVersion)
        {
            // Find existing settings in exe arguments
            var existingDisplayMode = TryRemoveArg("-win", ref argsList) ? DisplayMode.Windowed : SelectedDisplayMode;
            var existingBorderlessMode = TryRemoveArg("-fullscreen", ref argsList) || Borderless;
            // "-xres 1920" gives 1920; "-xres abc" is still removed from the list but
            // ResolutionWidth is used.
            var existingResolutionWidth = TryRemoveIntArgWithValue("-xres", out var width, ref argsList) ? width : (int?)ResolutionWidth;
            var existingResolutionHeight = TryRemoveIntArgWithValue("-yres", out var height, ref argsList) ? height : (int?)ResolutionHeight;
            var existingPositionX = TryRemoveIntArgWithValue("-xpos", out var xPos, ref argsList) ? xPos : (int?)PositionX;
            var existingPositionY = TryRemoveIntArgWithValue("-ypos", out var yPos, ref argsList) ? yPos : (int?)PositionY;
            var existingAutoLogin = TryRemoveArg("-silentLogin", ref argsList) || AutoLogin;
            // The -runver pair is removed even when its value is not numeric and is then ignored.
            preferredGameVersion = TryRemoveArgWithValue("-runver", out var existingPreferredGameVersion, ref argsList) && double.TryParse(existingPreferredGameVersion, out _) ? existingPreferredGameVersion! : PreferredGameVersion;
            preferredGameVersion = mod != null && double.TryParse(mod.GameVersion, out _) ? mod.GameVersion : preferredGameVersion;
            preferredGameVersion = replay != null && double.TryParse(replay.GameVersion, out _) ? replay.GameVersion : preferredGameVersion;

            // Write all arguments to a single string and trim the additional arguments
            const char argSeparator = ' ';
            // Empty entries are filtered out when joined. -fullscreen is only emitted in windowed
            // mode, sizes only when above 0, and positions when above -1, so 0 is emitted and -1
            // omits them.
            List<string> args = [
                existingDisplayMode == DisplayMode.Windowed ? "-win" : "",
                existingDisplayMode == DisplayMode.Windowed && existingBorderlessMode ? "-fullscreen" : "",
                existingResolutionWidth > 0 ? $"-xres {existingResolutionWidth}" : "",
                existingResolutionHeight > 0 ? $"-yres {existingResolutionHeight}" : "",
                existingPositionX > -1 ? $"-xpos {existingPositionX}" : "",
                existingPositionY > -1 ? $"-ypos {existingPositionY}" : "",
                existingAutoLogin ? "-silentLogin" : "",
                (string.Join(argSeparator, argsList).Trim() + argSeparator + AdditionalCommandLineArgs.Trim()).Trim()
            ];
            return string.Join(argSeparator, args.Where(arg => arg != ""));
        }

        private static bool TryRemoveArg(string argName, ref List<string> argsList)
        {
            // Case-insensitive, and only the first occurrence is removed.
            int idx = argsList.FindIndex(arg => arg.Equals(argName, StringComparison.OrdinalIgnoreCase));
            if (idx == -1)
                return false;

            argsList.RemoveAt(idx);
            return true;
        }

        private static bool TryRemoveArgWithValue(string argName, out string? value, ref List<string> argsList)
        {
            int idx = argsList.FindIndex(arg => arg.Equals(argName, StringComparison.OrdinalIgnoreCase));
            // A flag that is the last element has no value, so it returns false and leaves the
            // list unchanged.
            if (idx == -1 || idx + 1 >= argsList.Count)
            {
                value = null;
                return false;
            }

            value = argsList[idx + 1];
            // The value is removed before the flag so that idx still points at the flag.
            argsList.RemoveAt(idx + 1);
            argsList.RemoveAt(idx);
            return true;
        }

        private static bool TryRemoveIntArgWithValue(string argName, out int? value, ref List<string> argsList)
        {
            // If the pair was found but the value is not an int, both tokens are already gone yet
            // false is returned.
            if (TryRemoveArgWithValue(argName, out var input, ref argsList) && int.TryParse(input, out int result))
            {
                value = result;
                return true;
            }

            value = null;
            return false;
        }
    }
}
