/*
 * Links one piece of grader equipment to one product it consumes.
 */
namespace Shared.Data.Entities;
public class EggGraderEquipmentConsumable : BaseDbEntity
{
    public EggGraderEquipment EggGraderEquipment { get; set; }
    public Product Product { get; set; }
}
