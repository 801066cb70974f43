/*
 * Hosts the game browser view with the given view model as its data context. Its DataGrid preview
 * handler walks up from the clicked element to the row that contains it, and marks the left click
 * handled when that row holds a Replay or Mod whose name is null or empty, so the grid doesn't act
 * on such rows.
 */
using BRAVIFEN.BattleLab.Client.MVVM.Models;
using BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BRAVIFEN.BattleLab.Client.MVVM.Views;

/// <summary>
/// Interaction logic for GameBrowserWindow.xaml
/// </summary>
public partial class GameBrowserWindow : Window {
    public GameBrowserWindow(IGameBrowserViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// The launcher's version, shown in the window's status bar.
    /// </summary>
    public string VersionFromAssembly => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";

    private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DataGrid)
            return;

        FrameworkElement? originalSource = e.OriginalSource as FrameworkElement;

        // The click may land on a cell's inner element, so this climbs visual parents until a row
        // is found or the chain ends in null.
        while (originalSource is not null && originalSource is not DataGridRow)
            originalSource = VisualTreeHelper.GetParent(originalSource) as FrameworkElement;

        if (originalSource is not DataGridRow row)
            return;

        // Items other than Replay or Mod fall through unhandled.
        if (row.DataContext is Replay replay && string.IsNullOrEmpty(replay.Name))
            e.Handled = true;
        else if (row.DataContext is Mod mod && string.IsNullOrEmpty(mod.Name))
            e.Handled = true;
    }
}
