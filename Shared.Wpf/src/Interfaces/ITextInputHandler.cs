namespace Shared.Wpf.Interfaces;

/// <summary>
/// A screen that takes scanner (keyboard wedge) text.
/// </summary>
public interface ITextInputHandler
{
	Task HandleTextInputAsync(string text);
}
