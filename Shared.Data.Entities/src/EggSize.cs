/*
 * Egg size lookup with a code, an optional description and a minimum weight.
 */
namespace Shared.Data.Entities;
public class EggSize : BaseDbEntity
{
    public string Code { get; set; } = "";
    public string? Description { get; set; }
    public decimal MinWeight { get; set; }
}
