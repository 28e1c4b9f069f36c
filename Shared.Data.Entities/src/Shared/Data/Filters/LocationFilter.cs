/*
 * Location criteria with one optional flag on egg production.
 */
namespace Shared.Data.Filters;
public class LocationFilter
{
    public bool? ProducesEggs { get; set; }
}
