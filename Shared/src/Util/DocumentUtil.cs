namespace Shared.Util;

/// <summary>
/// EF include paths of the document screens; a dotted path also loads every step before its last.
/// </summary>
public static class DocumentUtil
{
    public static readonly string[] DocumentEXIncludes =
    [
        "DocumentLines.Product.ProductType",
        "DocumentLines.DocumentLineAllocations.ProductPackaging",
        "Customer",
        "DeliveryCustomerAddress",
        "DocumentStatus",
    ];

    public static readonly string[] DocumentLPIncludes =
    [
        "DocumentLines.Product.ProductEggSizeMappings.EggSize",
        "DocumentLines.BOM",
        "DocumentLines.DocumentLineAllocations.EggSize",
        "DocumentLines.DocumentLineAllocations.Lot",
        "DocumentLines.DocumentLineAllocations.ProductPackaging",
        "DocumentLines.DocumentLineAllocations.Product",
    ];

    public static readonly string[] DocumentRFIncludes =
    [
        "DocumentStatus",
        "DocumentLines.Product",
    ];
}
