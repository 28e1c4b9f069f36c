/*
 * Contract for opening views by view-model type, either modally with a result or not.
 */
namespace Shared.Ui.Interfaces;

public interface IWindowService
{
    Task<TResult?> ShowDialogAsync<TViewModel, TResult>(TViewModel viewModel);

    void ShowWindow<TViewModel>();
}
