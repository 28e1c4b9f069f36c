using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using System.Collections.ObjectModel;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// The packaged-egg products that can be planned for a production system (all systems when none is
/// given): those with a BOM and a packaging.
/// </summary>
public class ProductionPlanMapViewModel
{
    public EggProductionSystem? EggProductionSystem { get; }

    public ObservableCollection<Product> Products { get; } = [];

    public ProductionPlanMapViewModel(EggProductionSystem? eggProductionSystem)
    {
        EggProductionSystem = eggProductionSystem;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var productTypes = await ServiceLocator.GetRequiredService<IProductTypeService>().GetAllAsync();
        var filter = new ProductFilter
        {
            ProductTypeIds = [productTypes.First(pt => pt.Code == "packagedegg").Id!.Value],
            EggProductionSystemId = EggProductionSystem?.Id,
            HasBOM = true,
            HasProductPackaging = true
        };
        foreach (var product in await ServiceLocator.GetRequiredService<IProductService>().GetAllAsync(null, filter, ["EggGrade", "ProductPackagings"]))
            Products.Add(product);
    }
}
