/*
 * Equipment of an egg grader, in a numbered zone, with its consumable products.
 */
namespace Shared.Data.Entities;
public class EggGraderEquipment : BaseDbEntity
{
    public string Name { get; set; } = "";
    public int EggGraderZone { get; set; }
    public List<EggGraderEquipmentConsumable> EggGraderEquipmentConsumables { get; set; } = [];
}
