using Shared.Data.DbContexts;
using Shared.Data.Entities;

namespace BarnEntry;

/// <summary>
/// The terminal's own rows, written once into a new local database so that the screens can start:
/// the terminal with its series and locations, and its egg grader with packing centre and virtual location.
/// </summary>
public static class TerminalSeed
{
    public static void Ensure(AppDbContext db, Guid terminalId)
    {
        if (db.Terminals.Any(t => t.Id == terminalId))
            return;

        var building = new Location { Name = "Pavilhão" };
        db.Locations.Add(building);
        db.Terminals.Add(new Terminal
        {
            Id = terminalId,
            Series = new Series(),
            Location = new Location { Name = "Terminal", ParentId = building.Id },
            ComponentLocation = new Location { Name = "Componentes", ParentId = building.Id },
            FinishedProductLocation = new Location { Name = "Produto acabado", ParentId = building.Id },
            EggGrader = new EggGrader
            {
                PackingCenterLocation = new Location { Name = "Centro de embalagem", PackingCentreCode = "PT0000" },
                NumLanes = 8,
                LaneTrackGroups = [1, 1, 2, 2, 3, 3, 4, 4],
                VirtualLocation = new Location { Name = "Classificadora", IsVirtual = true, ParentId = building.Id }
            }
        });
        db.SaveChanges();
    }
}
