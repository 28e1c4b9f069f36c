namespace Shared.Common;

/// <summary>
/// One page of a list; CurrentPage is the page actually served.
/// </summary>
public record PaginatedResult<T>(int CurrentPage, int TotalPages, IReadOnlyList<T> Items);
