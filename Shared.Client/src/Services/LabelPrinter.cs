namespace Shared.Client.Services;

/// <summary>
/// Stand-in for the label printer: writes each copy it is handed as a text file into the folder named in the settings.
/// </summary>
public class LabelPrinter(string folder)
{
    public Task PrintAsync(string printer, string label, int copy)
    {
        Directory.CreateDirectory(folder);
        var name = string.Join("_", printer.Split(Path.GetInvalidFileNameChars()));
        return File.WriteAllTextAsync(Path.Combine(folder, $"{name}_{DateTime.Now:yyyyMMddHHmmssfff}_{copy}.txt"), label);
    }
}
