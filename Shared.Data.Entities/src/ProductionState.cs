/*
 * Production state lookup with five seeded codes, from draft to finished.
 */
namespace Shared.Data.Entities;
public class ProductionState : BaseDbEntity
{
    public string Code { get; set; } = "";
}
