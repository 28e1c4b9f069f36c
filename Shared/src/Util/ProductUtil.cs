using Shared.Data.Entities;

namespace Shared.Util;

public static class ProductUtil
{
    public static readonly string[] MinimalIncludes = ["EggDefect", "UOM", "ProductUoms.UOM"];

    /// <summary>
    /// The codes of the product's egg sizes, joined with "/".
    /// </summary>
    public static string GetEggSizeCode(Product product) =>
        string.Join("/", product.ProductEggSizeMappings.Select(m => m.EggSize.Code));

    public static string GetEggSizeDescription(Product product) =>
        string.Join("/", product.ProductEggSizeMappings.Select(m => m.EggSize.Description));
}
