/*
 * Repository contract for version info; it declares no members.
 */
namespace Shared.DB.Interfaces;

public interface IVersionInfoRepository
{
}
