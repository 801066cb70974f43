/*
 * Backs the main window's actions with CommunityToolkit relay commands generated from the
 * [RelayCommand] methods, with the calling window passed as the command parameter where one is
 * needed. Game launch and update checks go to injected services, while the options and game
 * browser windows are resolved from the service provider and shown as modal dialogs owned by the
 * main window. The readme and web links open through the shell, so the system's associated
 * application handles them.
 */
using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;
using BRAVIFEN.BattleLab.Client.MVVM.Views;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace BRAVIFEN.BattleLab.Client.MVVM.ViewModels;

public partial class MainViewModel : ObservableObject, IMainViewModel
{
    private readonly IRegistryService _registryService;

    private readonly IServiceProvider _serviceProvider;

    private readonly IGameInfoService _gameInfo;

    private readonly IUpdateService _updateService;

    public MainViewModel(IRegistryService registry, IServiceProvider serviceProvider, IGameInfoService gameInfo, IUpdateService updateService)
    {
        _registryService = registry;
        _serviceProvider = serviceProvider;
        _gameInfo = gameInfo;
        _updateService = updateService;
    }

    [RelayCommand]
    public void PlayGame(Window window)
    {
        // The main window stays hidden for as long as the StartGame call runs and is shown again
        // once it returns.
        window.Hide();

        _gameInfo.StartGame(null, null);

        window.Show();
    }

    [RelayCommand]
    public async Task CheckForUpdatesAsync()
    {
        await _updateService.CheckForUpdatesAsync(false);
    }

    [RelayCommand]
    public void OpenSettings(Window window)
    {
        var optionsWindow = _serviceProvider.GetRequiredService<OptionsWindow>();

        // Setting Owner ties the dialog to the main window, and ShowDialog then blocks until the
        // dialog closes.
        optionsWindow.Owner = window;

        optionsWindow.ShowDialog();
    }

    [RelayCommand]
    public void OpenGameBrowser(Window window)
    {
        var gameBrowserWindow = _serviceProvider.GetRequiredService<GameBrowserWindow>();

        gameBrowserWindow.Owner = window;

        // Only a true dialog result shows the main window again; false or null leave it as it is.
        if (gameBrowserWindow.ShowDialog() == true)
        {
            window.Show();
        }
    }

    [RelayCommand]
    public void OpenReadme()
    {
        // Nothing opens when no readme path is recorded or the file does not exist.
        if (_registryService.ReadmePath != null && File.Exists(_registryService.ReadmePath))
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = _registryService.ReadmePath,
                UseShellExecute = true,
            });
        }
    }

    [RelayCommand]
    public void OpenWebBrowser(string? url)
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true,
        });
    }

    [RelayCommand]
    public void ExitApplication(Window? window)
    {
        // A null window makes this command do nothing.
        window?.Close();
    }
}
