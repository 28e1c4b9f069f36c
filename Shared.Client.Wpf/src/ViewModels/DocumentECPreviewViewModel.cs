/*
 * Loads one document with its lines for a preview and titles it with the description of the
 * document type whose Code is "EX". The user's choice goes back through RequestClose: true for
 * Ship, false for Cancel or for any failure while loading. The constructor takes its services from
 * the service locator, subscribes to document update events, and then starts InitializeAsync
 * without awaiting it, so the view can bind before the data arrives. InitializeAsync loads the
 * document types before the document. Dispose must be called to drop the update subscription.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Util;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;

namespace Shared.Client.Wpf.ViewModels
{
    public partial class DocumentECPreviewViewModel : ObservableObject, IDisposable
    {
        private readonly IDocumentService _documentService;
        private readonly IDocumentTypeService _documentTypeService;
        private readonly IEntityEventStore _entityEventStore;
        private readonly ILogger<DocumentECPreviewViewModel> _logger;
        private readonly IMessageDialogService _messageDialogManager;
        private readonly IUIThreadHelper _uiThreadHelper;
        public Window? Window { get; set; }
        public event Action<bool>? RequestClose;
        /// <summary>
        /// Set by RefreshData and null until then, so DocumentTitle reads it with a
        /// null-conditional.
        /// </summary>
        private DocumentType _exDocumentType;
        /// <summary>
        /// Token for the update subscription, released in Dispose.
        /// </summary>
        private readonly IDisposable _documentUpdatedHandler;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DocumentTitle))]
        private DocumentModel documentModel = new DocumentModel();

        /// <summary>
        /// With description "D" and barcode "B" the title is "D B". Before the types load, the null
        /// description concatenates as empty and the title is " B".
        /// </summary>
        public string DocumentTitle => _exDocumentType?.Description + " " + DocumentModel.Barcode;

        [ObservableProperty]
        public bool isProductPackaginColumnVisible = false;

        public DocumentECPreviewViewModel(Guid documentId)
        {
            _documentService = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IDocumentService>();
            _documentTypeService = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IDocumentTypeService>();
            _entityEventStore = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IEntityEventStore>();
            _logger = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<ILogger<DocumentECPreviewViewModel>>();
            _messageDialogManager = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IMessageDialogService>();
            _uiThreadHelper = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IUIThreadHelper>();

            // Reloads only when the updated document is the one on screen. The reload runs on the
            // UI thread because DocumentModel is bound to the view. Released by Dispose when the
            // window closes.
            _documentUpdatedHandler = _entityEventStore.RegisterHandler<EntityUpdatedEvent<Document>>(async (evt) =>
            {
                // DocumentModel.Id stays null until the first load finishes, so update events that
                // arrive before then are ignored.
                if (DocumentModel.Id is null ||
                    DocumentModel.Id != evt.Entity.Id)
                {
                    return;
                }
                await _uiThreadHelper.RunOnUIThreadAsync(async () =>
                {
                    await LoadDocumentAsync(DocumentModel.Id.Value);
                });
            });

            // Not awaited, so the constructor returns before loading ends; errors are handled
            // inside InitializeAsync.
            InitializeAsync(documentId);
        }

        public void Dispose() => _documentUpdatedHandler.Dispose();

        private async Task InitializeAsync(Guid documentId)
        {
            try
            {
                // Types are loaded first so the title is complete when DocumentModel is assigned.
                await RefreshData();
                await LoadDocumentAsync(documentId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "InitializeAsync");
                _messageDialogManager.Show(ex.Message, "Erro interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
                RequestClose?.Invoke(false);
            }
        }
        protected async Task RefreshData()
        {
            var documentTypes = await _documentTypeService.GetAllAsync();
            // First throws when no type has Code "EX", and InitializeAsync then closes the window.
            _exDocumentType = documentTypes.First(t => t.Code == "EX");
        }

        public async Task LoadDocumentAsync(Guid documentId)
        {
            // These exceptions are not caught here; the caller handles them.
            var document = await _documentService.FindByIdAsync(documentId, DocumentUtil.DocumentEXIncludes);
            if (document == null)
            {
                throw new Exception("Documento não encontrado");
            }
            if (document.DocumentLines is null)
            {
                throw new Exception("Documento sem linhas");
            }
            // Replacing the model, rather than editing it, raises change notifications for both
            // DocumentModel and DocumentTitle.
            DocumentModel = new DocumentModel(document);
            IsProductPackaginColumnVisible = DocumentModel.DocumentLines.Any(dl => dl.Product?.ProductType?.Code == "packagedegg");
        }

        [RelayCommand]
        public void Cancel()
        {
            RequestClose?.Invoke(false);
        }
        [RelayCommand]
        public void Ship()
        {
            // Only reports true; the caller decides what shipping does.
            RequestClose?.Invoke(true);
        }

    }
}
