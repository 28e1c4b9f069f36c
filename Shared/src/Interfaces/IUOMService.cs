/*
 * Lists units of measure; filter, includes and includeDeleted all have defaults.
 */
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Interfaces;

public interface IUOMService
{
    Task<List<UOM>> GetAllAsync(UomFilter? filter = null, string[]? includes = null, bool includeDeleted = false);
}
