/*
 * Lookup service for customers; it adds nothing to ILookupService.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface ICustomerService : ILookupService<Customer>;
