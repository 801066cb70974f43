/*
 * Contract for the launcher's main window: play, update check, settings, game browser, readme, web
 * links and exit, each exposed both as a command and as a method. Most of them take a Window, the
 * web link takes a URL string, and the update check is asynchronous.
 */
namespace BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;

using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using System.Windows;

public interface IMainViewModel
{
    IRelayCommand<Window> PlayGameCommand { get; }

    void PlayGame(Window window);

    IAsyncRelayCommand CheckForUpdatesCommand { get; }

    Task CheckForUpdatesAsync();

    IRelayCommand<Window> OpenSettingsCommand { get; }

    void OpenSettings(Window window);

    IRelayCommand<Window> OpenGameBrowserCommand { get; }

    void OpenGameBrowser(Window window);

    IRelayCommand OpenReadmeCommand { get; }

    void OpenReadme();

    IRelayCommand<string> OpenWebBrowserCommand { get; }

    void OpenWebBrowser(string url);

    IRelayCommand<Window> ExitApplicationCommand { get; }

    void ExitApplication(Window window);
}
