/*
 * Product criteria by types and production system, and by whether a BOM or packaging exists.
 */
namespace Shared.Data.Filters;
public class ProductFilter
{
    public List<Guid>? ProductTypeIds { get; set; }
    public Guid? EggProductionSystemId { get; set; }
    public bool? HasBOM { get; set; }
    public bool? HasProductPackaging { get; set; }
}
