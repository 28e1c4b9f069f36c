/*
 * Contract for showing a message dialog and getting back the result the user chose.
 */
using Shared.Ui.Enums;

namespace Shared.Ui.Interfaces;

public interface IMessageDialogService
{
    MessageDialogResult Show(string messageBoxText,
                             string caption = "",
                             MessageDialogButton button = MessageDialogButton.OK,
                             MessageDialogIcon icon = MessageDialogIcon.None);

    /// <summary>
    /// Default member that calls Show with an OK button and the Error icon and discards the result.
    /// It is reachable only through the interface type unless an implementer declares its own
    /// ShowError.
    /// </summary>
    void ShowError(string messageBoxText, string caption = "") => Show(messageBoxText, caption, MessageDialogButton.OK, MessageDialogIcon.Error);
}
