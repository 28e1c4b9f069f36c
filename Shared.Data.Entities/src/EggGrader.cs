namespace Shared.Data.Entities;
public class EggGrader : BaseDbEntity
{
    public Location? PackingCenterLocation { get; set; }
    public Location? VirtualLocation { get; set; }
    public List<EggGraderEquipment> EggGraderEquipments { get; set; } = [];
    public int NumLanes { get; set; }
    // Track group of each lane: lane n is at index n - 1.
    public List<int> LaneTrackGroups { get; set; } = [];
}
