/*
 * Shows a production batch and its document in a terminal dialog that binds to itself. The
 * constructor resolves services and waits for the Loaded event to start loading. Loading wraps the
 * batch in a model, then fetches the batch's document by id and wraps that too. Any error while
 * loading shows a message and closes the dialog with a false result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Util;
using Shared.Wpf.Components;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Shared.Client.Wpf.TerminalDialogs;

[ObservableObject]
public partial class ProductionBatchDetailDialog : Shared.Wpf.Components.TerminalDialog {

    private readonly IDocumentService _documentService;
    private readonly IMessageDialogService _messageDialogManager;

    [ObservableProperty]
    private ProductionBatchModel productionBatchModel = new ProductionBatchModel();

    [ObservableProperty]
    private DocumentModel productionBatchDocumentModel;

    public ProductionBatchDetailDialog(ProductionBatch productionBatch) {

        InitializeComponent();
        // In design mode this returns before services are resolved, so the fields stay null and no
        // load is scheduled.
        if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) {
            return;
        }

        _documentService = ServiceLocator.GetRequiredService<IDocumentService>();
        _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();
        DataContext = this;

        // Exceptions from the load are caught inside InitializeAsync, so none escape this async
        // handler.
        Loaded += async (_, _) => {
            await InitializeAsync(productionBatch);
        };
    }

    private async Task InitializeAsync(ProductionBatch productionBatch) {

        try {

            if (productionBatch.ProductionBatchDocument is null) {
                throw new ArgumentNullException(nameof(productionBatch.ProductionBatchDocument), "Production batch document cannot be null.");
            }

            ProductionBatchModel = new ProductionBatchModel(productionBatch);
            // The cast assumes the document's Id is set; a null Id throws and ends up in the catch
            // below.
            await LoadProductionBatchDocumentAsync((Guid)productionBatch.ProductionBatchDocument.Id!);
        }
        catch (Exception ex) {
            _messageDialogManager.Show(
                $"Error ao inicializar: {ex.Message}",
                "Erro",
                MessageDialogButton.Ok,
                MessageDialogIcon.Error
            );
            DialogResult = false;
        }
    }

    private async Task LoadProductionBatchDocumentAsync(Guid documentId) {

        // A missing document becomes an exception, which InitializeAsync reports and then closes
        // the dialog.
        Document document = await _documentService.FindByIdAsync(documentId, DocumentUtil.DocumentLPIncludes)
            ?? throw new ArgumentNullException(nameof(document), "Document cannot be null.");

        ProductionBatchDocumentModel = new DocumentModel(document);
    }

    #region Commands

    [RelayCommand]
    private void Cancel() {
        DialogResult = false;
    }
    #endregion Commands
}
