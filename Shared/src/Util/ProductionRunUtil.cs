/*
 * Holds one shared list of navigation paths for loading a production run with everything its
 * models read. These include product states for the active list and the batches that link models
 * wrap.
 */
namespace Shared.Util;

public static class ProductionRunUtil
{
    /// <summary>
    /// Everything ProductionRunModel and the run screens read; a dotted path also loads every
    /// step before its last.
    /// </summary>
    public static readonly string[] Includes =
    [
        "EggGrader.PackingCenterLocation",
        "EggGrader.VirtualLocation",
        "EggGrader.EggGraderEquipments.EggGraderEquipmentConsumables.Product",
        "ProductionRunStatus",
        "OriginLocation",
        "DestinationLocation",
        "PackingCenterLocation",
        "ProductionRunProducts.Product.ProductType",
        "ProductionRunProducts.Product.EggGrade",
        "ProductionRunProducts.Product.ProductEggSizeMappings.EggSize",
        "ProductionRunProducts.Product.BOMs.Lines.Product.ProductType",
        "ProductionRunProducts.Product.ProductPackagings.ProductPackagingLines.Product.ProductType",
        "ProductionRunProducts.BOM.Lines.Product.ProductType",
        "ProductionRunProducts.ProductPackaging.ProductPackagingLines.Product.ProductType",
        "ProductionRunProducts.NextProductPackaging.ProductPackagingLines.Product.ProductType",
        "ProductionRunProducts.ProductionState",
        "ProductionRunProducts.ProductionOrderDocument",
        "ProductionRunProducts.ProductionRunProductBatches.ProductionBatch",
        "ProductionRunSupplies.ProductionRunSupplyStatus",
        "ProductionRunSupplies.EggProductionSystem",
        "ProductionRunSupplies.Lot",
        "ProductionRunSupplies.ProductionRunSupplyBatches.ProductionBatch",
        "ProductionBatches.PackingCenterLocation",
        "ProductionBatches.EggProductionSystem",
        "ProductionBatches.ProductionBatchDocument",
    ];
}
