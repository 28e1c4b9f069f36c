/*
 * Movement of a quantity of product, with a direction, date, lot, locations, batch, handling unit
 * and counterparty.
 */
using Data.Entities.Enums;
namespace Shared.Data.Entities;
public class StockMovement : BaseDbEntity
{
    public Guid? DocumentId { get; set; }
    /// <summary>
    /// The non-nullable Document, Product and Location stay optional in the model, and each pairs
    /// with the Id property named after it.
    /// </summary>
    public Document Document { get; set; }
    public Guid? ProductId { get; set; }
    public Product Product { get; set; }
    public DateTime Date { get; set; }
    public Lot? Lot { get; set; }
    public decimal Quantity { get; set; }
    public StockMovementDirection Direction { get; set; }
    public Guid? LocationId { get; set; }
    public Location Location { get; set; }
    public Location? CounterpartLocation { get; set; }
    public Location? FromLocation { get; set; }
    public Location? ToLocation { get; set; }
    public ProductionBatch? ProductionBatch { get; set; }
    public Guid? HandlingUnitId { get; set; }
    public HandlingUnit? HandlingUnit { get; set; }
    public Customer? Customer { get; set; }
    public Supplier? Supplier { get; set; }
}
