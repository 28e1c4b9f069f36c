namespace Shared.Interfaces;

/// <summary>
/// The next number of one lot sequence per series, packing centre and production date, drawn from
/// the central hub so that terminals never issue duplicates.
/// </summary>
public interface ILotSequenceCounterService
{
    Task<int> GetNextSequenceNumberAsync(Guid? seriesId, Guid? packingCenterLocationId, DateTime productionDate);
}
