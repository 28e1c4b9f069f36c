namespace Data.Entities.Enums;
// Callers spell the incoming side In, Input and Increase: one value, three names.
public enum StockMovementDirection
{
    In,
    Output,
    Input = In,
    Increase = In
}
