using Shared.Data.Entities;
using Shared.Data.Models;

namespace Shared.Common.Models;

/// <summary>
/// One product the run needs (IsRequired) or that lies unneeded at the line, with its stock
/// there. One instance per product per calculation, shared by its lines.
/// </summary>
public class ProductionReplenishmentModel
{
    public bool IsRequired { get; set; }

    public Product Product { get; set; }

    public decimal Stock { get; set; }

    public List<ProductionReplenishmentLineModel> Lines { get; } = [];

    public override string ToString() => Product?.Name ?? "";
}

/// <summary>
/// One stock level of a replenishment; a placeholder row has no StockLevel.
/// </summary>
public class ProductionReplenishmentLineModel
{
    public ProductionReplenishmentModel Parent { get; set; }

    public StockLevel? StockLevel { get; set; }
}
