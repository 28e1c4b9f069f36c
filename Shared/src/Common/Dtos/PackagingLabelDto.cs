/*
 * Carries label values and holds no logic. Non-nullable strings start initialized, while packing
 * centre, trade lot code and GTIN may be null. Dates left unset stay at DateTime.MinValue.
 */
namespace Shared.Common.Dtos;

/// <summary>
/// The data printed on a packaging label.
/// </summary>
public class PackagingLabelDto
{
    public string ProductName { get; set; } = "";
    public string? PackingCenterCode { get; set; }
    public string? PackingCenterName { get; set; }
    public string EggGradeCode { get; set; } = "";
    public string SizesCode { get; set; } = "";
    public string SizesDescription { get; set; } = "";
    public DateTime PackingDate { get; set; }
    public DateTime BestBeforeDate { get; set; }
    public string LotCode { get; set; } = "";
    public string? TradeLotCode { get; set; }
    public decimal Quantity { get; set; }
    public string? Gtin { get; set; }
}
