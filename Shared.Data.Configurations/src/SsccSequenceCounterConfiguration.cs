/*
 * EF Core mapping for SSCC sequence counters that extends the base configuration, requires the
 * prefix and next number, and indexes counters by prefix.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.Configurations;
using Shared.Data.Entities;

namespace Shared.Data.Configurations;

internal class SsccSequenceCounterConfiguration : BaseEntityConfiguration<SsccSequenceCounter>
{
    public override void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<SsccSequenceCounter> builder)
    {
        base.Configure(builder);

        builder.Property(l => l.Gs1Prefix).IsRequired();
        builder.Property(l => l.NextNumber).IsRequired();

        builder.HasIndex(e => e.Gs1Prefix).IsUnique(false);

        // The filter leaves soft-deleted rows out of the uniqueness check, so a deleted counter
        // does not block a new one for the same prefix and extension digit.
        builder.HasIndex(x => new
        {
            x.Gs1Prefix,
            x.ExtensionDigit
        }).IsUnique().HasFilter("IsDeleted = 0");
    }
}
