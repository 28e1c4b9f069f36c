/*
 * Backs the message dialog. The text, the icon glyph and the buttons that show all follow from the
 * constructor arguments, and each command reports its result through RequestClose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Ui.Enums;
using System.Windows;

namespace Shared.Client.ViewModels;

/// <summary>
/// Message box: each shown button closes with its result.
/// </summary>
public partial class MessageDialogViewModel(string message, string title, MessageDialogButton button, MessageDialogIcon icon) : ObservableObject
{
    public event Action<MessageDialogResult>? RequestClose;

    public string Message { get; } = message;

    public string Title { get; } = title;

    public string IconText { get; } = icon switch
    {
        MessageDialogIcon.Information => "ℹ",
        MessageDialogIcon.Question => "?",
        MessageDialogIcon.Warning => "⚠",
        MessageDialogIcon.Error => "⛔",
        MessageDialogIcon.Success => "✔",
        _ => ""
    };

    /// <summary>
    /// OK shows for OK and OKCancel. For YesNoCancel, Yes, No and Cancel show and OK is collapsed.
    /// </summary>
    public Visibility OkVisibility { get; } = Show(button is MessageDialogButton.OK or MessageDialogButton.OKCancel);

    public Visibility YesNoVisibility { get; } = Show(button is MessageDialogButton.YesNo or MessageDialogButton.YesNoCancel);

    public Visibility CancelVisibility { get; } = Show(button is MessageDialogButton.OKCancel or MessageDialogButton.YesNoCancel);

    /// <summary>
    /// Collapsed rather than Hidden, so an absent button takes up no room.
    /// </summary>
    private static Visibility Show(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    [RelayCommand]
    private void Ok() => RequestClose?.Invoke(MessageDialogResult.OK);

    [RelayCommand]
    private void Yes() => RequestClose?.Invoke(MessageDialogResult.Yes);

    [RelayCommand]
    private void No() => RequestClose?.Invoke(MessageDialogResult.No);

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(MessageDialogResult.Cancel);
}
