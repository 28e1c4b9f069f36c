/*
 * Adds the one-to-one link between ProductionBatch and its document on top of the shared base
 * settings; WithOne() without arguments gives Document no navigation back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Shared.Data.Entities;

namespace Shared.Data.Configurations;

internal class ProductionBatchConfiguration : BaseEntityConfiguration<ProductionBatch>
{
    public override void Configure(EntityTypeBuilder<ProductionBatch> builder)
    {
        base.Configure(builder);
        // The batch's LP document points back at it through Document.ProductionBatchId.
        builder.HasOne(b => b.ProductionBatchDocument).WithOne().HasForeignKey<Document>(d => d.ProductionBatchId);
    }
}
