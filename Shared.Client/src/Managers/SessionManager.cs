namespace Shared.Client.Managers;

/// <summary>
/// The terminal this program runs as, read from the TerminalId setting; null when the setting is missing.
/// </summary>
public class SessionManager(Guid? terminalId)
{
    public Guid? TerminalId { get; } = terminalId;
}
