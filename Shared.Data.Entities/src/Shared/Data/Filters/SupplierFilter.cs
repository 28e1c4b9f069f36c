/*
 * Supplier criteria on laying houses, activity and product types.
 */
namespace Shared.Data.Filters;
public class SupplierFilter
{
    public bool? HasLayingHouses { get; set; }
    public bool? Active { get; set; }
    public List<Guid>? ProductTypeIds { get; set; }
}
