/*
 * Bill of materials: a fresh egg quantity plus its list of BOMLine rows.
 */
namespace Shared.Data.Entities;
public class BOM : BaseDbEntity
{
    public decimal FreshEggQuantity { get; set; }
    public List<BOMLine> Lines { get; set; } = [];
}
