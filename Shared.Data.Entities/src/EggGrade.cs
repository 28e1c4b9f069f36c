/*
 * Egg grade entity holding only a name; Product references it.
 */
namespace Shared.Data.Entities;
public class EggGrade : BaseDbEntity
{
    public string Name { get; set; } = "";
}
