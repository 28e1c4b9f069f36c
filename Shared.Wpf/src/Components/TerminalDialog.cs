using System.Windows;

namespace Shared.Wpf.Components;

/// <summary>
/// Base window of the terminal dialogs; it adds nothing to Window, so subclasses may carry
/// [ObservableObject].
/// </summary>
public class TerminalDialog : Window
{
}
