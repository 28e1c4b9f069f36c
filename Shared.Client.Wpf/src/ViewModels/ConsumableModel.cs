/*
 * Pairs a product with equipment and zone, and derives a fill level from stock against quantity.
 */
using Shared.Data.Entities;

namespace Shared.Client.Wpf.ViewModels;

public class ConsumableModel
{
    public required EggGraderEquipment EggGraderEquipment { get; set; }
    public required Product Product { get; set; }
    public required int Zone { get; set; }
    public required decimal Quantity { get; set; }
    public required decimal Stock { get; set; }
    /// <summary>
    /// Zero or negative quantity yields 0, avoiding division by zero; stock 25 of quantity 50 gives
    /// 50.
    /// </summary>
    public decimal LevelPercent => Quantity <= 0 ? 0 : (Stock / Quantity) * 100;
}
