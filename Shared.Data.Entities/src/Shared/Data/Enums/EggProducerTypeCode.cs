/*
 * Kinds of egg producer, numbered 0 to 3 in declaration order.
 */
namespace Shared.Data.Enums;
public enum EggProducerTypeCode
{
    SupplierProducer,
    LocationProducer,
    Cage,
    FreeRange
}
