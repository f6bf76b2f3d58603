/*
 * Carries no data; publishing it through IEventBroker signals by its type alone.
 */
namespace Mobile.Common.Events
{
    public class ForceLogoutEvent : IEvent
    {
    }
}
