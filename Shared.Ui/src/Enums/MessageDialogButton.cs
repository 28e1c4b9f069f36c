/*
 * Button sets a message dialog can offer. Ok is an alias with the same value as OK.
 */
namespace Shared.Ui.Enums;

public enum MessageDialogButton
{
    OK,
    Ok = OK,
    OKCancel,
    YesNo,
    YesNoCancel
}
