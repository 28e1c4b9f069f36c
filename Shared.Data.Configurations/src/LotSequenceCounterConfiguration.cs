/*
 * Adds a unique index to LotSequenceCounter on top of the shared base settings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Shared.Data.Entities;

namespace Shared.Data.Configurations;

internal class LotSequenceCounterConfiguration : BaseEntityConfiguration<LotSequenceCounter>
{
    public override void Configure(EntityTypeBuilder<LotSequenceCounter> builder)
    {
        base.Configure(builder);
        // Rows with IsDeleted set fall outside the index, so they never block a new counter for
        // the same series, centre and date.
        builder.HasIndex(x => new { x.SeriesId, x.PackingCenterLocationId, x.ProductionDate }).IsUnique().HasFilter("IsDeleted = 0");
    }
}
