using System.Windows;
using System.Windows.Controls;
using Shared.Client.ViewModels;
using Shared.Ui.Enums;
using Shared.Wpf;
using Shared.Wpf.Components;

namespace Shared.Client.Wpf.TerminalDialogs;

/// <summary>
/// Message dialog
/// </summary>
public partial class MessageDialog : TerminalDialog
{
    /// <summary>
    /// Message dialog result
    /// </summary>
    public MessageDialogResult Result { get; private set; }

    /// <summary>
    /// Default Constructor for WPF Testing and Development
    /// </summary>
    public MessageDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Message constructor
    /// </summary>
    public MessageDialog(string message, string title = "", MessageDialogButton button = MessageDialogButton.Ok,
        MessageDialogIcon icon = MessageDialogIcon.None)
    {
        var viewModel = new MessageDialogViewModel(message, title, button, icon);

        // The view model is attached before InitializeComponent so bindings resolve against it
        // when the XAML loads.
        DataContext = viewModel;

        // Subscribe to the RequestClose event
        viewModel.RequestClose += ViewModel_RequestClose;

        InitializeComponent();
    }

    private void ViewModel_RequestClose(MessageDialogResult result)
    {
        Result = result;
        // Setting DialogResult closes the window and ends ShowDialog, so Result must already be
        // assigned. It throws when the dialog was opened with Show instead.
        DialogResult = true; // Setting DialogResult from the code-behind
    }
}
