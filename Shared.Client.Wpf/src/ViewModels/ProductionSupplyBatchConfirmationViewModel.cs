/*
 * Holds one production run supply batch for a confirmation dialog and gets its services from the
 * service locator. The constructor starts InitializeAsync without awaiting it. InitializeAsync
 * checks that the batch is not confirmed, finds its egg production system, and loads the dirty and
 * cracked raw egg products with their units. Any failure shows an error and raises
 * RequestClose(false). Confirm sends the batch's cracked and dirty quantities to the production
 * run service. It raises RequestClose(true) on success and otherwise shows the chain of exception
 * messages. The host must subscribe to RequestClose to close the dialog.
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
using System.Text;

namespace Shared.Client.Wpf.ViewModels;

public partial class ProductionSupplyBatchConfirmationViewModel : ObservableObject
{
    private readonly IMessageDialogService _messageDialogManager;
    private readonly IProductionRunService _productionRunService;
    private readonly IProductService _productService;
    private readonly IUIThreadHelper _uiThreadHelper;

    /// <summary>
    /// Starts as an empty batch. The real batch is assigned only at the end of InitializeAsync, so
    /// bindings see it only after the products are loaded.
    /// </summary>
    [ObservableProperty] private ProductionRunSupplyBatch productionRunSupplyBatch = new();
    [ObservableProperty] private ProductModel dirtyProduct;
    [ObservableProperty] private UOM dirtyProductUom;
    [ObservableProperty] private ProductModel crackedProduct;
    [ObservableProperty] private UOM crackedProductUom;

    /// <summary>
    /// The argument is true only after a successful confirmation. Every cancel or failure path
    /// passes false.
    /// </summary>
    public event Action<bool> RequestClose;
    public ProductionSupplyBatchConfirmationViewModel(ProductionRunSupplyBatch productionRunSupplyBatch)
    {
        _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();
        _productionRunService = ServiceLocator.GetRequiredService<IProductionRunService>();
        _productService = ServiceLocator.GetRequiredService<IProductService>();
        _uiThreadHelper = ServiceLocator.GetRequiredService<IUIThreadHelper>();

        // The task is discarded and the constructor returns before initialization finishes.
        // Exceptions from initialization are caught inside InitializeAsync.
        _ = InitializeAsync(productionRunSupplyBatch);
    }

    private async Task InitializeAsync(ProductionRunSupplyBatch productionRunSupplyBatch)
    {
        try
        {
            // Yields first, so the dialog has subscribed to RequestClose before it is raised.
            await Task.Yield();

            if (productionRunSupplyBatch.IsConfirmed)
            {
                _messageDialogManager.ShowError("Este lote de fornecimento já foi confirmado e não pode ser editado.", "");
                RequestClose?.Invoke(false);
                return;
            }

            // Uses the production batch's system first and falls back to the supply's. If both are
            // null, the dialog closes.
            var eggProductionSystem = productionRunSupplyBatch.ProductionBatch?.EggProductionSystem ?? productionRunSupplyBatch.ProductionRunSupply?.EggProductionSystem;
            if (eggProductionSystem == null)
            {
                _messageDialogManager.ShowError("Erro interno: Não foi possivel obter o Modo de Produção", "");
                RequestClose?.Invoke(false);
                return;
            }

            // The system Id is asserted non-null. A null Id throws, and the catch below closes the
            // dialog.
            var rawEggProducts = await _productService.GetRawEggProductsWithDefectAsync(eggProductionSystem.Id!.Value, ProductUtil.MinimalIncludes);
            
            // Products without a defect are skipped. If several products share the code, the first
            // match wins.
            var dirtyProduct = rawEggProducts.FirstOrDefault(p => p.EggDefect != null && p.EggDefect.Code == "dirty");
            if (dirtyProduct is null)
            {
                _messageDialogManager.ShowError("Erro interno: Não foi possivel identificar o produto de Ovos Sujos", "");
                RequestClose?.Invoke(false);
                return;
            }

            var crackedProduct = rawEggProducts.FirstOrDefault(p => p.EggDefect != null && p.EggDefect.Code == "cracked");
            if (crackedProduct is null)
            {
                _messageDialogManager.ShowError("Erro interno: Não foi possivel identificar o produto de Ovos Fissurados", "");
                RequestClose?.Invoke(false);
                return;
            }

            DirtyProduct = new ProductModel(dirtyProduct);
            CrackedProduct = new ProductModel(crackedProduct);

            // Picks the entry in AvailableUoms whose Id matches the product's own UOM. It stays
            // null if no entry matches.
            DirtyProductUom = DirtyProduct.AvailableUoms.FirstOrDefault(pu => pu.Id == DirtyProduct.UOM.Id);
            CrackedProductUom = CrackedProduct.AvailableUoms.FirstOrDefault(pu => pu.Id == CrackedProduct.UOM.Id);

            await RefreshData();

            // Atribui ao final depois que RefreshData() é completado
            ProductionRunSupplyBatch = productionRunSupplyBatch;
        }
        catch (Exception ex)
        {
            _messageDialogManager.Show(ex.Message, "Erro interno ao iniciar: " + ex.Message);
            RequestClose?.Invoke(false);
        }
    }

    protected async Task RefreshData()
    {
        await Task.WhenAll();
    }

    protected async Task<bool> Validate()
    {
        // The result is always true, so Confirm never returns early here.
        return await Task.FromResult(true);
    }

    [RelayCommand]
    public void Cancel()
    {
        RequestClose?.Invoke(false);
    }

    [RelayCommand]
    public async Task Confirm()
    {
        if (!await Validate())
            return;

        try
        {
            // The run Id, production batch and batch Id are all asserted non-null. If any is
            // missing, the call throws and the catch below reports it instead of confirming.
            await _productionRunService.ConfirmSupplyBatchAsync(
                ProductionRunSupplyBatch.ProductionRunSupply.ProductionRunId!.Value,
                ProductionRunSupplyBatch.ProductionBatch!.Id!.Value,
                ProductionRunSupplyBatch.Id!.Value,
                ProductionRunSupplyBatch.CrackedQuantity,
                ProductionRunSupplyBatch.DirtyQuantity);

            // Raised only when the service call completes without throwing. On failure the dialog
            // stays open.
            RequestClose?.Invoke(true);
        }
        catch (Exception ex)
        {
            var sb = new StringBuilder();
            // Walks the InnerException chain and writes one message per line. For example, an
            // outer "update failed" that wraps a database error produces two lines.
            while (ex != null)
            {
                sb.AppendLine(ex.Message);
                ex = ex.InnerException;
            }
            _messageDialogManager.Show($"Erro: {sb.ToString()}", "Erro", MessageDialogButton.OK, MessageDialogIcon.Error);
        }
    }
}
