/*
 * Verifies that ShippingViewModel lists only the open shipment documents for the session's
 * terminal until ShowClosed is set, after which finished ones are listed too, and that nothing is
 * shown to the user.
 */
using Microsoft.Extensions.DependencyInjection;
using Shared.Client.Managers;
using Shared.Client.Wpf.ViewModels;
using Shared.Data.Entities;

namespace ViewModels.Tests;

public class ShippingTests
{
    [Fact]
    public async Task ShowClosed_ListsFinishedShipmentsToo()
    {
        using var db = ViewModelDb.Create();
        var terminal = new Terminal { Series = new(), Location = new() };
        Document Shipment(Guid statusId) => new() { DocumentTypeId = DocumentType.EXId, DocumentStatusId = statusId, Date = DateTime.Today };
        db.Seed(terminal, Shipment(DocumentStatus.OpenId), Shipment(DocumentStatus.FinishedId));
        var vm = ActivatorUtilities.CreateInstance<ShippingViewModel>(db.Get<IServiceProvider>(), new SessionManager(terminal.Id));
        // The finished shipment is left out at first, so the initial load settles at one document.
        await ViewModelDb.Until(() => vm.Documents.Count == 1);

        vm.ShowClosed = true;
        await ViewModelDb.Until(() => vm.Documents.Count == 2);

        Assert.Equal(2, vm.Documents.Count);
        Assert.Empty(db.Shown());
    }
}
