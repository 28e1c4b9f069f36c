/*
 * Kinds of document line, numbered 0 to 2 in declaration order.
 */
namespace Shared.Data.Enums;
public enum DocumentLineType
{
    ProductionBatchProducerEgg,
    ProductionBatchOtherComponent,
    ProductionBatchFinishedProduct
}
