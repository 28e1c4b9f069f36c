using System.Globalization;

namespace Shared.Util;

public static class TradeLotUtil
{
    /// <summary>
    /// The production date and the kind of production, e.g. 20250301-AL for free range (ar livre)
    /// and 20250301-GA otherwise (gaiola).
    /// </summary>
    public static string GenerateTradeLotCode(DateTime productionDate, bool isFreeRange) =>
        productionDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + (isFreeRange ? "-AL" : "-GA");
}
