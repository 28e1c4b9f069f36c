/*
 * Shows a production batch for confirmation in a terminal dialog. The constructor resolves
 * services, binds the dialog to itself and leaves loading to the Loaded event. On load, the
 * batch's document and egg production system are checked, a batch model is built, and the document
 * is fetched so its finished product lines can be shown sorted by egg size minimum weight. Any
 * failure shows an error message and sets a false dialog result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using Shared.Ui;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Util;
using Shared.Wpf.Components;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Shared.Client.Wpf.TerminalDialogs;

[ObservableObject]
public partial class ProductionBatchConfirmationDialog : TerminalDialog
{
    private readonly IDocumentService _documentService;
    private readonly IMessageDialogService _messageDialogManager;

    [ObservableProperty]
    private ProductionBatchModel productionBatchModel = new();

    [ObservableProperty]
    private DocumentModel documentModel = new();

    [ObservableProperty]
    public ICollectionView finishedProductLinesView;

    public ProductionBatchConfirmationDialog(ProductionBatch productionBatch)
    {
        // Set before InitializeComponent so bindings find a view over the initial empty model's
        // lines; it is replaced once the real document loads.
        FinishedProductLinesView = CollectionViewSource.GetDefaultView(DocumentModel.FinishedProductLines);

        InitializeComponent();

        // In design mode the services are never resolved and nothing loads.
        if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            return;

        _documentService = ServiceLocator.GetRequiredService<IDocumentService>();
        _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();

        DataContext = this;
        // The async lambda cannot surface exceptions, so InitializeAsync catches everything
        // itself.
        Loaded += async (_, __) => await InitializeAsync(productionBatch);
    }

    private async Task InitializeAsync(ProductionBatch productionBatch)
    {
        try
        {
            if (productionBatch.ProductionBatchDocument == null)
                throw new ArgumentNullException(nameof(productionBatch.ProductionBatchDocument), $"{nameof(productionBatch.ProductionBatchDocument)} cannot be null.");

            if (productionBatch.EggProductionSystem == null)
                throw new ArgumentNullException(nameof(productionBatch.EggProductionSystem), $"{nameof(productionBatch.EggProductionSystem)} cannot be null.");

            ProductionBatchModel = new ProductionBatchModel(productionBatch);
            // A null Id throws here too, and the catch below reports it like the checks above.
            await LoadProductionBatchDocumentAsync(productionBatch.ProductionBatchDocument.Id!.Value);
        }
        catch (Exception ex)
        {
            _messageDialogManager.Show($"Error ao inicializar: {ex.Message}", "Erro", MessageDialogButton.OK, MessageDialogIcon.Error);
            DialogResult = false;
        }
    }

    private async Task LoadProductionBatchDocumentAsync(Guid documentId)
    {
        var productionBatchDocument = await _documentService.FindByIdAsync(documentId, DocumentUtil.DocumentLPIncludes);

        if (productionBatchDocument == null)
            throw new ArgumentNullException("document", "Document cannot be null.");

        DocumentModel = new DocumentModel(productionBatchDocument);

        // The view is rebuilt because the new DocumentModel holds a different collection;
        // assigning the generated property notifies bindings.
        FinishedProductLinesView = CollectionViewSource.GetDefaultView(DocumentModel.FinishedProductLines);
        // Sorts by the nested product path, so a line with minimum weight 53 shows before one with
        // 63.
        FinishedProductLinesView.SortDescriptions.Add(
            new SortDescription(
                $"{nameof(DocumentLineModel.Product)}.{nameof(DocumentLineModel.Product.EggSize)}.{nameof(DocumentLineModel.Product.EggSize.MinWeight)}",
                ListSortDirection.Ascending));
        FinishedProductLinesView.Refresh();
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
    }
}
