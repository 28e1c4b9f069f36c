/*
 * Loads the trace roots, then one root's trace tree to a given depth, cancellable and reporting
 * progress.
 */
namespace Backoffice.UI.ViewModels;

public interface ITraceabilityService
{
    Task<IReadOnlyList<TraceRoot>> GetRootsAsync(CancellationToken ct);

    Task<TraceNodeDto> GetTraceAsync(string rootId, TraceDirection direction, int maxDepth, IProgress<int>? progress, CancellationToken ct);
}
