/*
 * Loads one RF document for preview. The constructor starts InitializeAsync without awaiting it;
 * that method reads the RF document type for the title and then the document with its RF includes.
 * Any failure during loading shows an error dialog and closes with false.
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
using System.Windows;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// Shows one RF document; Confirm accepts it (true), Cancel goes back (false).
/// </summary>
public partial class DocumentRFPreviewViewModel : ObservableObject
{
    private readonly IDocumentService _documentService = ServiceLocator.GetRequiredService<IDocumentService>();
    private readonly IDocumentTypeService _documentTypeService = ServiceLocator.GetRequiredService<IDocumentTypeService>();
    private readonly IMessageDialogService _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();
    /// <summary>
    /// Set once while loading, before DocumentModel is set; that later change is what refreshes
    /// DocumentTitle.
    /// </summary>
    private DocumentType? _rfDocumentType;

    public Window? Window { get; set; }

    public event Action<bool>? RequestClose;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DocumentTitle))]
    private DocumentModel documentModel = new();

    /// <summary>
    /// Before loading, or when there is no RF type, the description is null, so the title is a
    /// space followed by the barcode.
    /// </summary>
    public string DocumentTitle => _rfDocumentType?.Description + " " + DocumentModel.Barcode;

    public DocumentRFPreviewViewModel(Guid documentId)
    {
        _ = InitializeAsync(documentId);
    }

    private async Task InitializeAsync(Guid documentId)
    {
        try
        {
            // FirstOrDefault, so a missing RF type still lets the document load.
            _rfDocumentType = (await _documentTypeService.GetAllAsync()).FirstOrDefault(t => t.Id == DocumentType.RFId);
            // A document that is not found throws into the catch below, like any other failure.
            var document = await _documentService.FindByIdAsync(documentId, DocumentUtil.DocumentRFIncludes)
                ?? throw new Exception("Documento não encontrado");
            DocumentModel = new DocumentModel(document);
        }
        catch (Exception ex)
        {
            // The dialog blocks until it is dismissed, and only then is the close requested.
            _messageDialogManager.Show(ex.Message, "Erro interno", MessageDialogButton.OK, MessageDialogIcon.Error);
            RequestClose?.Invoke(false);
        }
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false);

    [RelayCommand]
    private void Confirm() => RequestClose?.Invoke(true);
}
