using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Shared.Data.Entities;

namespace Shared.Data.Configurations;

internal class TerminalConfiguration : BaseEntityConfiguration<Terminal>
{
    public override void Configure(EntityTypeBuilder<Terminal> builder)
    {
        base.Configure(builder);
        // LocationId is the terminal's own location; ComponentLocation and FinishedProductLocation get their own columns.
        builder.HasOne(t => t.Location).WithMany().HasForeignKey(t => t.LocationId);
    }
}
