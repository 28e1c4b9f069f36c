/*
 * Writes the rows of a mapped entity type to xlsx bytes through the injected AppDbContext, or
 * writes no rows at all to give an import template. ImportService also reads its columns from
 * Columns<T>, so both sides share the same column names and the Id-first order.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using System.Globalization;

namespace Shared.ImportExport.Services;

/// <summary>
/// Writes the rows of an entity type to an xlsx sheet: a header row with its scalar columns, Id first.
/// </summary>
public class ExportService
{
    private readonly AppDbContext _dbContext;

    public ExportService(AppDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// The exports call this first so that Columns&lt;T&gt; never dereferences a type missing from
    /// the model.
    /// </summary>
    public bool CanExport<T>() where T : BaseEntity, new() => _dbContext.Model.FindEntityType(typeof(T)) != null;

    /// <summary>
    /// Null when there is nothing to export.
    /// </summary>
    public async Task<byte[]?> ExportAllToXlsxAsync<T>() where T : BaseEntity, new()
    {
        if (!CanExport<T>())
            return null;
        // Global query filters still apply here, unlike in the import, and AsNoTracking keeps the
        // rows out of the change tracker.
        var rows = await _dbContext.Set<T>().AsNoTracking().ToListAsync();
        return rows.Count == 0 ? null : ToXlsx(rows);
    }

    public Task<byte[]?> ExportTemplateToXlsxAsync<T>() where T : BaseEntity, new()
        => Task.FromResult(CanExport<T>() ? ToXlsx<T>([]) : null);

    public string GetDefaultExportFilename<T>() => $"{typeof(T).Name}_{DateTime.Today:yyyyMMdd}.xlsx";

    public string GetDefaultTemplateFilename<T>() => $"{typeof(T).Name}_template.xlsx";

    /// <summary>
    /// Keeps writable CLR properties of scalar type, judged by the underlying type when nullable,
    /// so shadow properties and List&lt;int&gt; members drop out; the stable OrderBy moves the key
    /// first and leaves the rest in model order.
    /// </summary>
    internal static IProperty[] Columns<T>(AppDbContext dbContext) => dbContext.Model.FindEntityType(typeof(T))!.GetProperties()
        .Where(p => p.PropertyInfo is { CanWrite: true } && (Nullable.GetUnderlyingType(p.ClrType) ?? p.ClrType) is var t
            && (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid)))
        .OrderBy(p => !p.IsPrimaryKey()).ToArray();

    private byte[] ToXlsx<T>(List<T> rows)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet(typeof(T).Name);
        var columns = Columns<T>(_dbContext);
        // Row 1 gets the column names and rows from 2 down get the values; an empty list leaves
        // only the header.
        for (var c = 0; c < columns.Length; c++)
        {
            sheet.Cell(1, c + 1).Value = columns[c].Name;
            for (var r = 0; r < rows.Count; r++)
                sheet.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(columns[c].PropertyInfo!.GetValue(rows[r]), CultureInfo.InvariantCulture);
        }
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }
}
