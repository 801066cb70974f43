// Stand-in for the outside library's DataGrid style markup extension, used by GameBrowserWindow.xaml
// as a BasedOn style; that library is not served here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Lsb.Controls;

/// <summary>
/// Gives a dark DataGrid style with green text, which a window's own DataGrid style can be based on.
/// </summary>
[MarkupExtensionReturnType(typeof(Style))]
public class DataGridStyle2 : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        var green = new SolidColorBrush(Color.FromRgb(0x00, 0xFF, 0x01));
        var style = new Style(typeof(DataGrid));
        style.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Black));
        style.Setters.Add(new Setter(DataGrid.RowBackgroundProperty, Brushes.Black));
        style.Setters.Add(new Setter(Control.ForegroundProperty, green));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, green));
        style.Setters.Add(new Setter(DataGrid.HorizontalGridLinesBrushProperty, green));
        style.Setters.Add(new Setter(DataGrid.VerticalGridLinesBrushProperty, green));
        return style;
    }
}
