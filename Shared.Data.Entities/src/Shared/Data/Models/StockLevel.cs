using Shared.Data.Entities;
namespace Shared.Data.Models;
// Read model: the stock of one product, lot and handling unit at one location, summed from StockMovement rows.
public class StockLevel
{
    public Product Product { get; set; }
    public Location Location { get; set; }
    public HandlingUnit? HandlingUnit { get; set; }
    public Lot? Lot { get; set; }
    public decimal Quantity { get; set; }
    public decimal Available { get; set; }
}
