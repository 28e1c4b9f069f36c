using Shared.Common.Common;

namespace Shared.Common.Interfaces;

/// <summary>
/// Represents a long-running task that supports progress reporting and optional cooperative cancellation.
/// </summary>
public interface IProgressTask
{
    /// <summary>
    /// Whether this task supports cooperative cancellation.
    /// </summary>
    bool SupportsCancellation { get; }

    /// <summary>
    /// Executes the long-running task.
    /// Reports progress via the provided <paramref name="progress"/> callback.
    /// Must observe <paramref name="cancellationToken"/> if <see cref="SupportsCancellation"/> is <c>true</c>.
    /// </summary>
    Task ExecuteAsync(IProgress<ProgressReport> progress, CancellationToken cancellationToken);
}
