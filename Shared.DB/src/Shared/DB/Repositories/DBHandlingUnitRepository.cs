/*
 * Serves handling units under IHandlingUnitService from the base repository and adds a lookup by
 * label code that runs inside Locked.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBHandlingUnitRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<HandlingUnit>(dbContext, entityEventStore), IHandlingUnitService
{
    protected sealed override Expression<Func<HandlingUnit, object>>[] SearchFields { get; init; } = [];

    /// <summary>
    /// Matches HandlingUnitIdentifier exactly, without the case folding the document barcode lookup
    /// uses; the result is null when no unit matches.
    /// </summary>
    public Task<HandlingUnit?> FindByLabelCodeAsync(string labelCode)
        => Locked(() => Query().FirstOrDefaultAsync(h => h.HandlingUnitIdentifier == labelCode));
}
