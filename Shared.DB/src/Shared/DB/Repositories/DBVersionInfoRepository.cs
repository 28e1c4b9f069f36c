/*
 * Binds VersionInfo entities to the shared base repository over AppDbContext and adds nothing
 * beyond the base behavior.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

internal class DBVersionInfoRepository : DBBaseEntityRepository<VersionInfo>, IVersionInfoRepository
{


    protected sealed override Expression<Func<VersionInfo, object>>[] SearchFields { get; init; }

    public DBVersionInfoRepository(AppDbContext dbContext) : base(dbContext)
    {
        // An empty array leaves no search expressions defined for VersionInfo.
        SearchFields = [];
    }
}
