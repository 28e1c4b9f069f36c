using Shared.Data.Entities;
using Shared.Data.Models;
using Shared.Interfaces;

namespace Shared.Services;

public class StockMovementHelperService(IDocumentTypeService documentTypeService, IDocumentStatusService documentStatusService)
{
    /// <summary>
    /// Builds, without saving, a finished "MS" transfer of the stock level (its product, lot,
    /// handling unit and quantity, or the quantity given) from its location to the destination.
    /// Saving it moves the stock.
    /// </summary>
    public async Task<Document> CreateMSDocumentAsync(Series? series, StockLevel stockLevel, Location destinationLocation, decimal? quantity = null)
    {
        var documentType = (await documentTypeService.GetAllAsync()).First(t => t.Code == "MS");
        var documentStatus = (await documentStatusService.GetAllAsync()).First(s => s.Code == "finished");

        return new Document
        {
            Date = DateTime.Now,
            Series = series,
            DocumentType = documentType,
            DocumentStatus = documentStatus,
            OriginLocation = stockLevel.Location,
            DestinationLocation = destinationLocation,
            DocumentLines =
            [
                new DocumentLine
                {
                    LineNumber = 1,
                    Product = stockLevel.Product,
                    Quantity = quantity ?? stockLevel.Quantity,
                    DocumentLineAllocations =
                    [
                        new DocumentLineAllocation
                        {
                            Product = stockLevel.Product,
                            Lot = stockLevel.Lot,
                            HandlingUnit = stockLevel.HandlingUnit,
                            Quantity = quantity ?? stockLevel.Quantity,
                        }
                    ]
                }
            ]
        };
    }
}
