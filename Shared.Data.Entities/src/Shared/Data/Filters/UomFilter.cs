/*
 * Unit of measure filter type that declares no criteria.
 */
namespace Shared.Data.Filters;
public class UomFilter
{
}
