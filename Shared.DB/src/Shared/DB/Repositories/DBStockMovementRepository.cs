using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

/// <summary>
/// The stock ledger: the rows that documents write, and the stock levels summed from them.
/// </summary>
public class DBStockMovementRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<StockMovement>(dbContext, entityEventStore), IInventoryService
{
    private static readonly string[] Includes = ["Document", "Product.ProductType", "Lot.EggProductionSystem", "Location", "CounterpartLocation",
        "FromLocation", "ToLocation", "ProductionBatch", "HandlingUnit", "Customer", "Supplier"];

    protected sealed override Expression<Func<StockMovement, object>>[] SearchFields { get; init; } = [];

    /// <summary>
    /// Oldest first; within one document the row leaving a location comes before the row entering the other.
    /// </summary>
    public Task<List<StockMovement>> GetStockHistoryAsync(InventoryFilter filter)
        => Locked(() => Filter(filter).OrderBy(m => m.Date).ThenByDescending(m => m.Direction).ToListAsync());

    /// <summary>
    /// One level per location, product, lot and handling unit; levels that sum to zero are left out.
    /// Nothing is reserved, so all of a level is available.
    /// </summary>
    public Task<List<StockLevel>> GetStockLevelsAsync(InventoryFilter filter) => Locked(async () =>
        (await Filter(filter).ToListAsync())
            .GroupBy(m => (m.Location, m.Product, m.Lot, m.HandlingUnit))
            .Select(g => new StockLevel
            {
                Location = g.Key.Location, Product = g.Key.Product, Lot = g.Key.Lot, HandlingUnit = g.Key.HandlingUnit,
                Quantity = g.Sum(m => m.Quantity), Available = g.Sum(m => m.Quantity)
            })
            .Where(l => l.Quantity != 0).ToList());

    private IQueryable<StockMovement> Filter(InventoryFilter f)
    {
        var query = Query(null, Includes);
        if (!f.IncludeVirtual)
            query = query.Where(m => !m.Location.IsVirtual);
        if (f.DocumentId != null)
            query = query.Where(m => m.DocumentId == f.DocumentId);
        if (f.OutputLotId != null)
            query = query.Where(m => m.Lot!.Id == f.OutputLotId || _dbContext.Set<StockMovement>().Any(o =>
                o.DocumentId == m.DocumentId && o.Lot!.Id == f.OutputLotId && o.ProductionBatch!.Id == m.ProductionBatch!.Id));
        if (f.LotCode != null)
            query = query.Where(m => m.Lot!.Code == f.LotCode);
        if (f.ProductId != null)
            query = query.Where(m => m.ProductId == f.ProductId);
        if (f.LocationId != null)
            query = query.Where(m => m.LocationId == f.LocationId);
        if (f.HandlingUnitId != null)
            query = query.Where(m => m.HandlingUnitId == f.HandlingUnitId);
        if (f.ExcludedLocationIds != null)
            query = query.Where(m => !f.ExcludedLocationIds.Contains(m.LocationId!.Value));
        if (f.BuildingId != null)
            query = query.Where(m => m.Location.ParentId == f.BuildingId);
        if (f.MinLayingDate != null)
            query = query.Where(m => m.Lot!.LayDate >= f.MinLayingDate);
        if (f.EggProducerCode != null)
            query = query.Where(m => m.Lot!.EggProducerCode == f.EggProducerCode);
        return query;
    }
}
