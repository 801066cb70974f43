/*
 * Binds the main view model, then hides the window unless it was started with "-ui" or is in
 * design mode, and tries to start the game. It exits with code 0 on success and shows the window
 * on failure. The DWM handlers cloak the window once its handle exists and uncloak it on Loaded.
 * Each handler unsubscribes itself, so it runs only once.
 */
using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Dwm;

namespace BRAVIFEN.BattleLab.Client.MVVM.Views;

public partial class MainWindow : Window {
    public MainWindow(IMainViewModel viewModel, IGameInfoService gameInfo)
    {
        InitializeComponent();
        DataContext = viewModel;
        SourceInitialized += MainWindow_SourceInitialized;
        Loaded += MainWindow_Loaded;

        bool isUiMode = Environment.GetCommandLineArgs().Contains("-ui") || DesignerProperties.GetIsInDesignMode(new DependencyObject());

        if (isUiMode)
            return;

        // Hidden during the launch; shown if the splash is clicked or StartGame fails, otherwise the
        // launcher exits with code 0 once the game has run.
        Hide();

        // A false result leaves the launcher open, which makes the window visible again.
        if (!gameInfo.StartGame(null, null))
        {
            Show();
            return;
        }

        Environment.Exit(0);
    }

    private unsafe void MainWindow_SourceInitialized(object? sender, EventArgs e)
    {
        SourceInitialized -= MainWindow_SourceInitialized;

        HWND hwnd = new HWND(new WindowInteropHelper(this).Handle);
        int val = 1;

        // A value of 1 turns the cloak on.
        PInvoke.DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_CLOAK, &val, sizeof(int));
    }

    private unsafe void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        Loaded -= MainWindow_Loaded;

        HWND hwnd = new HWND(new WindowInteropHelper(this).Handle);
        int val = 0;

        // A value of 0 removes the cloak set in MainWindow_SourceInitialized.
        PInvoke.DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_CLOAK, &val, sizeof(int));
    }
}
