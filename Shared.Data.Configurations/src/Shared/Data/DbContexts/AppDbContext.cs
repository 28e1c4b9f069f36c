/*
 * Defines the EF Core model for the whole domain, seeds its lookup tables and raises concurrency
 * versions on every save. Each DbSet property just calls Set<T>() when it is read. Model building
 * first applies a shared BaseEntityConfiguration<T> to every discovered entity type and then the
 * assembly's specific configurations. Seeded Ids come from Id(group, row), one group per lookup
 * table, and must stay equal to the Guid constants declared on DocumentType, DocumentStatus and
 * LotType.
 */
using Data.Entities.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Shared.Data.Configurations;
using Shared.Data.Entities;

namespace Shared.Data.DbContexts;

public class AppDbContext(DbContextOptions<AppDbContext> options) : DbContext(options)
{
    public DbSet<Document> Documents => Set<Document>();
    public DbSet<DocumentLine> DocumentLines => Set<DocumentLine>();
    public DbSet<DocumentLineAllocation> DocumentLineAllocations => Set<DocumentLineAllocation>();
    public DbSet<DocumentProductionBatch> DocumentProductionBatches => Set<DocumentProductionBatch>();
    public DbSet<DocumentLease> DocumentLeases => Set<DocumentLease>();
    public DbSet<DocumentStatus> DocumentStatuses => Set<DocumentStatus>();
    public DbSet<DocumentType> DocumentTypes => Set<DocumentType>();
    public DbSet<StockMovement> StockMovements => Set<StockMovement>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<ProductType> ProductTypes => Set<ProductType>();
    public DbSet<ProductPackaging> ProductPackagings => Set<ProductPackaging>();
    public DbSet<BOM> BOMs => Set<BOM>();
    public DbSet<ProductEggSizeMapping> ProductEggSizeMappings => Set<ProductEggSizeMapping>();
    public DbSet<EggSize> EggSizes => Set<EggSize>();
    public DbSet<EggGrade> EggGrades => Set<EggGrade>();
    public DbSet<EggDefect> EggDefects => Set<EggDefect>();
    public DbSet<UOM> UOMs => Set<UOM>();
    public DbSet<UOMCategory> UOMCategories => Set<UOMCategory>();
    public DbSet<ProductUom> ProductUoms => Set<ProductUom>();
    public DbSet<Location> Locations => Set<Location>();
    public DbSet<Series> Series => Set<Series>();
    public DbSet<Terminal> Terminals => Set<Terminal>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Supplier> Suppliers => Set<Supplier>();
    public DbSet<SupplierLayingHouse> SupplierLayingHouses => Set<SupplierLayingHouse>();
    public DbSet<EggGrader> EggGraders => Set<EggGrader>();
    public DbSet<EggGraderEquipment> EggGraderEquipments => Set<EggGraderEquipment>();
    public DbSet<EggGraderEquipmentConsumable> EggGraderEquipmentConsumables => Set<EggGraderEquipmentConsumable>();
    public DbSet<EggGraderProduct> EggGraderProducts => Set<EggGraderProduct>();
    public DbSet<EggProductionSystem> EggProductionSystems => Set<EggProductionSystem>();
    public DbSet<ProductionRun> ProductionRuns => Set<ProductionRun>();
    public DbSet<ProductionRunProduct> ProductionRunProducts => Set<ProductionRunProduct>();
    public DbSet<ProductionRunSupply> ProductionRunSupplies => Set<ProductionRunSupply>();
    public DbSet<ProductionRunProductBatch> ProductionRunProductBatches => Set<ProductionRunProductBatch>();
    public DbSet<ProductionRunSupplyBatch> ProductionRunSupplyBatches => Set<ProductionRunSupplyBatch>();
    public DbSet<ProductionBatch> ProductionBatches => Set<ProductionBatch>();
    public DbSet<ProductionRunStatus> ProductionRunStatuses => Set<ProductionRunStatus>();
    public DbSet<ProductionRunSupplyStatus> ProductionRunSupplyStatuses => Set<ProductionRunSupplyStatus>();
    public DbSet<ProductionState> ProductionStates => Set<ProductionState>();
    public DbSet<HandlingUnit> HandlingUnits => Set<HandlingUnit>();
    public DbSet<Lot> Lots => Set<Lot>();
    public DbSet<LotType> LotTypes => Set<LotType>();
    public DbSet<TradeLot> TradeLots => Set<TradeLot>();
    public DbSet<ReportFile> ReportFiles => Set<ReportFile>();
    public DbSet<SsccSequenceCounter> SsccSequenceCounters => Set<SsccSequenceCounter>();
    public DbSet<LotSequenceCounter> LotSequenceCounters => Set<LotSequenceCounter>();

    // Rows are built step by step by the screens, so a non-nullable navigation does not make its relationship required.
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        => configurationBuilder.Conventions.Remove(typeof(NonNullableNavigationConvention));

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Iterates a copy of the type list, because applying configurations can change the model.
        // The dynamic cast lets the runtime pick ApplyConfiguration<T> for the closed generic
        // built for each CLR type.
        foreach (var type in modelBuilder.Model.GetEntityTypes().ToList())
            modelBuilder.ApplyConfiguration((dynamic)Activator.CreateInstance(typeof(BaseEntityConfiguration<>).MakeGenericType(type.ClrType))!);
        // Runs after the loop, so type-specific settings override the shared ones; those classes
        // also call base.Configure themselves.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(AppDbContext).Assembly);

        // The lookups the code finds by code or by well-known id.
        modelBuilder.Entity<DocumentType>().HasData(
            new DocumentType { Id = DocumentType.OPId, Code = "OP", Description = "Ordem de produção" },
            new DocumentType { Id = DocumentType.LPId, Code = "LP", Description = "Lote de produção" },
            new DocumentType { Id = DocumentType.EXId, Code = "EX", Description = "Expedição" },
            new DocumentType { Id = DocumentType.RFId, Code = "RF", Description = "Receção de fornecedor" },
            new DocumentType { Id = Id(1, 5), Code = "RM", Description = "Guia de remessa" },
            new DocumentType { Id = Id(1, 6), Code = "MS", Description = "Movimento de stock" },
            new DocumentType { Id = Id(1, 7), Code = "EC", Description = "Encomenda de cliente" });
        // Rows 1 to 4 carry OpenId, ClosedId, FinishedId and ConfirmedId.
        modelBuilder.Entity<DocumentStatus>().HasData(Rows(2, c => new DocumentStatus { Code = c }, "open", "closed", "finished", "confirmed", "in_progress"));
        // Seeds only the well-known row, whose constant already carries group 3 and row 1.
        modelBuilder.Entity<LotType>().HasData(new LotType { Id = LotType.FinishedProductId });
        // The order of the code list fixes each Id, so "finished" is Id(4, 4). HasData tracks
        // seeded rows by key, so new codes belong at the end.
        modelBuilder.Entity<ProductionRunStatus>().HasData(Rows(4, c => new ProductionRunStatus { Code = c }, "draft", "in_progress", "stopped", "finished"));
        modelBuilder.Entity<ProductionState>().HasData(Rows(5, c => new ProductionState { Code = c }, "draft", "inProgress", "paused", "stopped", "finished"));
        modelBuilder.Entity<ProductionRunSupplyStatus>().HasData(Rows(6, c => new ProductionRunSupplyStatus { Code = c }, "waiting", "active"));
        modelBuilder.Entity<ProductType>().HasData(Rows(7, c => new ProductType { Code = c }, "rawegg", "packagedegg"));
        modelBuilder.Entity<EggDefect>().HasData(Rows(8, c => new EggDefect { Code = c }, "dirty", "cracked"));
        // Code is the production-system digit that starts an egg producer code.
        modelBuilder.Entity<EggProductionSystem>().HasData(Rows(9, n => new EggProductionSystem { Code = int.Parse(n[..1]), Name = n[2..] },
            "0 Biológico", "1 Ar livre", "2 Solo", "3 Gaiola"));
    }

    /// <summary>
    /// DbContext forwards its parameterless and token-only overloads to these two, so every save
    /// path bumps versions first.
    /// </summary>
    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        BumpConcurrencyVersions();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        BumpConcurrencyVersions();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    /// <summary>
    /// Only entries in the Modified state are bumped, so version 3 is saved as 4; Added entries
    /// keep the value they were given and Deleted ones are left alone. Entries detects changes
    /// first under default settings, so edits to tracked entities already count as modified.
    /// </summary>
    private void BumpConcurrencyVersions()
    {
        foreach (var entry in ChangeTracker.Entries<IHasConcurrencyVersion>().Where(e => e.State == EntityState.Modified))
            entry.Entity.ConcurrencyVersion++;
    }

    /// <summary>
    /// Formats the group as the fourth block in four hex digits and the row as the last block in
    /// twelve, so Id(1, 5) is 00000000-0000-0000-0001-000000000005 and Id(2, 10) ends in
    /// 00000000000a.
    /// </summary>
    private static Guid Id(int group, int row) => new($"00000000-0000-0000-{group:x4}-{row:x12}");

    /// <summary>
    /// Numbers rows from 1 in the order the codes are given, after create has filled in the other
    /// members. For EggProductionSystem the lambda splits "2 Solo" into Code 2 and Name "Solo" at
    /// Id(9, 3), so each entry needs one leading digit and a space.
    /// </summary>
    private static T[] Rows<T>(int group, Func<string, T> create, params string[] codes) where T : BaseDbEntity
        => codes.Select((code, i) => { var row = create(code); row.Id = Id(group, i + 1); return row; }).ToArray();
}
