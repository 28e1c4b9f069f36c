using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Shared.Data.Entities;

namespace Shared.Data.Configurations;

internal class StockMovementConfiguration : BaseEntityConfiguration<StockMovement>
{
    public override void Configure(EntityTypeBuilder<StockMovement> builder)
    {
        base.Configure(builder);
        // LocationId is the location whose stock changes; the other Location navigations get their own columns.
        builder.HasOne(m => m.Location).WithMany().HasForeignKey(m => m.LocationId);
    }
}
