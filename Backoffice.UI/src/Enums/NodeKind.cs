/*
 * Lists five kinds of node: RawMaterial, Wip, FinishedGood, Shipment and Rework.
 */
namespace Backoffice.UI.Enums;

public enum NodeKind
{
    RawMaterial,
    Wip,
    FinishedGood,
    Shipment,
    Rework
}
