/*
 * Lets the user pick a confirmed document of the RF type, optionally narrowed to one supplier, and
 * returns it through RequestClose. Documents holds DocumentModel wrappers. DocumentsView is the
 * default collection view over them, sorted by CreatedAt with the newest first. Construction loads
 * the product types and then the documents. Each change of SelectedSupplier, whether from the
 * search dialog, the clear command or the constructor, reloads the documents and tries to keep the
 * earlier selection by Id. Confirm and Preview are enabled only while a document is selected, and
 * Preview returns the document only when the preview dialog gives true.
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
using Shared.Ui.Interfaces;
using Shared.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace Shared.Client.Wpf.ViewModels
{
    public partial class DocumentRFSearchViewModel : ObservableObject
    {
        private readonly IEntityEventStore _entityEventStore;
        private readonly IDocumentService _documentService;
        private readonly IMessageDialogService _messageDialogManager;
        private readonly IProductTypeService _productTypeService;
        private readonly IUIThreadHelper _uiThreadHelper;

        public event Action<bool, Document?>? RequestClose;

        /// <summary>
        /// The default view is shared by every WPF binding to Documents, so the sort applies
        /// wherever the collection is bound.
        /// </summary>
        public ICollectionView DocumentsView { get; }

        /// <summary>
        /// Used only to build the supplier filter in SupplierSearch. Until RefreshProductTypes
        /// completes it is empty, and the filter then carries an empty list.
        /// </summary>
        private List<ProductType> _productTypes = new();

        public ObservableCollection<DocumentModel> Documents { get; } = new ObservableCollection<DocumentModel>();

        [ObservableProperty]
        private string searchQuery = string.Empty;

        [ObservableProperty]
        private Supplier? selectedSupplier;

        /// <summary>
        /// Each change makes Confirm and Preview re-check whether they can run.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        [NotifyCanExecuteChangedFor(nameof(PreviewCommand))]
        private DocumentModel? selectedDocument;

        public DocumentRFSearchViewModel(Supplier? supplier = null)
        {
            _documentService = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IDocumentService>();
            _entityEventStore = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IEntityEventStore>();
            _messageDialogManager = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IMessageDialogService>();
            _productTypeService = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IProductTypeService>();
            _uiThreadHelper = Shared.DI.Infrastructure.ServiceLocator.GetRequiredService<IUIThreadHelper>();

            DocumentsView = CollectionViewSource.GetDefaultView(Documents);
            // The sort names its property as a string, so it must match the DocumentModel property
            // name exactly.
            DocumentsView.SortDescriptions.Add(new SortDescription("CreatedAt", ListSortDirection.Descending));

            // Live sorting moves an item that is already listed when its CreatedAt changes. It
            // applies only when the view implements this interface.
            if (DocumentsView is ICollectionViewLiveShaping liveView)
            {
                liveView.IsLiveSorting = true;
                liveView.LiveSortingProperties.Add("CreatedAt");
            }

            // The generated setter runs OnSelectedSupplierChanged only when the value differs from
            // the current null, so a supplier passed in here starts a document reload.
            SelectedSupplier = supplier;

            // Not awaited; failures are shown by its own catch.
            InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            try
            {
                await RefreshDataAsync();
            }
            catch (Exception ex)
            {
                // Here this catches only product type failures, because RefreshDocuments handles
                // its own errors.
                _messageDialogManager.ShowError(ex.Message, "Erro ao carregar");
            }
        }

        private async Task RefreshDataAsync()
        {
            await RefreshProductTypes();
            await RefreshDocuments();
        }

        private async Task RefreshProductTypes()
        {
            _productTypes = await _productTypeService.GetAllAsync(null, false);
        }

        private async Task RefreshDocuments()
        {
            // SupplierId is null when no supplier is selected.
            var filter = new DocumentFilter
            {
                DocumentTypeId = DocumentType.RFId,
                SupplierId = SelectedSupplier?.Id,
                DocumentStatusIds = new List<Guid>
                {
                    DocumentStatus.ConfirmedId
                }
            };
            List<Document> documents;
            try
            {
                documents = await _documentService.GetAllAsync(null, filter, DocumentUtil.DocumentRFIncludes);
            }
            catch (Exception ex)
            {
                // A supplier change does not await the reload, so its failure is shown here.
                _messageDialogManager.ShowError(ex.Message, "Erro ao carregar");
                return;
            }
            // Documents is bound to the view, so it is rebuilt on the UI thread.
            _uiThreadHelper.RunOnUIThread(() =>
            {
                // The Id is saved before Clear because the rebuilt list holds new model instances.
                // For example, if document A was selected and A comes back in the reload, the new
                // model for A is selected; if A is gone, the selection becomes null.
                Guid? selectedDocumentId = SelectedDocument?.Id;

                Documents.Clear();
                foreach (var d in documents)
                {
                    Documents.Add(new DocumentModel(d));
                }
                SelectedDocument = selectedDocumentId is null ? null : Documents.FirstOrDefault(s => s.Id == selectedDocumentId);
            });
        }

        partial void OnSelectedSupplierChanged(Supplier? oldValue, Supplier? newValue)
        {
            // Not awaited; RefreshDocuments reports its own errors.
            RefreshDocuments();
        }

        [RelayCommand]
        public void SupplierSearch()
        {
            var filter = new SupplierFilter
            {
                Active = true,
                ProductTypeIds = _productTypes.Select(pt => pt.Id!.Value).ToList(),
            };
            var dialog = new Shared.Client.Wpf.TerminalDialogs.SupplierSearchDialog(filter);
            bool? dialogResult = dialog.ShowDialog();
            // Only the presence of a dialog result is checked, not whether it is true; a set
            // Result is what selects the supplier.
            if (!dialogResult.HasValue || dialog.Result is null)
            {
                return;
            }
            SelectedSupplier = dialog.Result;
        }

        [RelayCommand]
        public void SupplierClear()
        {
            SelectedSupplier = null;
        }

        [RelayCommand(CanExecute = nameof(CanPreview))]
        public void Preview()
        {
            if (SelectedDocument is null)
            {
                return;
            }
            // A null ShowDialog result counts as false, which leaves the search window open.
            bool dialogResult = new Shared.Client.Wpf.TerminalDialogs.DocumentRFPreviewDialog(SelectedDocument.Id!.Value).ShowDialog() ?? false;
            if (!dialogResult)
            {
                return;
            }
            RequestClose?.Invoke(true, SelectedDocument.GetEntity());
        }

        /// <summary>
        /// Same rule as CanConfirm: enabled exactly when a document is selected.
        /// </summary>
        private bool CanPreview()
        {
            if (SelectedDocument is null)
            {
                return false;
            }
            return true;
        }

        [RelayCommand]
        public void Cancel()
        {
            RequestClose?.Invoke(false, null);
        }

        [RelayCommand(CanExecute = nameof(CanConfirm))]
        public void Confirm()
        {
            if (SelectedDocument is null)
            {
                return;
            }
            RequestClose?.Invoke(true, SelectedDocument.GetEntity());
        }

        private bool CanConfirm()
        {
            if (SelectedDocument is null)
            {
                return false;
            }
            return true;
        }
    }
}
