/*
 * Production batches by id, or listed by a required filter with optional include paths.
 */
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Interfaces;

public interface IProductionBatchService : IFindByIdService<ProductionBatch>
{
    Task<List<ProductionBatch>> GetAllAsync(ProductionBatchFilter filter, string[]? includes = null);
}
