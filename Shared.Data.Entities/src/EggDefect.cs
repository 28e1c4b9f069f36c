/*
 * Egg defect lookup; AppDbContext seeds the codes dirty and cracked.
 */
namespace Shared.Data.Entities;
public class EggDefect : BaseDbEntity
{
    public string Code { get; set; } = "";
}
