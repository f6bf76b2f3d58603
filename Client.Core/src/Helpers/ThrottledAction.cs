/*
 * Calls to the public Invoke delegate feed a Reactive Extensions Throttle, so callbackAction gets
 * only the latest value once delayTimeInMs pass with no newer call.
 */
using System;
using System.Reactive.Linq;

namespace Client.Core.Helpers
{
    public class ThrottledAction<T>
    {
        public Action<T> Invoke;

        public ThrottledAction(int delayTimeInMs, Action<T> callbackAction)
        {
            var throttledInvoke = Observable
                .FromEvent<T>(observableHandler => Invoke += observableHandler, observableHandler => Invoke -= observableHandler)
                .Throttle(TimeSpan.FromMilliseconds(delayTimeInMs));
            throttledInvoke.Subscribe(callbackAction);
        }
    }
}
