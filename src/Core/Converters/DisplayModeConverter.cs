/*
 * Converts DisplayMode to its int index for WPF bindings and back.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Converters;

using MVVM.Models;
using System;
using System.Globalization;
using System.Windows.Data;

public class DisplayModeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Text that does not parse falls back to 0, which is Fullscreen.
        if (Enum.TryParse(typeof(DisplayMode), value.ToString(), out var converted))
        {
            return (int)converted;
        }

        return 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Expects a boxed int from the binding target.
        return (DisplayMode)value;
    }
}
