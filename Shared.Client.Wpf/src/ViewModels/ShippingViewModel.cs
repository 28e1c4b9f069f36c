/*
 * Lists shipping documents (the EX document type) for the session's terminal, along with open,
 * closed and late counts, and opens dialogs to create, edit or look up those documents. The
 * constructor subscribes to document and lease change events and starts LoadDataAsync.
 * LoadDataAsync reads the terminal, its series and its building, then the counts, then the
 * document list. RefreshDocuments is the single path that rebuilds Documents; search, filter,
 * command and event changes all lead back to it. The terminal series must be loaded before
 * ShowDocumentECSearchDialog builds a new document from it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Ui.Interfaces;
using Shared.Util;
using Shared.Wpf.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static Shared.Util.DocumentUtil;

namespace Shared.Client.Wpf.ViewModels
{
    public partial class ShippingViewModel : ObservableObject, ITextInputHandler
    {
        private readonly IDocumentService _documentService;
        private readonly IDocumentLeaseStore _documentLeaseStore;
        private readonly IDocumentTypeService _documentTypeService;
        private readonly ILocationService _locationService;
        private readonly IMessageDialogService _messageDialogManager;
        private readonly ISeriesService _seriesService;
        private readonly ICustomerService _customerService;
        private readonly ITerminalService _terminalService;
        private readonly IUIThreadHelper _uiThreadHelper;
        private readonly IUOMService _uomService;

        private readonly IEntityEventStore _entityEventStore;

        private readonly Managers.SessionManager _sessionManager;

        /// <summary>
        /// Null until RefreshTerminal runs; _terminalSeries becomes the series of every document
        /// built in ShowDocumentECSearchDialog.
        /// </summary>
        private Terminal _terminal;
        /// <summary>
        /// Holds the parent of the terminal's location when one exists, otherwise the location
        /// itself.
        /// </summary>
        private Location _terminalBuilding;
        private Series _terminalSeries;

        [ObservableProperty]
        private Customer selectedCustomer;

        [ObservableProperty]
        private DateTime date = DateTime.Today;

        /// <summary>
        /// Passed to GetAllAsync as the search text; every change reloads the list through
        /// OnSearchQueryChanged.
        /// </summary>
        [ObservableProperty]
        private string searchQuery = string.Empty;

        [ObservableProperty]
        private ObservableCollection<DocumentModel> documents = new ObservableCollection<DocumentModel>();

        /// <summary>
        /// Each change makes EditDocumentCommand query CanEditDocument again, so the edit action is
        /// enabled only while a row is selected.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(EditDocumentCommand))]
        private DocumentModel? selectedDocument = null;

        /// <summary>
        /// False lists only open documents; true adds closed and finished ones.
        /// </summary>
        [ObservableProperty]
        private bool showClosed;

        [ObservableProperty]
        private int openCount;

        [ObservableProperty]
        private int closedCount;

        [ObservableProperty]
        private int lateCount;

        public ShippingViewModel(
            IDocumentService documentService,
            IDocumentLeaseStore documentLeaseStore,
            IDocumentStatusService documentStatusService,
            IDocumentTypeService documentTypeService,
            IEntityEventStore entityEventStore,
            ILocationService locationService,
            IMessageDialogService messageDialogManager,
            IProductService productService,
            ISeriesService seriesService,
            Managers.SessionManager sessionManager,
            ICustomerService customerService,
            ITerminalService terminalService,
            IUOMService uomService,
            IUIThreadHelper uiThreadHelper
        )
        {
            _documentService = documentService;
            _documentLeaseStore = documentLeaseStore;
            _documentTypeService = documentTypeService;

            _entityEventStore = entityEventStore;

            _locationService = locationService;
            _messageDialogManager = messageDialogManager;
            _seriesService = seriesService;
            _sessionManager = sessionManager;
            _customerService = customerService;
            _terminalService = terminalService;
            _uomService = uomService;
            _uiThreadHelper = uiThreadHelper;


            // Changes to documents of other types are ignored; the reload task is not awaited.
            _entityEventStore.RegisterHandler<EntityChangedEvent<Document>>(evt =>
            {
                if (evt.Entity.DocumentTypeId == DocumentType.EXId)
                {
                    RefreshDocuments();
                }
            });

            // Any lease change reloads the list, because the IsLocked flags come from the active
            // leases.
            _entityEventStore.RegisterHandler<EntityChangedEvent<DocumentLease>>(evt => RefreshDocuments());

            // The load is started without being awaited. Its failures are reported through the
            // dialog in LoadDataAsync or in RefreshDocuments.
            LoadDataAsync();
        }

        /// <summary>
        /// Runs RefreshTerminal before RefreshData, so an exception in the terminal lookup skips
        /// all data loading and only the dialog is shown.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                await RefreshTerminal();

                await RefreshData();
            }
            catch (Exception ex)
            {
                _messageDialogManager.Show(ex.Message, "Erro - SupplierReceiptViewModel.LoadDataAsync");
            }
        }

        protected async Task RefreshTerminal()
        {
            // If the session has no terminal, or the terminal has no series or location, .Value
            // throws and LoadDataAsync reports it.
            _terminal = await _terminalService.FindByIdAsync(_sessionManager.TerminalId.Value);

            _terminalSeries = await _seriesService.FindByIdAsync(_terminal.SeriesId.Value);

            _terminalBuilding = await _locationService.FindByIdAsync(_terminal.LocationId.Value);
            // Only one level is climbed; a grandparent location is never followed.
            if (_terminalBuilding.ParentId.HasValue)
            {
                _terminalBuilding = await _locationService.FindByIdAsync(_terminalBuilding.ParentId.Value);
            }
        }

        protected async Task RefreshData()
        {
            // RefreshStats finishes before RefreshDocuments starts, so a failing count query means
            // the list is never loaded in this pass.
            await Task.WhenAll(
                RefreshStats()
            );
            await RefreshDocuments();
        }

        protected async Task RefreshStats()
        {
            // Open EX documents dated no later than today.
            DocumentFilter openFilter = new DocumentFilter
            {
                DocumentTypeId = DocumentType.EXId,
                DocumentStatusIds = new List<Guid> { DocumentStatus.OpenId },
                MaxDate = DateTime.Today
            };
            // Run all count queries

            OpenCount = await _documentService.GetCountAsync(openFilter);

            // Closed or finished EX documents dated exactly today.
            DocumentFilter closedFilter = new DocumentFilter
            {
                DocumentTypeId = DocumentType.EXId,
                DocumentStatusIds = new List<Guid> { DocumentStatus.ClosedId, DocumentStatus.FinishedId },
                Date = DateTime.Today
            };

            ClosedCount = await _documentService.GetCountAsync(closedFilter);

            // Same type and status as openFilter, but the date limit is one day earlier, so every
            // late document is also in OpenCount. For example, an open document from three days
            // ago counts in both, while one from today counts only as open.
            DocumentFilter lateFilter = new DocumentFilter
            {
                DocumentTypeId = DocumentType.EXId,
                DocumentStatusIds = new List<Guid> { DocumentStatus.OpenId },
                MaxDate = DateTime.Today.AddDays(-1),
            };

            LateCount = await _documentService.GetCountAsync(lateFilter);
        }

        protected async Task RefreshDocuments()
        {
            try
            {
                // No date limit is set, so unlike the counts the list includes documents of any
                // date.
                DocumentFilter filter = new DocumentFilter
                {
                    DocumentTypeId = DocumentType.EXId,
                    DocumentStatusIds = ShowClosed
                        ? new List<Guid> { DocumentStatus.OpenId, DocumentStatus.ClosedId, DocumentStatus.FinishedId }
                        : new List<Guid> { DocumentStatus.OpenId },
                };
                List<Document> documents = await _documentService.GetAllAsync(SearchQuery, filter, DocumentEXIncludes);

                // Order internally by number descending
                documents = documents.OrderByDescending(d => d.Number).ToList();

                // Leases are read once per reload, and each document is checked against the whole
                // set.
                IReadOnlyCollection<DocumentLease> documentLeases = await _documentLeaseStore.GetActiveAsync();

                // Documents and SelectedDocument are bound to the view, so they are replaced on
                // the UI thread.
                _uiThreadHelper.RunOnUIThread(() =>
                {
                    // The Id is captured before Clear because the old DocumentModel instances are
                    // discarded; the selection is matched to the new instances by Id.
                    var selectedDocumentId = SelectedDocument?.Id;
                
                    Documents.Clear();
                    foreach (var document in documents)
                    {
                        var item = new DocumentModel(document);                    
                        if (documentLeases.FirstOrDefault(dl => dl.DocumentId == document.Id.Value) is not null)
                        {
                            item.IsLocked = true;
                        }
                        Documents.Add(item);
                    }

                    // With no prior selection, the first row (the highest number) is selected. If
                    // the selected document has left the list, for example after it closed while
                    // ShowClosed is false, the selection becomes null.
                    SelectedDocument = selectedDocumentId == null
                        ? Documents.FirstOrDefault()
                        : Documents.FirstOrDefault(d => d.Id == selectedDocumentId);
                });
            }
            catch (Exception ex)
            {
                // Most callers do not await the reload, so its failure is shown here.
                _messageDialogManager.Show(ex.Message, "Erro ao atualizar");
            }
        }

        [RelayCommand]
        private async Task Search()
        {
            await RefreshDocuments();
        }

        [RelayCommand]
        private async Task ClearSearch()
        {
            // The property change triggers OnSearchQueryChanged, which reloads the list.
            SearchQuery = string.Empty;
        }

        [RelayCommand]
        private async Task ShowDocumentECSearchDialog()
        {
            var dialog = new Client.Wpf.TerminalDialogs.DocumentECSearchDialog();

            // Continues only when the dialog was confirmed and returned a document.
            if (dialog.ShowDialog() == true && dialog.Result is not null)
            { 
                // Get Document with all includes
                var originDocument = await _documentService.FindByIdAsync(dialog.Result.Id!.Value, DocumentEXIncludes);

                // Get the EX document type
                var documentTypeEX = (await _documentTypeService.GetAllAsync()).First(d => d.Code == "EX");

                // Create the new document
                var document = new Document
                {
                    DocumentType = documentTypeEX,
                    Series = _terminalSeries,
                    Date = DateTime.Today,

                    Customer = dialog.Result.Customer,
                    DeliveryCustomerAddress = dialog.Result.DeliveryCustomerAddress,

                    CustomerDocumentReference = dialog.Result.CustomerDocumentReference,
                    DocumentLines = originDocument?.DocumentLines?.Select(dl => 
                    {
                        dl.OriginDocumentId = originDocument.Id;
                        dl.OriginDocumentLineId = dl.Id;
                        dl.OriginDocumentLineNumber = dl.LineNumber;
                        dl.OrderedQuantity = dl.Quantity;
                        
                        dl.Quantity = 0;
                        dl.Id = null;
                        dl.DocumentId = null;

                        return dl;
                    }).ToList()
                };

                // The new document is unsaved, so its Id is null.
                ShowDocumentDetailDialog(document);
            }
        }

        [RelayCommand]
        private void ShowFinishedProducts()
        {
            var dialog = new TerminalDialogs.ProductionStockMapDialog(new ProductionStockMapViewModel());
            dialog.ShowDialog();
        }

        protected Document? ShowDocumentDetailDialog(Document? document = null)
        {
            // A new document arrives with a null Id; an existing one is passed along with its Id.
            var dialog = new Client.Wpf.TerminalDialogs.DocumentEXDetailDialog(document?.Id, document);

            // Both branches return null, so callers return before their own RefreshDocuments; the
            // list is otherwise reloaded by the change events handled in the constructor.
            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// CanAddDocument always returns true, so adding is never disabled.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddDocument))]
        protected async Task AddDocument()
        {
            var document = ShowDocumentDetailDialog();
            if (document is null) return;

            await RefreshDocuments();
        }
        private bool CanAddDocument() => true;

        [RelayCommand]
        private async Task DocumentGridDoubleClick()
        {
            // Calls EditDocument directly, which bypasses CanExecute, so EditDocument checks for a
            // selection itself.
            await EditDocument();
        }

        [RelayCommand(CanExecute = nameof(CanEditDocument))]
        public async Task EditDocument()
        {
            if (SelectedDocument is null)
            {
                return;
            }

            // Hands the entity behind the selected row to the dialog.
            var document = ShowDocumentDetailDialog(SelectedDocument.GetEntity());
            if (document is null) return;

            await RefreshDocuments();
        }
        private bool CanEditDocument()
        {
            if (SelectedDocument is null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles typed or scanned text. For "ex.123", the prefix before the first dot is "ex",
        /// which matches EX ignoring case, and the whole trimmed string is looked up as a barcode.
        /// Text with no dot, a prefix such as "EXA", or a barcode that finds nothing is ignored
        /// without a message.
        /// </summary>
        public async Task HandleTextInputAsync(string text)
        {
            var input = text.Trim();
            if (string.IsNullOrWhiteSpace(input))
            {
                return;
            }

            int dotIndex = input.IndexOf('.');
            if (dotIndex < 0)
            {
                return;
            }

            string prefix = input.Substring(0, dotIndex);
            if (!string.Equals(prefix, "EX", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            Document? document = await _documentService.FindByBarcodeAsync(input); 
            if (document is null)
            {
                return;
            }

            ShowDocumentDetailDialog(document);
        }

        /// <summary>
        /// Every change, including the one made by ClearSearch, starts a reload without awaiting
        /// it. The Search command reloads in addition to this.
        /// </summary>
        partial void OnSearchQueryChanged(string oldValue, string newValue)
        {
            RefreshDocuments();
        }

        /// <summary>
        /// Reloads so the status list in the filter follows the new value.
        /// </summary>
        partial void OnShowClosedChanged(bool oldValue, bool newValue)
        {
            RefreshDocuments();
        }
    }
}
