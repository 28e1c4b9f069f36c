/*
 * Stores a database row pairing an extension digit and prefix with a long counter and a
 * concurrency version.
 */
using Data.Entities.Interfaces;
namespace Shared.Data.Entities;
public class SsccSequenceCounter : BaseDbEntity, IHasConcurrencyVersion
{
    public int ExtensionDigit { get; set; }
    public string Gs1Prefix { get; set; } = string.Empty;
    public long NextNumber { get; set; }
    public int ConcurrencyVersion { get; set; }
}
