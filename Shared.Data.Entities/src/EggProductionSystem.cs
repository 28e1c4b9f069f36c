/*
 * Production system lookup, seeded with numeric codes 0 to 3 and their names.
 */
namespace Shared.Data.Entities;
public class EggProductionSystem : BaseDbEntity
{
    public string Name { get; set; } = "";
    public int Code { get; set; }
}
