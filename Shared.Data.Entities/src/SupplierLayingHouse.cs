/*
 * Entity that records an egg producer code, which may be null.
 */
namespace Shared.Data.Entities;
public class SupplierLayingHouse : BaseDbEntity
{
    public string? EggProducerCode { get; set; }
}
