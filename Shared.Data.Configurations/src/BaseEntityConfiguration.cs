using Data.Entities.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Shared.Data.Entities;

namespace Shared.Data.Configurations;

// AppDbContext applies it to every entity; soft-deleted rows are left out unless a query ignores the filter.
public class BaseEntityConfiguration<TEntity> : IEntityTypeConfiguration<TEntity> where TEntity : BaseDbEntity
{
    public virtual void Configure(EntityTypeBuilder<TEntity> builder)
    {
        builder.HasKey(e => e.Id);
        builder.HasQueryFilter(e => !e.IsDeleted);
        if (typeof(IHasConcurrencyVersion).IsAssignableFrom(typeof(TEntity)))
            builder.Property(nameof(IHasConcurrencyVersion.ConcurrencyVersion)).IsConcurrencyToken();
    }
}
