using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Data.Entities;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// One line of a document, with its allocations over the given handling units. The quantity is
/// written to the line only on Confirm; in view mode nothing can be confirmed.
/// </summary>
public partial class DocumentLineDetailViewModel(Document document, DocumentLine documentLine, List<HandlingUnit> handlingUnits, bool isViewMode) : ObservableObject
{
    public event Action<bool, DocumentLine?>? RequestClose;

    public Document Document { get; } = document;

    public DocumentLine DocumentLine { get; } = documentLine;

    public List<HandlingUnit> HandlingUnits { get; } = handlingUnits;

    public bool IsViewMode { get; } = isViewMode;

    [ObservableProperty]
    private decimal quantity = documentLine.Quantity;

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm()
    {
        DocumentLine.Quantity = Quantity;
        RequestClose?.Invoke(true, DocumentLine);
    }

    private bool CanConfirm() => !IsViewMode;

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false, null);
}
