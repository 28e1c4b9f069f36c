/*
 * Plain model of an egg producer: its code and type, plus an optional supplier and location and a
 * production system.
 */
using Shared.Data.Entities;
using Shared.Data.Enums;
namespace Data.Entities.Models;
public class EggProducer
{
    public string Code { get; set; } = "";
    public EggProducerTypeCode EggProducerTypeCode { get; set; }
    public Supplier? Supplier { get; set; }
    public Location? Location { get; set; }
    public EggProductionSystem EggProductionSystem { get; set; }
}
