/*
 * Four action kinds numbered 0 to 3 by declaration order, so reordering members changes their
 * values.
 */
using Newtonsoft.Json;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public enum ActionType
    {
        WebView,
        DeepLink,
        WorkflowTrigger,
        HPMeausure
    }
}
