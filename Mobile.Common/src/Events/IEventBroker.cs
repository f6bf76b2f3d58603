/*
 * Publishes events and registers typed handlers; the parameterless Emit relies on the new()
 * constraint to build the event itself, and each Subscribe returns an IDisposable and takes an
 * optional error callback.
 */
using System;
using System.Threading.Tasks;

namespace Mobile.Common.Events
{
    public interface IEventBroker
    {
        void Emit<T>(T args) where T : IEvent;
        void Emit<T>() where T : IEvent, new();
        IDisposable Subscribe<T>(Action<T> onNext, Action<Exception> onError = null) where T : IEvent;
        IDisposable Subscribe<T>(Func<T, Task> onNext, Action<Exception> onError = null) where T : IEvent; // Support async event handlers
    }
}
