using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BRAVIFEN.BattleLab.Client.MVVM.ViewModels.Contracts;

namespace BRAVIFEN.BattleLab.Client.MVVM.Views;

/// <summary>
/// Interaction logic for OptionsWindow.xaml
/// </summary>
public partial class OptionsWindow : Window
{
  /// <summary>
  /// Creates an instance of an <see cref="OptionsWindow"/>.
  /// </summary>
  /// <param name="viewModel">The <see cref="IOptionsViewModel"/> to use as the windows's <see cref="DataContext"/> binding object.</param>
  public OptionsWindow(IOptionsViewModel viewModel)
  {
    InitializeComponent();
    DataContext = viewModel;
  }

  /// <summary>
  /// Lets through only text that parses as an integer, and blocks further digits once the box
  /// would hold more than nine characters with the selection replaced. This keeps the number
  /// typed in within int range (at most 999,999,999).
  /// </summary>
  private void ResolutionTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
  {
    if (int.TryParse(e.Text, out _))
    {
      var textBox = sender as TextBox;
      e.Handled = textBox != null && textBox.Text.Length - textBox.SelectionLength >= 9;
    }
    else
    {
      e.Handled = true;
    }
  }

  /// <summary>
  /// Same digit-only filter, with a six-character cap.
  /// </summary>
  private void PositionTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
  {
    if (int.TryParse(e.Text, out _))
    {
      var textBox = sender as TextBox;
      e.Handled = textBox != null && textBox.Text.Length - textBox.SelectionLength >= 6;
    }
    else
    {
      e.Handled = true;
    }
  }
}
