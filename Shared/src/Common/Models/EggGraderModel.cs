using Shared.Data.Entities;

namespace Shared.Common.Models;

public class EggGraderModel(EggGrader entity) : EntityModel<EggGrader>(entity)
{
    public int NumLanes => Entity.NumLanes;

    /// <summary>
    /// Track group to its lane numbers (lanes count from 1).
    /// </summary>
    public IReadOnlyDictionary<int, IReadOnlyList<int>> TrackGroupLaneMappings =>
        Entity.LaneTrackGroups.Select((group, i) => (group, lane: i + 1))
            .GroupBy(x => x.group)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<int>)[.. g.Select(x => x.lane)]);

    /// <summary>
    /// Lane number to its track group.
    /// </summary>
    public IReadOnlyDictionary<int, int> LaneGroupMappings =>
        Entity.LaneTrackGroups.Select((group, i) => (group, lane: i + 1)).ToDictionary(x => x.lane, x => x.group);
}
