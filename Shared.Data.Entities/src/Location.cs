/*
 * Location with a virtual flag, a ParentId Guid and optional egg producer and packing centre
 * codes.
 */
namespace Shared.Data.Entities;
public class Location : BaseDbEntity
{
    public string Name { get; set; } = "";
    public bool IsVirtual { get; set; }
    public Guid? ParentId { get; set; }
    public string? EggProducerCode { get; set; }
    public string? PackingCentreCode { get; set; }
}
