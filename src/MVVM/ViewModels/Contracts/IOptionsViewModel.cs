/*
 * Contract for the options window: confirm, cancel and run the uninstaller, each exposed as a
 * command and as a method that take the window.
 */
namespace BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;

using CommunityToolkit.Mvvm.Input;
using System.Windows;

public interface IOptionsViewModel
{
    IRelayCommand<Window> CloseWindowOkCommand { get; }

    void CloseWindowOk(Window window);

    IRelayCommand<Window> CloseWindowCancelCommand { get; }

    void CloseWindowCancel(Window window);

    IRelayCommand<Window> CallUninstallerCommand { get; }

    void CallUninstaller(Window window);
}
