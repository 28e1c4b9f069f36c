/*
 * Contract for asynchronously listing activity statuses, with optional includes; deleted ones are
 * excluded by default.
 */
using Shared.Data.Entities;
using System.Collections.Generic;

namespace Shared.Interfaces
{
    public interface IActivityStatusService
    {
        Task<List<ActivityStatus>> GetAllAsync(string[]? includes = null, bool includeDeleted = false);
    }
}
