/*
 * One document row serves every document kind, told apart by DocumentTypeId, which holds one of
 * the seeded DocumentType Ids such as LPId; DocumentStatusId likewise takes a seeded status Id.
 */
namespace Shared.Data.Entities;
public class Document : BaseDbEntity
{
    public string Barcode { get; set; } = "";
    public int Number { get; set; }
    public DateTime Date { get; set; }
    public Guid? DocumentTypeId { get; set; }
    public DocumentType? DocumentType { get; set; }
    public Guid? DocumentStatusId { get; set; }
    public DocumentStatus? DocumentStatus { get; set; }
    public Series? Series { get; set; }
    public Customer? Customer { get; set; }
    public Address? DeliveryCustomerAddress { get; set; }
    public string? CustomerDocumentReference { get; set; }
    public Guid? SupplierId { get; set; }
    public EggGrader? EggGrader { get; set; }
    public Location? OriginLocation { get; set; }
    public Location? DestinationLocation { get; set; }
    public Product? Product { get; set; }
    public BOM? BOM { get; set; }
    public ProductPackaging? ProductPackaging { get; set; }
    public decimal QuantityPlanned { get; set; }
    public decimal QuantityProduced { get; set; }
    /// <summary>
    /// Foreign key of the one-to-one set up in ProductionBatchConfiguration, pointing at the batch
    /// whose ProductionBatchDocument this is.
    /// </summary>
    public Guid? ProductionBatchId { get; set; }
    public List<DocumentLine> DocumentLines { get; set; } = [];
    public List<DocumentProductionBatch> DocumentProductionBatches { get; set; } = [];
}
