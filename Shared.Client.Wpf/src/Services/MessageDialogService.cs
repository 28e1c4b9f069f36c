/*
 * Shows a MessageDialog modally through the application dispatcher, so it can be called from any
 * thread. The caller blocks until the dialog closes and then gets its result.
 */
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using System.Windows;

namespace Shared.Client.Wpf.Services;

public class MessageDialogService : IMessageDialogService
{
    public MessageDialogResult Show(string messageBoxText, string caption = "", MessageDialogButton button = MessageDialogButton.OK, MessageDialogIcon icon = MessageDialogIcon.None) =>
        Application.Current.Dispatcher.Invoke(() =>
        {
            var dialog = new MessageDialog(messageBoxText, caption, button, icon);
            dialog.ShowDialog();
            return dialog.Result;
        });
}
