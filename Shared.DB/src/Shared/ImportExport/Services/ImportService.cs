/*
 * Reads the first worksheet back into entities of type T, matching its header names to
 * ExportService.Columns<T>. Each data row is converted, then either updates the stored row with
 * its Id or becomes a new entity. One SaveChangesAsync writes them all, and the tracker is then
 * cleared.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using System.Globalization;

namespace Shared.ImportExport.Services;

public class ImportResult
{
    public int CreatedCount { get; set; }
    public int UpdatedCount { get; set; }
}

/// <summary>
/// Reads a sheet laid out as <see cref="ExportService"/> writes it: a row whose Id exists updates that
/// row, any other row is created. All rows are saved together or none.
/// </summary>
public class ImportService
{
    private readonly AppDbContext _dbContext;

    public ImportService(AppDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<ImportResult> ImportFromXlsxAsync<T>(Stream stream) where T : BaseEntity, new()
    {
        using var workbook = new XLWorkbook(stream);
        var sheet = workbook.Worksheet(1);
        var columns = ExportService.Columns<T>(_dbContext);
        // An unknown header name stops the import. The c-th used header cell is read from column
        // c+1, so the headers must start at column A with no gaps.
        var header = sheet.Row(1).CellsUsed().Select(cell => columns.FirstOrDefault(p => p.Name == cell.GetString())
            ?? throw new InvalidDataException($"Coluna desconhecida: {cell.GetString()}")).ToList();
        var result = new ImportResult();
        foreach (var row in sheet.RowsUsed().Skip(1))
        {
            var values = header.Select((p, c) =>
            {
                // Conversion errors are rethrown with the row number and column name, before
                // anything is saved.
                try
                {
                    return Read(row.Cell(c + 1).Value, p.ClrType);
                }
                catch (Exception ex)
                {
                    throw new InvalidDataException($"Valor inválido na linha {row.RowNumber()}, coluna {p.Name}: {ex.Message}");
                }
            }).ToList();
            // With no Id header, FindIndex gives -1 and ElementAtOrDefault gives null, so every
            // row is created.
            var id = values.ElementAtOrDefault(header.FindIndex(p => p.IsPrimaryKey())) as Guid?;
            var entity = id == null ? null : await _dbContext.Set<T>().IgnoreQueryFilters().FirstOrDefaultAsync(e => EF.Property<Guid?>(e, "Id") == id);
            if (entity == null)
            {
                entity = new T();
                result.CreatedCount++;
            }
            else
                result.UpdatedCount++;
            // The Id is written too, so an Id that matched nothing becomes the new entity's key.
            for (var c = 0; c < header.Count; c++)
                header[c].PropertyInfo!.SetValue(entity, values[c]);
            if (_dbContext.Entry(entity).State == EntityState.Detached)
                _dbContext.Add(entity);
        }
        // AppDbContext raises the version of modified rows that implement IHasConcurrencyVersion
        // during this call.
        await _dbContext.SaveChangesAsync();
        _dbContext.ChangeTracker.Clear();
        return result;
    }

    /// <summary>
    /// Blank cells give "" for string and null otherwise, so a blank DateTime? stays null; types
    /// without their own branch parse the invariant text, so "3" becomes 3 for an int.
    /// </summary>
    private static object? Read(XLCellValue value, Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (value.IsBlank)
            return t == typeof(string) ? "" : null;
        if (t == typeof(DateTime))
            return value.GetDateTime();
        if (t == typeof(bool))
            return value.GetBoolean();
        var text = value.ToString(CultureInfo.InvariantCulture);
        return t == typeof(Guid) ? Guid.Parse(text) : t.IsEnum ? Enum.Parse(t, text) : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
    }
}
