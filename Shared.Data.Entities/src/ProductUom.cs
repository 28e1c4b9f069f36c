/*
 * Unit of measure entry in a product's ProductUoms list.
 */
namespace Shared.Data.Entities;
public class ProductUom : BaseDbEntity
{
    public UOM? UOM { get; set; }
}
