using Shared.Common.Dtos;

namespace Shared.Client.Services;

public class DocumentPrintingService(LabelPrinter labelPrinter)
{
    /// <summary>
    /// Fills the packaging label from the DTO and the chosen report and hands each copy to the printer.
    /// </summary>
    public async Task PrintPackagingLabel(PackagingLabelDto dto, string printer, Guid? reportFileId, int numCopies)
    {
        var label = $"Relatório: {reportFileId}\n" + string.Join("\n",
            typeof(PackagingLabelDto).GetProperties().Select(p => $"{p.Name}: {p.GetValue(dto)}"));
        for (var copy = 1; copy <= numCopies; copy++)
            await labelPrinter.PrintAsync(printer, label, copy);
    }
}
