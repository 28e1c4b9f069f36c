/*
 * Lists lots matching a required filter, with any number of include paths.
 */
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Interfaces;

public interface ILotService
{
    Task<List<Lot>> GetAllAsync(LotFilter filter, params string[] includes);
}
