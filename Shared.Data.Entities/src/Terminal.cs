/*
 * Links a terminal to optional series, location and egg grader by id and navigation; component and
 * finished product locations have navigation only.
 */
namespace Shared.Data.Entities;
public class Terminal : BaseDbEntity
{
    public Guid? SeriesId { get; set; }
    public Series? Series { get; set; }
    public Guid? LocationId { get; set; }
    public Location? Location { get; set; }
    public Location? ComponentLocation { get; set; }
    public Location? FinishedProductLocation { get; set; }
    public Guid? EggGraderId { get; set; }
    public EggGrader? EggGrader { get; set; }
}
