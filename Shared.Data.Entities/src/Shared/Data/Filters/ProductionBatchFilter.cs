/*
 * Production batch criteria holding one optional production date.
 */
namespace Shared.Data.Filters;
public class ProductionBatchFilter
{
    public DateTime? ProductionDate { get; set; }
}
