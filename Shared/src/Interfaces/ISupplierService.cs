/*
 * Lists suppliers matching an optional filter, with optional include paths.
 */
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Interfaces;

public interface ISupplierService
{
    Task<List<Supplier>> GetAllAsync(SupplierFilter? filter, string[]? includes = null);
}
