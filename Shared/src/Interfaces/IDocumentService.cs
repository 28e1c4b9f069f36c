using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Interfaces;

public interface IDocumentService : IFindByIdService<Document>
{
    Task<List<Document>> GetAllAsync(string? searchQuery, DocumentFilter? filter, string[]? includes);

    Task<int> GetCountAsync(DocumentFilter filter);

    /// <summary>
    /// The barcode is shaped TYPE.n; the prefix matches in any case.
    /// </summary>
    Task<Document?> FindByBarcodeAsync(string barcode);

    /// <summary>
    /// Stores the document with its lines; a new one gets its number and barcode, and a type that
    /// moves stock writes its stock movements.
    /// </summary>
    Task<Document> SaveDocumentAsync(Document document);

    Task SetDocumentStatusAsync(Guid documentId, string statusCode);
}
