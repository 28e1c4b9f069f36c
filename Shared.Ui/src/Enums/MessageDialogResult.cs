/*
 * Answers a message dialog can return. None is the default zero value.
 */
namespace Shared.Ui.Enums;

public enum MessageDialogResult
{
    None,
    OK,
    Cancel,
    Yes,
    No
}
