/*
 * Deployment environments, implicitly numbered from Dev zero to Production three.
 */
namespace Client.Core.BusinessLayer;

public enum Environment
{
    Dev,
    Alpha,
    Beta,
    Production,
}
