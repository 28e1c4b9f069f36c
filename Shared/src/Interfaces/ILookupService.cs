namespace Shared.Interfaces;

/// <summary>
/// A lookup list; soft-deleted rows appear only when includeDeleted is true.
/// </summary>
public interface ILookupService<T>
{
    Task<List<T>> GetAllAsync(string[]? includes = null, bool includeDeleted = false);
}
