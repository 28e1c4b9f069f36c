/*
 * Checks the spreadsheet round trip. Rows exported from one in-memory database import into
 * another, as creations the first time and as updates on a repeat import. A template filled in by
 * hand imports its row. An unrecognised header column rejects the whole file, with the column
 * named in the error message.
 */
using ClosedXML.Excel;
using Shared.Data.Entities;
using Shared.ImportExport.Services;
using Shared.Interfaces;

namespace Shared.DB.Tests;

public class ImportExportTests : IDisposable
{
    private readonly TestDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task ExportedRows_ImportIntoAnotherDatabase_AsCreatedThenUpdated()
    {
        _db.Seed(new Location { Name = "Armazém", IsVirtual = true }, new Location { Name = "Linha 1" });
        var export = _db.Get<ExportService>();
        // With no trade lots seeded the export returns null, not an empty workbook.
        Assert.Null(await export.ExportAllToXlsxAsync<TradeLot>());
        var bytes = (await export.ExportAllToXlsxAsync<Location>())!;
        using var other = new TestDb();

        var first = await other.Get<ImportService>().ImportFromXlsxAsync<Location>(new MemoryStream(bytes));
        var second = await other.Get<ImportService>().ImportFromXlsxAsync<Location>(new MemoryStream(bytes));

        // The second import matches the rows the first one created, so it updates both instead of
        // adding duplicates.
        Assert.Equal((2, 0, 0, 2), (first.CreatedCount, first.UpdatedCount, second.CreatedCount, second.UpdatedCount));
        var imported = await other.Get<ILocationService>().GetAllAsync(null);
        // Sorted, so the check does not depend on the order the service returns rows in.
        Assert.Equal([("Armazém", true), ("Linha 1", false)], imported.Select(l => (l.Name, l.IsVirtual)).Order());
    }

    [Fact]
    public async Task Import_OfTemplateRows_CreatesThem_AndNamesAnUnknownColumn()
    {
        using var workbook = new XLWorkbook(new MemoryStream((await _db.Get<ExportService>().ExportTemplateToXlsxAsync<TradeLot>())!));
        var sheet = workbook.Worksheet(1);
        // Finds the Code column by its header text, not by its position.
        var codeColumn = sheet.Row(1).CellsUsed().Single(c => c.GetString() == "Code").Address.ColumnNumber;
        sheet.Cell(2, codeColumn).Value = "TL-1";
        var withRow = new MemoryStream();
        workbook.SaveAs(withRow);
        // Written only after the first stream is saved, so the second workbook differs from the
        // first just by this extra header in column 30.
        sheet.Cell(1, 30).Value = "Cor";
        var withUnknownColumn = new MemoryStream();
        workbook.SaveAs(withUnknownColumn);
        var import = _db.Get<ImportService>();

        Assert.Equal(1, (await import.ImportFromXlsxAsync<TradeLot>(new MemoryStream(withRow.ToArray()))).CreatedCount);
        // The import fails with InvalidDataException, and the message names the unknown header.
        Assert.Contains("Cor", (await Assert.ThrowsAsync<InvalidDataException>(() => import.ImportFromXlsxAsync<TradeLot>(new MemoryStream(withUnknownColumn.ToArray())))).Message);
        // Only the row from the first import exists, so the rejected file added nothing.
        Assert.Equal("TL-1", (await _db.Get<ITradeLotService>().GetPaginatedAsync(1, 10, "")).Items.Single().Code);
    }
}
