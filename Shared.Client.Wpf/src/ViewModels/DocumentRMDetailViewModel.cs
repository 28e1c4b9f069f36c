using Shared.Data.Entities;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// The detail of DocumentEXDetailViewModel for an RM document.
/// </summary>
public class DocumentRMDetailViewModel(Guid? documentId = null, Document? document = null) : DocumentEXDetailViewModel(documentId, document)
{
    protected override string DocumentTypeCode => "RM";
}
