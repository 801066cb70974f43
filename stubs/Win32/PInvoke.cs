// Stand-in for what the Microsoft.Windows.CsWin32 source generator would make for MainWindow and
// OptionsViewModel; the generator is not served here. Real P/Invoke declarations with the Win32
// layouts, only the members that the launcher uses.
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Dwm;
using Windows.Win32.Graphics.Gdi;

namespace Windows.Win32
{
    public static class PInvoke
    {
        [DllImport("dwmapi.dll", ExactSpelling = true)]
        public static extern unsafe int DwmSetWindowAttribute(HWND hwnd, DWMWINDOWATTRIBUTE dwAttribute, void* pvAttribute, uint cbAttribute);

        [DllImport("user32.dll", EntryPoint = "EnumDisplayDevicesW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDisplayDevices(string? lpDevice, uint iDevNum, ref DISPLAY_DEVICEW lpDisplayDevice, uint dwFlags);

        [DllImport("user32.dll", EntryPoint = "EnumDisplaySettingsW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDisplaySettings(string? lpszDeviceName, ENUM_DISPLAY_SETTINGS_MODE iModeNum, ref DEVMODEW lpDevMode);
    }
}

namespace Windows.Win32.Foundation
{
    public readonly struct HWND
    {
        public readonly IntPtr Value;

        public HWND(IntPtr value) => Value = value;
    }
}

namespace Windows.Win32.Graphics.Dwm
{
    public enum DWMWINDOWATTRIBUTE
    {
        DWMWA_CLOAK = 13,
    }
}

namespace Windows.Win32.Graphics.Gdi
{
    [Flags]
    public enum DISPLAY_DEVICE_STATE_FLAGS : uint
    {
        DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1,
        DISPLAY_DEVICE_PRIMARY_DEVICE = 0x4,
    }

    /// <summary>
    /// The display mode numbers 0, 1, ... enumerate the modes; no named member is used.
    /// </summary>
    public enum ENUM_DISPLAY_SETTINGS_MODE : uint
    {
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DISPLAY_DEVICEW
    {
        public uint cb;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;

        public DISPLAY_DEVICE_STATE_FLAGS StateFlags;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;
    }

    /// <summary>
    /// DEVMODEW is 220 bytes; only the fields the launcher reads are named, at their Win32 offsets.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 220)]
    public struct DEVMODEW
    {
        [FieldOffset(68)] public ushort dmSize;

        [FieldOffset(172)] public uint dmPelsWidth;

        [FieldOffset(176)] public uint dmPelsHeight;
    }
}
