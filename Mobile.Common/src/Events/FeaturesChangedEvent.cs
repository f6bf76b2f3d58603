/*
 * Carries no data; subscribers react to the event type alone.
 */
namespace Mobile.Common.Events
{
    public class FeaturesChangedEvent : IEvent
    {
    }
}
