namespace Shared.Data.Entities;
public class UOM : BaseDbEntity
{
    public UOMCategory? Category { get; set; }
}
