/*
 * Builds a fixed graph of seeded records (raw materials, WIP, finished goods, rework, shipments)
 * joined by input/output edges, and serves trace trees from it. The constructor seeds the records
 * and edges first, then derives the root list from the finished-good, shipment and rework records.
 * GetTraceAsync walks the graph depth-first from a root on a thread-pool task. It follows Outputs
 * for a forward trace and Inputs otherwise, stops at maxDepth, skips ids already expanded and
 * reports approximate progress.
 */
using Backoffice.UI.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Backoffice.UI.ViewModels;


/// <summary>
/// Simple in-memory data backing TRACE service.
/// Record you can query.
/// </summary>
public sealed class InMemoryTraceabilityService : ITraceabilityService
{
    /// <summary>
    /// Built once in the constructor; GetRootsAsync hands out this same list on every call.
    /// </summary>
    private readonly List<TraceRoot> _roots;
    /// <summary>
    /// Keyed by record id with case-insensitive comparison, so "rm1" finds "RM1"; each record also
    /// carries its edges in Inputs and Outputs.
    /// </summary>
    private readonly Dictionary<string, Rec> _recs = new(StringComparer.OrdinalIgnoreCase);

    public InMemoryTraceabilityService()
    {
        // Must run before the root query below, which reads _recs.
        Seed();

        // Roots are ordered by the enum value of Kind, then item code, then lot, and labelled like
        // "Shipment | FG-100 | SHIP-INV-70111".
        _roots = _recs.Values
            .Where(r => r.Kind is NodeKind.FinishedGood or NodeKind.Shipment or NodeKind.Rework)
            .OrderBy(r => r.Kind)
            .ThenBy(r => r.ItemCode)
            .ThenBy(r => r.LotOrSerial)
            .Select(r => new TraceRoot(r.Id, $"{r.Kind} | {r.ItemCode} | {r.LotOrSerial}"))
            .ToList();

    }

    /// <summary>
    /// The cancellation token is not consulted; the result is already complete.
    /// </summary>
    public Task<IReadOnlyList<TraceRoot>> GetRootsAsync(CancellationToken ct)
        => Task.FromResult<IReadOnlyList<TraceRoot>>(_roots);

    /// <summary>
    /// Runs the walk on a thread-pool task, so the ArgumentException for an unknown root surfaces
    /// only when the returned task is awaited.
    /// </summary>
    public Task<TraceNodeDto> GetTraceAsync(
        string rootId,
        TraceDirection direction,
        int maxDepth,
        IProgress<int>? progress,
        CancellationToken ct)
    {
        return Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();

            // Checked up front so an unknown root gives an ArgumentException, not the
            // InvalidOperationException thrown inside Expand.
            if (!_recs.TryGetValue(rootId, out _))
                throw new ArgumentException($"Unknown rootId '{rootId}'");

            // Depth-limited expansion
            Func<Rec, IReadOnlyList<string>> next = direction == TraceDirection.Forward
                ? r => r.Outputs
                : r => r.Inputs;

            // Shared by the whole walk, not per path, so a node reachable two ways appears only
            // under the first branch reaching it. Example: a backward trace from SHP2 visits FG1
            // first, whose branch expands WIP3. RW1 then reaches FG2, but FG2's only input WIP3 is
            // already visited, so FG2 shows no children.
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Counts every node expanded so far across the walk; it only drives progress.
            var totalTouched = 0;

            // Recursive depth-first expansion; the root is depth 0 and children are appended in
            // the order of their edge list.
            TraceNodeDto Expand(string id, int depth)
            {
                ct.ThrowIfCancellationRequested();

                // Seeded edges always name existing records, because Link indexes _recs for both
                // ends.
                if (!_recs.TryGetValue(id, out var rec))
                    throw new InvalidOperationException($"Missing rec '{id}'");
                visited.Add(id);

                totalTouched++;
                // Reports every third node at seven percent per node: 3 gives 21, 6 gives 42, 12
                // gives 84, and 15 would give 105, which is capped at 95.
                if (totalTouched % 3 == 0) // make it feel progressive
                    progress?.Report(Math.Min(95, totalTouched * 7));

                var children = new List<TraceNodeDto>();

                // A node at maxDepth is still returned, but without children; maxDepth 0 yields
                // only the root.
                if (depth < maxDepth)
                {
                    foreach (var childId in next(rec))
                    {
                        // Also stops cycles, since any id seen earlier is never expanded twice.
                        if (visited.Contains(childId))
                            continue;

                        children.Add(Expand(childId, depth + 1));
                    }
                }

                return new TraceNodeDto(
                    Id: rec.Id,
                    Kind: rec.Kind,
                    ItemCode: rec.ItemCode,
                    LotOrSerial: rec.LotOrSerial,
                    Qty: rec.Qty,
                    Uom: rec.Uom,
                    Location: rec.Location,
                    Timestamp: rec.Timestamp,
                    Partner: rec.Partner,
                    OrderNo: rec.OrderNo,
                    Step: rec.Step,
                    DocNo: rec.DocNo,
                    IsBlocked: rec.IsBlocked,
                    Children: children);
            }

            var tree = Expand(rootId, 0);

            // 100 is reported only after the whole tree is built.
            progress?.Report(100);
            return tree;

        }, ct);
    }

    /// <summary>
    /// Adds all records first, then the edges. Link indexes _recs for both ids, so an edge to an id
    /// not yet added would throw. Timestamps are hours before a fixed base time.
    /// </summary>
    private void Seed()
    {
        // Use a deterministic base time so UI trees are stable between runs.
        var t0 = new DateTime(2025, 10, 10, 8, 0, 0, DateTimeKind.Local);

        // Raw materials
        Add("RM1", NodeKind.RawMaterial, "RM-STEEL-1.5", "RMLOT-S-00421", 1200, "kg", "WH-RM-A1", t0.AddHours(-72),
            partner: "SteelCo", order: "PO-77810", step: "Receiving", doc: "GR-90011");
        Add("RM2", NodeKind.RawMaterial, "RM-RESIN-PP", "RMLOT-P-01877", 800, "kg", "WH-RM-B2", t0.AddHours(-70),
            partner: "PolyChem", order: "PO-77822", step: "Receiving", doc: "GR-90018");
        // The only record seeded as blocked.
        Add("RM3", NodeKind.RawMaterial, "RM-PAINT-BLK", "RMLOT-K-00033", 90, "L", "WH-CHEM-C1", t0.AddHours(-68),
            partner: "ColorWorks", order: "PO-77835", step: "Receiving", doc: "GR-90027",
            blocked: true);

        // WIP
        Add("WIP1", NodeKind.Wip, "WIP-ASSY-200", "WIPLOT-01001", 500, "ea", "LINE-02", t0.AddHours(-36),
            partner: "Plant-01", step: "Assembly", order: "MO-55001", doc: "TR-21001");
        Add("WIP2", NodeKind.Wip, "WIP-ASSY-200", "WIPLOT-01002", 450, "ea", "LINE-02", t0.AddHours(-30),
            partner: "Plant-01", step: "Assembly", order: "MO-55002", doc: "TR-21008");
        Add("WIP3", NodeKind.Wip, "WIP-COAT-310", "WIPLOT-02010", 900, "ea", "LINE-COAT", t0.AddHours(-28),
            partner: "Plant-01", step: "Coating", order: "MO-55110", doc: "TR-22002");

        // FG
        Add("FG1", NodeKind.FinishedGood, "FG-100", "FGLOT-000901", 420, "ea", "WH-FG-01", t0.AddHours(-18),
            partner: "Plant-01", step: "Pack", order: "MO-66001", doc: "PG-30011");
        Add("FG2", NodeKind.FinishedGood, "FG-100", "FGLOT-000902", 380, "ea", "WH-FG-01", t0.AddHours(-16),
            partner: "Plant-01", step: "Pack", order: "MO-66002", doc: "PG-30018");

        // Rework
        Add("RW1", NodeKind.Rework, "FG-100", "RWLOT-000902-R1", 24, "ea", "REWORK-01", t0.AddHours(-15),
            partner: "Plant-01", step: "Rework", order: "RW-88001", doc: "RW-50001");

        // Shipments
        Add("SHP1", NodeKind.Shipment, "FG-100", "SHIP-INV-70111", 200, "ea", "DOCK-3", t0.AddHours(-10),
            partner: "ACME Corp", step: "Ship", order: "SO-91001", doc: "BOL-77190");
        Add("SHP2", NodeKind.Shipment, "FG-100", "SHIP-INV-70144", 150, "ea", "DOCK-1", t0.AddHours(-8),
            partner: "Globex", step: "Ship", order: "SO-91022", doc: "BOL-77210");
        Add("SHP3", NodeKind.Shipment, "FG-100", "SHIP-INV-70188", 80, "ea", "DOCK-2", t0.AddHours(-6),
            partner: "Initech", step: "Ship", order: "SO-91038", doc: "BOL-77255");

        // Edges (Trace graph)
        Link("RM1", "WIP1");
        Link("RM2", "WIP1");
        Link("RM2", "WIP2");
        Link("RM3", "WIP3");
        Link("WIP1", "WIP3");
        Link("WIP2", "WIP3");

        // WIP3 fans out to both finished-good lots, so forward traces from upstream records reach
        // every shipment.
        Link("WIP3", "FG1");
        Link("WIP3", "FG2");

        // FG2 feeds a rework lot, which in turn feeds SHP2, so SHP2 has two inputs.
        Link("FG2", "RW1");

        Link("FG1", "SHP1");
        Link("FG1", "SHP2");
        Link("FG2", "SHP3");
        Link("RW1", "SHP2");

        // ---- local helpers ----
        Rec Add(string id, NodeKind kind, string item, string lot, decimal qty, string uom, string loc,
                DateTime ts, string partner, string order, string step, string doc,
                bool blocked = false)
        {
            var r = new Rec
            {
                Id = id,
                Kind = kind,
                ItemCode = item,
                LotOrSerial = lot,
                Qty = qty,
                Uom = uom,
                Location = loc,
                Timestamp = ts,
                Partner = partner,
                OrderNo = order,
                Step = step,
                DocNo = doc,
                IsBlocked = blocked
            };
            // The indexer replaces any record already stored under the same id rather than
            // throwing.
            _recs[id] = r;
            return r;
        }

        void Link(string fromId, string toId)
        {
            // Both directions are stored so forward and backward traces each read a ready list.
            // Edge lists keep Link call order, which becomes child order in the tree.
            _recs[fromId].Outputs.Add(toId);
            _recs[toId].Inputs.Add(fromId);
        }
    }

    /// <summary>
    /// Internal record holding the seeded fields plus adjacency lists of neighbour ids.
    /// </summary>
    private sealed class Rec
    {
        public required string Id { get; init; }
        public required NodeKind Kind { get; init; }
        public required string ItemCode { get; init; }
        public required string LotOrSerial { get; init; }
        public required decimal Qty { get; init; }
        public required string Uom { get; init; }
        public required string Location { get; init; }
        public required DateTime Timestamp { get; init; }
        public required string Partner { get; init; }
        public required string OrderNo { get; init; }
        public required string Step { get; init; }
        public required string DocNo { get; init; }
        public bool IsBlocked { get; set; }

        public List<string> Inputs { get; } = new();
        public List<string> Outputs { get; } = new();
    }

}
