/*
 * Holds one product's stock record: LPN code, batch, lot, dates and quantity, all set only at
 * initialization.
 */
namespace Shared.Data.Models;

public class ProductStockInfo
{
    public string LPNCode { get; init; } = string.Empty;
    public Guid ProductId { get; init; }
    public string BatchNumber { get; init; } = string.Empty;
    public string LotNumber { get; init; } = string.Empty;
    /// <summary>
    /// Both dates are nullable, so an unset date stays null.
    /// </summary>
    public DateTime? ProductionDate { get; init; }
    public int ExpirationDays { get; init; } = 0;
    public DateTime? BestBeforeDate { get; init; }
    public double Stock { get; init; } = 0;
    public ProductStockInfo() { }
}
