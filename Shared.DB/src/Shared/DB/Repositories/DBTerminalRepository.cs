/*
 * Offers terminals through ITerminalService with just the base repository's operations and no text
 * search fields.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBTerminalRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<Terminal>(dbContext, entityEventStore), ITerminalService
{
    protected sealed override Expression<Func<Terminal, object>>[] SearchFields { get; init; } = [];
}
