using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Client.Managers;
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Data.Entities;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Util;
using System.Collections.ObjectModel;
using System.Windows;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// View or edit one shipping (EX) document: a saved one is reloaded by id, an unsaved one (e.g.
/// built from a customer order) is edited as given, and with neither a blank one is prepared on
/// the terminal's series. Save and Close both end with RequestClose.
/// </summary>
public partial class DocumentEXDetailViewModel : ObservableObject
{
    private readonly IDocumentService _documentService = ServiceLocator.GetRequiredService<IDocumentService>();
    private readonly IDocumentTypeService _documentTypeService = ServiceLocator.GetRequiredService<IDocumentTypeService>();
    private readonly IMessageDialogService _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();
    private readonly ITerminalService _terminalService = ServiceLocator.GetRequiredService<ITerminalService>();
    private readonly SessionManager _sessionManager = ServiceLocator.GetRequiredService<SessionManager>();

    public Window? Window { get; set; }

    public event Action? RequestClose;

    [ObservableProperty]
    private Document document = new();

    public ObservableCollection<DocumentLine> Lines { get; } = [];

    /// <summary>
    /// Type code of a blank new document.
    /// </summary>
    protected virtual string DocumentTypeCode => "EX";

    public DocumentEXDetailViewModel(Guid? documentId = null, Document? document = null)
    {
        _ = InitializeAsync(documentId, document);
    }

    private async Task InitializeAsync(Guid? documentId, Document? document)
    {
        try
        {
            Document = documentId is Guid id
                ? await _documentService.FindByIdAsync(id, DocumentUtil.DocumentEXIncludes) ?? throw new Exception("Documento não encontrado")
                : document ?? await NewDocumentAsync();
            foreach (var line in Document.DocumentLines ?? [])
                Lines.Add(line);
        }
        catch (Exception ex)
        {
            _messageDialogManager.Show(ex.Message, "Erro interno", MessageDialogButton.OK, MessageDialogIcon.Error);
            RequestClose?.Invoke();
        }
    }

    private async Task<Document> NewDocumentAsync()
    {
        var terminal = await _terminalService.FindByIdAsync(_sessionManager.TerminalId!.Value, ["Series"]);
        return new Document
        {
            DocumentType = (await _documentTypeService.GetAllAsync()).First(t => t.Code == DocumentTypeCode),
            Series = terminal?.Series,
            Date = DateTime.Today
        };
    }

    [RelayCommand]
    private void CustomerSearch()
    {
        var dialog = new CustomerSearchDialog();
        if (dialog.ShowDialog() != true || dialog.Result is null) return;
        Document.Customer = dialog.Result;
        // The entity raises no change of its own, so the bindings through Document are refreshed.
        OnPropertyChanged(nameof(Document));
    }

    [RelayCommand]
    private async Task Save()
    {
        try
        {
            Document.DocumentLines = Lines.ToList();
            Document.DocumentStatusId ??= DocumentStatus.OpenId;
            await _documentService.SaveDocumentAsync(Document);
            RequestClose?.Invoke();
        }
        catch (Exception ex)
        {
            _messageDialogManager.ShowError(ex.Message, "Erro ao gravar");
        }
    }

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
