/*
 * Entity holding only a name besides the BaseDbEntity members.
 */
namespace Shared.Data.Entities;
public class EggGraderProduct : BaseDbEntity
{
    public string Name { get; set; } = "";
}
