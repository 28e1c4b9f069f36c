/*
 * Document query criteria: type, supplier, a set of status Ids, Date and MaxDate.
 */
namespace Shared.Data.Filters;
public class DocumentFilter
{
    public Guid? DocumentTypeId { get; set; }
    public Guid? SupplierId { get; set; }
    public List<Guid>? DocumentStatusIds { get; set; }
    public DateTime? Date { get; set; }
    public DateTime? MaxDate { get; set; }
}
