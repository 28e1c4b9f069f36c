/*
 * Customer entity holding a name, which defaults to an empty string.
 */
namespace Shared.Data.Entities;
public class Customer : BaseDbEntity
{
    public string Name { get; set; } = "";
}
