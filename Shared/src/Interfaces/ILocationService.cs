/*
 * Locations by id, or all matching an optional filter with optional include paths.
 */
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Interfaces;

public interface ILocationService : IFindByIdService<Location>
{
    Task<List<Location>> GetAllAsync(LocationFilter? filter, string[]? includes = null);
}
