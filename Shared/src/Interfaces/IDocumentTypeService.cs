/*
 * Lookup service for document types, adding nothing to ILookupService.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface IDocumentTypeService : ILookupService<DocumentType>;
