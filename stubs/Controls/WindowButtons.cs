// Stand-in for the outside window-control library that GameBrowserWindow.xaml names by the xmlns
// below; that library is not served here. Written from its callers in the XAML only.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Shell;

[assembly: XmlnsDefinition("http://schemas.lsbmod.com/winfx/2006/xaml/presentation", "Lsb.Controls")]

namespace Lsb.Controls;

/// <summary>
/// A caption button that closes its window when clicked.
/// </summary>
public class TrueWindowButton : Button
{
    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(TrueWindowButton), new PropertyMetadata(true));

    public TrueWindowButton()
    {
        // The buttons sit in the window chrome's caption, which takes the clicks unless told not to.
        WindowChrome.SetIsHitTestVisibleInChrome(this, true);
    }

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    protected override void OnClick()
    {
        base.OnClick();
        Window.GetWindow(this)?.Close();
    }
}

/// <summary>
/// Toggles its window between maximized and normal and shows the content that fits the state.
/// </summary>
public class TrueRestoreWindowButton : Button
{
    public static readonly DependencyProperty RestoredContentProperty =
        DependencyProperty.Register(nameof(RestoredContent), typeof(object), typeof(TrueRestoreWindowButton), new PropertyMetadata(null, (d, _) => ((TrueRestoreWindowButton)d).ShowState()));

    public static readonly DependencyProperty MaximizedContentProperty =
        DependencyProperty.Register(nameof(MaximizedContent), typeof(object), typeof(TrueRestoreWindowButton), new PropertyMetadata(null, (d, _) => ((TrueRestoreWindowButton)d).ShowState()));

    private Window? _window;

    public TrueRestoreWindowButton()
    {
        WindowChrome.SetIsHitTestVisibleInChrome(this, true);
        Loaded += (_, _) =>
        {
            _window = Window.GetWindow(this);
            if (_window != null)
                _window.StateChanged += (_, _) => ShowState();
            ShowState();
        };
    }

    public object? RestoredContent
    {
        get => GetValue(RestoredContentProperty);
        set => SetValue(RestoredContentProperty, value);
    }

    public object? MaximizedContent
    {
        get => GetValue(MaximizedContentProperty);
        set => SetValue(MaximizedContentProperty, value);
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (_window != null)
            _window.WindowState = _window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    private void ShowState()
    {
        Content = _window?.WindowState == WindowState.Maximized ? MaximizedContent : RestoredContent;
    }
}

/// <summary>
/// Minimizes its window when clicked.
/// </summary>
public class TrueMinimizeWindowButton : Button
{
    public TrueMinimizeWindowButton()
    {
        WindowChrome.SetIsHitTestVisibleInChrome(this, true);
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (Window.GetWindow(this) is { } window)
            window.WindowState = WindowState.Minimized;
    }
}
