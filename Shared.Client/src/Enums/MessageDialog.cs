/*
 * Options for a message dialog: the button set to offer, the icon to display, and the result value
 * it returns.
 */
namespace Shared.Client.Enums
{
    public enum MessageDialogResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    public enum MessageDialogButton
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }

    public enum MessageDialogIcon
    {
        None,
        Information,
        Question,
        Warning,
        Error,
        Success
    }
}
