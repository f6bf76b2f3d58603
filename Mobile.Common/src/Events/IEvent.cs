namespace Mobile.Common.Events
{
    /// <summary>
    /// Marker for messages that IEventBroker emits and delivers to subscribers.
    /// </summary>
    public interface IEvent
    {
    }
}
