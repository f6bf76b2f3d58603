/*
 * Enumerates four action kinds, numbered 0 to 3 in declaration order.
 */
namespace DrabeRia.Common.Contracts.Template.Enums
{
    public enum ActionType
    {
        WebView,
        DeepLink,
        WorkflowTrigger,
        HPMeasure
    }
}
