/*
 * Lists EC documents for picking. Each refresh looks up the EC document type, fetches its
 * confirmed documents that match the search text, narrows them to the selected customer and
 * refills Documents on the UI thread. Changing the search text or the customer starts a new
 * refresh without awaiting it. Preview and Confirm both need a selected document, and both hand
 * back its entity through RequestClose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using Shared.Util;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// Pick a confirmed customer order (EC) to ship, as DocumentRFSearchViewModel does for supplier
/// receipts. The order comes back with its customer, delivery address and reference loaded.
/// </summary>
public partial class DocumentECSearchViewModel : ObservableObject
{
    private readonly IDocumentService _documentService = ServiceLocator.GetRequiredService<IDocumentService>();
    private readonly IDocumentTypeService _documentTypeService = ServiceLocator.GetRequiredService<IDocumentTypeService>();
    private readonly IUIThreadHelper _uiThreadHelper = ServiceLocator.GetRequiredService<IUIThreadHelper>();

    public event Action<bool, Document?>? RequestClose;

    public ObservableCollection<DocumentModel> Documents { get; } = [];

    public ICollectionView DocumentsView { get; }

    [ObservableProperty]
    private string searchQuery = string.Empty;

    [ObservableProperty]
    private Customer? selectedCustomer;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    [NotifyCanExecuteChangedFor(nameof(PreviewCommand))]
    private DocumentModel? selectedDocument;

    public DocumentECSearchViewModel(Customer? customer = null)
    {
        // Newest documents first, whatever order they are added in.
        DocumentsView = CollectionViewSource.GetDefaultView(Documents);
        DocumentsView.SortDescriptions.Add(new SortDescription("CreatedAt", ListSortDirection.Descending));
        // Set on the field, not the property, so no second refresh starts besides the one below.
        selectedCustomer = customer;
        _ = RefreshDocuments();
    }

    private async Task RefreshDocuments()
    {
        // First throws when no document type has code EC, which ends this refresh and leaves the
        // list unchanged.
        var ecType = (await _documentTypeService.GetAllAsync()).First(t => t.Code == "EC");
        var filter = new DocumentFilter { DocumentTypeId = ecType.Id, DocumentStatusIds = [DocumentStatus.ConfirmedId] };
        var documents = await _documentService.GetAllAsync(SearchQuery, filter, DocumentUtil.DocumentEXIncludes);
        // DocumentFilter has no customer member, so the customer narrows the loaded orders here.
        var customerId = SelectedCustomer?.Id;
        _uiThreadHelper.RunOnUIThread(() =>
        {
            // The selection survives the refill when its document is still listed. Otherwise it
            // becomes null, which disables Preview and Confirm.
            Guid? selectedDocumentId = SelectedDocument?.Id;
            Documents.Clear();
            foreach (var d in documents.Where(d => customerId is null || d.Customer?.Id == customerId))
                Documents.Add(new DocumentModel(d));
            SelectedDocument = Documents.FirstOrDefault(d => d.Id == selectedDocumentId);
        });
    }

    partial void OnSearchQueryChanged(string value) => _ = RefreshDocuments();

    partial void OnSelectedCustomerChanged(Customer? value) => _ = RefreshDocuments();

    [RelayCommand]
    private void CustomerSearch()
    {
        var dialog = new CustomerSearchDialog();
        // Cancelling the customer search keeps the current customer.
        if (dialog.ShowDialog() == true && dialog.Result is not null)
            SelectedCustomer = dialog.Result;
    }

    [RelayCommand]
    private void CustomerClear() => SelectedCustomer = null;

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Preview()
    {
        // Accepting the preview also closes this search with the previewed document; declining
        // leaves the search open.
        if (new DocumentECPreviewDialog(SelectedDocument!.Id!.Value).ShowDialog() == true)
            RequestClose?.Invoke(true, SelectedDocument.GetEntity());
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Confirm() => RequestClose?.Invoke(true, SelectedDocument!.GetEntity());

    /// <summary>
    /// Drives both Preview and Confirm, which are re-evaluated whenever SelectedDocument changes.
    /// </summary>
    private bool HasSelection() => SelectedDocument is not null;

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false, null);
}
