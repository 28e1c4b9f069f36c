using Shared.Data.Entities;

namespace Shared.Common.Models;

public class ProductModel(Product entity) : EntityModel<Product>(entity)
{
    public string Name => Entity.Name;

    /// <summary>
    /// The base unit.
    /// </summary>
    public UOM? UOM => Entity.UOM;

    /// <summary>
    /// The base unit and the units of the product's ProductUom rows.
    /// </summary>
    public IEnumerable<UOM> AvailableUoms =>
        new[] { Entity.UOM }.Concat(Entity.ProductUoms.Select(pu => pu.UOM)).OfType<UOM>().DistinctBy(u => u.Id);

    /// <summary>
    /// The smallest of the product's egg sizes.
    /// </summary>
    public EggSize? EggSize => Entity.ProductEggSizeMappings.Select(m => m.EggSize).MinBy(s => s?.MinWeight);

    public ProductType? ProductType => Entity.ProductType;
}
