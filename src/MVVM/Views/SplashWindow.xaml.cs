using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BRAVIFEN.BattleLab.Client.MVVM.Views;

/// <summary>
/// Interaction logic for SplashWindow.xaml
/// </summary>
public partial class SplashWindow : Window
{
  /// <summary>
  /// Creates an instance of a <see cref="SplashWindow"/>.
  /// </summary>
  public SplashWindow()
  {
    InitializeComponent();
    ShowInTaskbar = false;
    Topmost = true;
  }

  private void Storyboard_Completed(object sender, EventArgs e)
  {
    // Keeps a true result set by an earlier click; a finished animation otherwise reports false.
    if (DialogResult != true)
    {
      DialogResult = false;
    }

    Close();
  }

  private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
    // Clicking dismisses the splash early with a true result.
    DialogResult = true;
    Close();
  }
}
