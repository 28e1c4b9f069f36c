namespace Shared.Util;

public static class EggGraderUtil
{
    /// <summary>
    /// The grader's locations and its equipment with their consumable products.
    /// </summary>
    public static readonly string[] EditIncludes =
    [
        "PackingCenterLocation",
        "VirtualLocation",
        "EggGraderEquipments.EggGraderEquipmentConsumables.Product",
    ];
}
