/*
 * Pairs an item with a selection flag; the constructor parameter itself stores the flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Shared.Common;

public class SelectableItem<T>(T item, bool isSelected) : ObservableObject
{
    public T Item { get; } = item;

    public bool IsSelected
    {
        get => isSelected;
        set => SetProperty(ref isSelected, value);
    }
}
