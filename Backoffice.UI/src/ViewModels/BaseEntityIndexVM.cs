/*
 * Generic base view model for entity list screens that exports all rows or an empty template of
 * TEntity to Excel and imports rows from an .xlsx file. Services come from the service locator in
 * the constructor. Each export asks the export service for bytes, asks the user for a save path,
 * writes the file and confirms. Import reads the chosen file and reports the created and updated
 * counts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Shared.Data.Entities;
using Shared.DI.Infrastructure;
using Shared.ImportExport.Services;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using System.IO;

namespace Backoffice.UI.ViewModels;

public abstract partial class BaseEntityIndexVM<TEntity> : ObservableObject
    where TEntity : BaseEntity, new()
{

    private readonly ExportService _exportService;
    private readonly ImportService _importService;
    private readonly IMessageDialogService _messageDialogManager;

    public BaseEntityIndexVM()
    {
        _exportService = ServiceLocator.GetRequiredService<ExportService>();
        _importService = ServiceLocator.GetRequiredService<ImportService>();
        _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();

        // Computed once at construction and not re-evaluated afterwards.
        IsExportable = _exportService.CanExport<TEntity>();
    }

    [ObservableProperty]
    public partial bool IsExportable { get; set; }

    [RelayCommand]
    protected async Task ExportAll()
    {
        var bytes = await _exportService.ExportAllToXlsxAsync<TEntity>();

        // A null result means there is nothing to write, so the command ends before any dialog
        // opens.
        if (bytes == null)
            return;

        var saveDialog = new SaveFileDialog
        {
            Filter = "Ficheiros Excel|*.xlsx",
            FileName = _exportService.GetDefaultExportFilename<TEntity>(),
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
        };

        // ShowDialog returns bool?, and only an explicit false leaves the method, so a null result
        // still goes on to write the file.
        if (saveDialog.ShowDialog() is false)
            return;

        // WriteAllBytes replaces any existing file at that path.
        File.WriteAllBytes(saveDialog.FileName, bytes);

        _messageDialogManager.Show("Ficheiro exportado!");
    }

    [RelayCommand]
    protected async Task ExportTemplate()
    {
        var bytes = await _exportService.ExportTemplateToXlsxAsync<TEntity>();

        // Same null check as in ExportAll.
        if (bytes == null)
            return;

        var saveDialog = new SaveFileDialog
        {
            Filter = "Ficheiros Excel|*.xlsx",
            FileName = _exportService.GetDefaultTemplateFilename<TEntity>(),
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
        };

        if (saveDialog.ShowDialog() is false)
            return;

        File.WriteAllBytes(saveDialog.FileName, bytes);

        _messageDialogManager.Show("Ficheiro exportado!");
    }

    [RelayCommand]
    protected async Task Import()
    {
        var openDialog = new OpenFileDialog
        {
            Multiselect = false,
            Filter = "Ficheiros Excel|*.xlsx",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
        };

        if (openDialog.ShowDialog() is false)
            return;

        var fileName = openDialog.FileName;

        if (string.IsNullOrWhiteSpace(fileName))
            return;

        try
        {
            // The using declaration keeps the read-only stream open until the end of the try
            // block, which is after the awaited import has finished reading it.
            using var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            var results = await _importService.ImportFromXlsxAsync<TEntity>(fileStream);

            _messageDialogManager.Show($"Importação concluida, foram criados {results.CreatedCount} registos e atualizados {results.UpdatedCount} registos.",
                "Sucesso", icon: MessageDialogIcon.Success);
        }
        catch (Exception ex)
        {
            // Failures from opening the file and from the import both end up in this error dialog.
            _messageDialogManager.Show($"Ocorreu um erro: {ex.Message}", "Erro Interno", icon: MessageDialogIcon.Error);
        }
    }
}
