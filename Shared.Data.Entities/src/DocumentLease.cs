/*
 * Entity that links to a document only through its DocumentId Guid.
 */
namespace Shared.Data.Entities;
public class DocumentLease : BaseDbEntity
{
    public Guid? DocumentId { get; set; }
}
