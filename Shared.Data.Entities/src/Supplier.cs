/*
 * Supplier with a name and its laying houses.
 */
namespace Shared.Data.Entities;
public class Supplier : BaseDbEntity
{
    public string Name { get; set; } = "";
    public List<SupplierLayingHouse> SupplierLayingHouses { get; set; } = [];
}
