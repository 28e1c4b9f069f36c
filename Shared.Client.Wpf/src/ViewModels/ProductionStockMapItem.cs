/*
 * An immutable record of where stock sits: producer type, location, supplier, product, lot, lay
 * date, quantity and unit. Each property is set once, at creation.
 */
using Shared.Data.Entities;
using Shared.Data.Enums;

namespace Shared.Client.Wpf.ViewModels;

public class ProductionStockMapItem
{
    public required EggProducerTypeCode EggProducerTypeCode { get; init; }
    public required Location Location { get; init; }
    public required Supplier Supplier { get; init; }
    public required Product Product { get; init; }
    public required Lot Lot { get; init; }
    public required DateTime? LayDate { get; init; }
    public required decimal Quantity { get; init; }
    public required UOM UOM { get; init; }

    /// <summary>
    /// Uses the location's name first, then the supplier's name. If both are null, it returns an
    /// empty string.
    /// </summary>
    public string SupplierName => Location?.Name ?? Supplier?.Name ?? string.Empty;
}
