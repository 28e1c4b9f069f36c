/*
 * Callers show a message dialog through Show and get back a result naming the chosen button.
 */
using Shared.Client.Enums;
using Shared.Client.ViewModels;

namespace Shared.Client.Interfaces
{
    public interface IMessageDialogManager
    {
        MessageDialogResult Show(string messageBoxText, string caption = "", MessageDialogButton button = MessageDialogButton.OK, MessageDialogIcon icon = MessageDialogIcon.None);

        /// <summary>
        /// The default body forwards to Show with a lone OK button and the error icon, discarding
        /// the result.
        /// </summary>
        void ShowError(string messageBoxText, string caption = "")
            => Show(messageBoxText, caption, MessageDialogButton.OK, MessageDialogIcon.Error);
    }
}
