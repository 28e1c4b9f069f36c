/*
 * Base for pick-one search lists. The derived class passes a loader and a text selector. The
 * loader runs once from the constructor and its rows are kept in _all; every change of the search
 * text then refilters them into Items on the UI thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.DI.Infrastructure;
using System.Collections.ObjectModel;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// Pick one row of a list loaded once through a service; the search text narrows the list to the
/// rows whose text contains it. Cancel closes with no result.
/// </summary>
public abstract partial class SearchViewModel<T> : ObservableObject where T : class
{
    private readonly IUIThreadHelper _uiThreadHelper = ServiceLocator.GetRequiredService<IUIThreadHelper>();
    private readonly Func<T, string?> _textOf;
    /// <summary>
    /// Empty until the load completes, so a search typed earlier shows nothing until then.
    /// </summary>
    private List<T> _all = [];

    public event Action<bool, T?>? RequestClose;

    public ObservableCollection<T> Items { get; } = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private T? selectedItem;

    [ObservableProperty]
    private string searchQuery = string.Empty;

    protected SearchViewModel(Func<Task<List<T>>> load, Func<T, string?> textOf)
    {
        _textOf = textOf;
        _ = LoadAsync(load);
    }

    private async Task LoadAsync(Func<Task<List<T>>> load)
    {
        _all = await load();
        ApplySearch();
    }

    partial void OnSearchQueryChanged(string value) => ApplySearch();

    /// <summary>
    /// Marshalled to the UI thread because the load's continuation may run on another thread.
    /// </summary>
    private void ApplySearch() => _uiThreadHelper.RunOnUIThread(() =>
    {
        Items.Clear();
        // Matching ignores case in the current culture, so the query "an" keeps "Santos" and
        // "ANA". Rows whose text is null show only while the query is empty.
        foreach (var item in _all.Where(i => _textOf(i)?.Contains(SearchQuery, StringComparison.CurrentCultureIgnoreCase) ?? SearchQuery == ""))
            Items.Add(item);
    });

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm() => RequestClose?.Invoke(true, SelectedItem);

    private bool CanConfirm() => SelectedItem is not null;

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false, null);
}
