/*
 * Product entity with its identity, classification and unit of measure, plus its BOMs, packagings,
 * egg size mappings and units.
 */
namespace Shared.Data.Entities;
public class Product : BaseDbEntity
{
    public string Name { get; set; } = "";
    public string? GTIN { get; set; }
    public Guid? ProductTypeId { get; set; }
    /// <summary>
    /// Non-nullable navigations here stay optional in the model because AppDbContext removes
    /// NonNullableNavigationConvention.
    /// </summary>
    public ProductType ProductType { get; set; }
    public Guid? EggProductionSystemId { get; set; }
    public EggProductionSystem? EggProductionSystem { get; set; }
    public EggGrade EggGrade { get; set; }
    public EggDefect? EggDefect { get; set; }
    public UOM? UOM { get; set; }
    public List<BOM> BOMs { get; set; } = [];
    public List<ProductPackaging> ProductPackagings { get; set; } = [];
    public List<ProductEggSizeMapping> ProductEggSizeMappings { get; set; } = [];
    public List<ProductUom> ProductUoms { get; set; } = [];
}
