/*
 * Publishes events in-process through one Rx subject and also forwards each event to an event
 * adapter. Emit hands both deliveries to a thread-pool task and returns at once, so subscribers
 * never run on the caller's thread. Every subscriber receives every event and keeps only those of
 * its own type. Exceptions from handlers go to the supplied error callback or, if there is none,
 * to the log.
 */
using Microsoft.Extensions.Logging;
using Mobile.Common.Events;
using Mobile.Core.Adapters;
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Mobile.Core.Services
{
    public class EventBroker : IEventBroker
    {
        private readonly ILogger _logger;
        private readonly IEventAdapter _adapter;
        private readonly ISubject<IEvent> _subject = new Subject<IEvent>();

        public EventBroker(ILogger<EventBroker> logger, IEventAdapter adapter)
        {
            _logger = logger;
            _adapter = adapter;
        }

        public void Emit<T>(T args) where T : IEvent
        {
            if (null == args)
            {
                return;
            }

            Task.Run(() =>
            {
                // Local subscribers run first, synchronously inside OnNext, and the adapter is
                // called only after OnNext returns.
                _subject.OnNext(args);
                _adapter.Emit(args);
            });
        }

        public void Emit<T>() where T : IEvent, new()
        {
            var args = new T();
            this.Emit(args);
        }

        public IDisposable Subscribe<T>(Action<T> onNext, Action<Exception>? onError = null) where T : IEvent
        {
            return _subject.Subscribe(args =>
            {
                try
                {
                    if (args is T)
                    {
                        onNext((T)args);
                    }
                }
                catch (Exception e)
                {
                    if (onError != null)
                    {
                        onError(e);
                    }
                    else
                    {
                        _logger.LogError(e, "EventService - error running delegate");
                    }
                }
            });
        }

        public IDisposable Subscribe<T>(Func<T, Task> onNext, Action<Exception>? onError = null) where T : IEvent
        {
            // The async lambda becomes async void for the subject, so OnNext does not wait for
            // onNext to finish. Exceptions are caught inside and reach onError or the log.
            return _subject.Subscribe(async args =>
            {
                try
                {
                    if (args is T)
                    {
                        await onNext((T)args);
                    }
                }
                catch (Exception e)
                {
                    if (onError != null)
                    {
                        onError(e);
                    }
                    else
                    {
                        _logger.LogError(e, "EventService - error running delegate");
                    }
                }
            });
        }
    }
}
