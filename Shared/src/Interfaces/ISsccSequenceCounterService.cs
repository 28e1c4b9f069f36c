using System.Threading.Tasks;

namespace Shared.Interfaces
{
    /// <summary>
    /// Interface for managing SSCC sequence counters and numbering.
    /// </summary>
    public interface ISsccSequenceCounterService
    {
        /// <summary>
        /// Gets the next SSCC sequence number for a specific company prefix and extension digit.
        /// </summary>
        /// <param name="gs1Prefix">GS1 Company Prefix</param>
        /// <param name="extensionDigit">Extension Digit (0-9)</param>
        /// <returns>Next sequence number in the SSCC sequence</returns>
        Task<long> GetNextSequenceNumberAsync(string gs1Prefix, int extensionDigit);
    }
}
