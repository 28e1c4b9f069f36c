/*
 * Shows plain or error toasts, each with a title, in a named area.
 */
namespace Shared.Client.Interfaces;

public interface IToastManager
{
    void Show(string message, string title, string areaName);
    void ShowError(string message, string title, string areaName);
}
