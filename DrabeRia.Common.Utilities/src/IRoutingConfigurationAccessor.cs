/*
 * Abstracts where the current RoutingConfiguration comes from.
 */
namespace DrabeRia.Common.Utilities
{
    public interface IRoutingConfigurationAccessor
    {
        RoutingConfiguration GetRoutingConfiguration();
    }
}
