using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Interfaces;

public interface IProductService : IFindByIdService<Product>
{
    Task<List<Product>> GetAllAsync(string? searchQuery, ProductFilter? filter, string[]? includes);

    /// <summary>
    /// Raw-egg products of the production system that have an egg defect.
    /// </summary>
    Task<List<Product>> GetRawEggProductsWithDefectAsync(Guid eggProductionSystemId, string[]? includes = null);
}
