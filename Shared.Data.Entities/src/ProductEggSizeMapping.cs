/*
 * Maps to one egg size; Product lists these mappings.
 */
namespace Shared.Data.Entities;
public class ProductEggSizeMapping : BaseDbEntity
{
    public EggSize EggSize { get; set; }
}
