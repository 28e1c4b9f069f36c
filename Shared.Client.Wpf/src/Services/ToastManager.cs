using Shared.Client.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Shared.Client.Wpf.Services;

/// <summary>
/// Shows each notice in a small window that does not take the focus and closes itself after a few
/// seconds. The program has one notification area, so areaName is not used.
/// </summary>
public class ToastManager : IToastManager
{
    public void Show(string message, string title, string areaName) => Toast(message, title, Brushes.DarkGreen);

    public void ShowError(string message, string title, string areaName) => Toast(message, title, Brushes.DarkRed);

    private static void Toast(string message, string title, Brush background) => Application.Current.Dispatcher.Invoke(() =>
    {
        var window = new Window
        {
            Title = title,
            Content = new TextBlock { Text = message, Margin = new Thickness(16), Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 },
            Background = background,
            SizeToContent = SizeToContent.WidthAndHeight,
            ShowActivated = false,
            Topmost = true,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        timer.Tick += (_, _) => { timer.Stop(); window.Close(); };
        window.Show();
        timer.Start();
    });
}
