/*
 * Unit of measure with a non-null name and optional category.
 */
namespace Shared.Data.Entities;
public class UOM : BaseDbEntity
{
    public string Name { get; set; } = "";
    public UOMCategory? Category { get; set; }
}
