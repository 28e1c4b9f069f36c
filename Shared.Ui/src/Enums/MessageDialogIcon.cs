namespace Shared.Ui.Enums;

/// <summary>
/// None is zero and matches the default icon in IMessageDialogService.Show.
/// </summary>
public enum MessageDialogIcon
{
    None,       // ingen ikon
    Information,// info-ikon
    Question,   // spørsmål
    Warning,    // advarsel
    Error,      // feil
    Success     // suksess
}
