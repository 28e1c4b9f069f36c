/*
 * Wraps a stored document and its lines for screens. The constructor builds line models from the
 * entity once, and each line builds its allocation models once. All three collections are copies
 * made at construction, so lines added to the entity later do not appear in them.
 * FinishedProductLines holds the same line model instances as DocumentLines rather than new ones.
 */
using System.Collections.ObjectModel;
using Shared.Data.Entities;
using Shared.Data.Enums;

namespace Shared.Common.Models;

public class DocumentModel : EntityModel<Document>
{
    public DocumentModel() : this(new Document()) { }

    public DocumentModel(Document entity) : base(entity)
    {
        DocumentLines = [.. entity.DocumentLines.Select(l => new DocumentLineModel(l))];
        // Filtered once here; later adds to or removals from DocumentLines do not reach this
        // collection.
        FinishedProductLines = [.. DocumentLines.Where(l => l.DocumentLineType == DocumentLineType.ProductionBatchFinishedProduct)];
    }

    public string? Barcode => Entity.Barcode;

    public DateTime CreatedAt => Entity.CreatedAt;

    public ObservableCollection<DocumentLineModel> DocumentLines { get; }

    public ObservableCollection<DocumentLineModel> FinishedProductLines { get; }

    /// <summary>
    /// A screen flag: another terminal holds an edit lock on the document.
    /// </summary>
    public bool IsLocked
    {
        get;
        set => SetProperty(ref field, value);
    }
}

public class DocumentLineModel(DocumentLine entity) : EntityModel<DocumentLine>(entity)
{
    /// <summary>
    /// Null when the line has no product; otherwise a new ProductModel for this line alone.
    /// </summary>
    public ProductModel? Product { get; } = entity.Product is { } product ? new(product) : null;

    public DocumentLineType DocumentLineType => Entity.DocumentLineType;

    public decimal Quantity => Entity.Quantity;

    public BOM? BOM => Entity.BOM;

    public ObservableCollection<DocumentLineAllocationModel> DocumentLineAllocations { get; } =
        [.. entity.DocumentLineAllocations.Select(a => new DocumentLineAllocationModel(a))];
}

public class DocumentLineAllocationModel(DocumentLineAllocation entity) : EntityModel<DocumentLineAllocation>(entity)
{
    public ProductModel? Product { get; } = entity.Product is { } product ? new(product) : null;

    public EggSize? EggSize => Entity.EggSize;

    public Lot? Lot => Entity.Lot;

    public decimal Quantity => Entity.Quantity;

    public ProductPackaging? ProductPackaging => Entity.ProductPackaging;
}
