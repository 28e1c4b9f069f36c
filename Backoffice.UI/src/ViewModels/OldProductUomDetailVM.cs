/*
 * Backs a dialog that creates or edits one unit-of-measure entry for a product. The constructor
 * resolves services, groups the UOM list by category, then starts loading without awaiting it.
 * After the UOM list loads, or fails with an error dialog, it sets up the edit model: a fresh one,
 * or one built from the entry passed in. The model's IsChanged flag decides whether Save is
 * enabled. Save validates the built entity and raises RequestClose with true and that entity,
 * while Cancel raises it with false and null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Common;
using Shared.Common.Models;
using Shared.Common.Validators;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Wpf.GroupDescriptions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Backoffice.UI.ViewModels
{
    public partial class OldProductUomDetailVM : ObservableObject
    {
        public event Action<bool, ProductUom>? RequestClose;

        /// <summary>
        /// Looked up on each access, but Uoms is only cleared and refilled, so the grouping added
        /// in the constructor stays on the same view.
        /// </summary>
        public ICollectionView UomsView => CollectionViewSource.GetDefaultView(Uoms);

        // Services
        private readonly IMessageDialogService _messageDialogManager;
        private readonly IUIThreadHelper _uiThreadHelper;
        private readonly IUOMService _uomService;

        private readonly ProductUomValidator _productUomValidator = new();

        // Main entity
        private Product _product;

        // State
        [ObservableProperty]
        private ObservableCollection<UOM> uoms = new();

        /// <summary>
        /// Replacing the whole model re-evaluates Save here; edits inside the model reach Save
        /// through ProductUomModel_PropertyChanged.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private ProductUomModel productUomModel = new();


        public OldProductUomDetailVM(Product product, ProductUom? productUom = null)
        {
            // Services
            _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();
            _uiThreadHelper = ServiceLocator.GetRequiredService<IUIThreadHelper>();
            _uomService = ServiceLocator.GetRequiredService<IUOMService>();

            _product = product;
            UomsView.GroupDescriptions.Add(new EntityByIdGroupDescription<UOM, UOMCategory>(u => u.Category));

            // Not awaited, so the constructor returns before data is loaded. Load errors are
            // caught inside InitializeAsync.
            InitializeAsync(productUom);
        }

        private async Task InitializeAsync(ProductUom? productUom)
        {
            try
            {
                await RefreshDataAsync();
            }
            catch (Exception ex)
            {
                _messageDialogManager.ShowError(ex.Message, "Erro ao carregar");
            }

            // Runs even when loading failed, so the dialog still gets a model, with an empty UOM
            // list.
            if (productUom == null)
            {
                PrepareNewProductUom();
            }
            else
            {
                LoadProductUom(productUom);
            }
        }

        private async Task RefreshDataAsync()
        {
            Task[] tasks =
            [
                RefreshUOMs()
            ];
            await Task.WhenAll(tasks);
        }

        private async Task RefreshUOMs()
        {
            // Captured before the reload so the selection and the dirty flag survive the refill.
            bool isChanged = ProductUomModel.IsChanged;
            Guid? selectedUomId = ProductUomModel.UOM?.Id;

            var result = await _uomService.GetAllAsync(null, ["Category"]);

            _uiThreadHelper.RunOnUIThread(() =>
            {
                Uoms.Clear();
                foreach (var item in result)
                {
                    Uoms.Add(item);
                }
                UomsView.Refresh();
                // Matched by Id because the reload returns new instances. If the previous UOM is
                // no longer returned, the selection becomes null.
                ProductUomModel.UOM = selectedUomId == null ? null : Uoms.FirstOrDefault(u => u.Id == selectedUomId);
                // Restores the saved flag, so reassigning UOM above does not change whether Save
                // is enabled.
                ProductUomModel.IsChanged = isChanged;
            });
        }

        private void PrepareNewProductUom()
        {
            ProductUomModel = new ProductUomModel();
        }

        private void LoadProductUom(ProductUom productUom)
        {
            ProductUomModel = ProductUomModel.New(productUom);
        }

        /// <summary>
        /// Unhooks and disposes the replaced model so it can no longer raise SaveCommand updates.
        /// </summary>
        partial void OnProductUomModelChanged(ProductUomModel? oldValue, ProductUomModel newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= ProductUomModel_PropertyChanged;
                oldValue.Dispose();
            }
            if (newValue != null)
            {
                newValue.PropertyChanged += ProductUomModel_PropertyChanged;
            }
        }

        private void ProductUomModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProductUomModel.IsChanged))
            {
                SaveCommand.NotifyCanExecuteChanged();
            }
        }


        /// <summary>
        /// Shows the validator's reason and returns false on the first failure; returns true
        /// otherwise.
        /// </summary>
        protected bool Validate(ProductUom productUom)
        {
            var validationResult = _productUomValidator.Validate(productUom);
            if (!validationResult.IsValid)
            {
                _messageDialogManager.Show(validationResult.Reason, "Erro Validação", MessageDialogButton.Ok, MessageDialogIcon.Error);
                return false;
            }
            return true;
        }

        [RelayCommand(CanExecute = nameof(CanSave))]
        private void Save()
        {
            ProductUom productUom = ProductUomModel.GetEntity();

            if (!Validate(productUom)) return;

            // The dialog is only asked to close after validation passes, and listeners get the
            // built entity.
            RequestClose?.Invoke(true, productUom);
        }

        private bool CanSave()
        {
            return ProductUomModel.IsChanged;
        }

        [RelayCommand]
        private void Cancel()
        {
            // The entity is null here, so listeners must check the flag before using it.
            RequestClose?.Invoke(false, null!);
        }
    }
}
