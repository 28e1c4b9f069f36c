/*
 * Plain result shape, not an entity: dirty and cracked egg quantities for one batch and one
 * producer.
 */
using Shared.Data.Entities;
namespace Data.Entities.Models;
public class ByproductQuantitiesByProducerModel
{
    public ProductionBatch ProductionBatch { get; set; }
    public EggProducer EggProducer { get; set; }
    public decimal DirtyQuantity { get; set; }
    public decimal CrackedQuantity { get; set; }
}
