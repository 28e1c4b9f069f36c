/*
 * Contract for asynchronously listing addresses, with optional includes; deleted ones are excluded
 * by default.
 */
using Shared.Data.Entities;
using System.Collections.Generic;

namespace Shared.Interfaces
{
    public interface IAddressService
    {
        Task<List<Address>> GetAllAsync(string[]? includes = null, bool includeDeleted = false);
    }
}
