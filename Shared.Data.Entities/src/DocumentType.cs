/*
 * Document type lookup with a short Code and an optional description.
 */
namespace Shared.Data.Entities;
public class DocumentType : BaseDbEntity
{
    /// <summary>
    /// These must equal AppDbContext.Id(1, n) for n from 1 to 4; the seed continues at Id(1, 5).
    /// </summary>
    public static readonly Guid OPId = new("00000000-0000-0000-0001-000000000001");
    public static readonly Guid LPId = new("00000000-0000-0000-0001-000000000002");
    public static readonly Guid EXId = new("00000000-0000-0000-0001-000000000003");
    public static readonly Guid RFId = new("00000000-0000-0000-0001-000000000004");
    public string Code { get; set; } = "";
    public string? Description { get; set; }
}
