using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.Interfaces;

namespace Shared.Common.Services;

/// <summary>
/// What a run needs at its line (the products of its active products' BOM and packaging lines)
/// against the stock lying at the run's origin.
/// </summary>
public class ProductionReplenishmentService(IInventoryService inventoryService)
{
    /// <summary>
    /// One entry per needed product (IsRequired), then one per other product with stock at the
    /// line; each has a line per stock level.
    /// </summary>
    public async Task<List<ProductionReplenishmentModel>> CalculateReplenishmentsAsync(ProductionRunModel productionRun)
    {
        var levels = await GetStockAtOriginAsync(productionRun);
        var needed = productionRun.ActiveProductionRunProducts
            .SelectMany(p => GetComponents(p, p.ProductPackaging, p.NextProductPackaging))
            .DistinctBy(p => p.Id)
            .ToList();

        List<ProductionReplenishmentModel> replenishments = [.. needed.Select(p => Create(p, true, levels.Where(l => l.Product.Id == p.Id)))];
        replenishments.AddRange(levels
            .Where(l => needed.All(p => p.Id != l.Product.Id))
            .GroupBy(l => l.Product.Id)
            .Select(g => Create(g.First().Product, false, g)));
        return replenishments;
    }

    /// <summary>
    /// Whether every component of the product, with its current or its queued packaging, has
    /// stock at the origin. A null id stands for the run's one product not saved yet.
    /// </summary>
    public async Task<bool> HasNecessaryReplenishmentsAsync(ProductionRunModel productionRun, Guid? productionRunProductId, bool forNextPackaging)
    {
        var product = productionRun.ProductionRunProducts.FirstOrDefault(p => p.Id == productionRunProductId);
        if (product is null)
            return false;

        var levels = await GetStockAtOriginAsync(productionRun);
        return GetComponents(product, forNextPackaging ? product.NextProductPackaging : product.ProductPackaging)
            .All(c => levels.Where(l => l.Product.Id == c.Id).Sum(l => l.Quantity) > 0);
    }

    private async Task<List<StockLevel>> GetStockAtOriginAsync(ProductionRunModel productionRun) =>
        productionRun.OriginLocationId is { } originId
            ? await inventoryService.GetStockLevelsAsync(new InventoryFilter { LocationId = originId })
            : [];

    private static IEnumerable<Product> GetComponents(ProductionRunProductModel product, params ProductPackaging?[] packagings) =>
        (product.BOM?.Lines.Select(l => l.Product) ?? [])
            .Concat(packagings.SelectMany(p => p?.ProductPackagingLines.Select(l => l.Product) ?? []))
            .OfType<Product>();

    private static ProductionReplenishmentModel Create(Product product, bool isRequired, IEnumerable<StockLevel> levels)
    {
        var replenishment = new ProductionReplenishmentModel { Product = product, IsRequired = isRequired };
        foreach (var level in levels)
        {
            replenishment.Stock += level.Quantity;
            replenishment.Lines.Add(new ProductionReplenishmentLineModel { Parent = replenishment, StockLevel = level });
        }
        return replenishment;
    }
}
