/*
 * One line of a document, numbered by LineNumber, that can refer back to a line of another
 * document through the origin Id and line number fields.
 */
using Shared.Data.Enums;
namespace Shared.Data.Entities;
public class DocumentLine : BaseDbEntity
{
    public Guid? DocumentId { get; set; }
    public int LineNumber { get; set; }
    public decimal Quantity { get; set; }
    public decimal OrderedQuantity { get; set; }
    public Guid? OriginDocumentId { get; set; }
    public Guid? OriginDocumentLineId { get; set; }
    public int OriginDocumentLineNumber { get; set; }
    public DocumentLineType DocumentLineType { get; set; }
    public Product? Product { get; set; }
    public BOM? BOM { get; set; }
    public List<DocumentLineAllocation> DocumentLineAllocations { get; set; } = [];
}
