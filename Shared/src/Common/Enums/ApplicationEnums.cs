/*
 * Two enumerations: one of application kinds, one of runtime environments.
 */
namespace Shared.Common.Enums;

public enum ApplicationType
{
    Backoffice,
    BarnEntry,
    PrintServer,
    Server
}

public enum RuntimeEnvironment
{
    Development,
    Production
}
