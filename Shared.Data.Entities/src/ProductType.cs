/*
 * Product type lookup, seeded with the codes rawegg and packagedegg.
 */
namespace Shared.Data.Entities;
public class ProductType : BaseDbEntity
{
    public string Code { get; set; } = "";
}
