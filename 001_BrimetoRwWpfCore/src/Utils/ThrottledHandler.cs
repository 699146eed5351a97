/*
 * Wraps an event handler so that bursts of events reach it less often. An event passes straight
 * through if the last forwarded one was at least the delay ago. Otherwise it waits one delay and
 * fires only if no newer event arrived in the meantime. The instance converts implicitly to
 * EventHandler<TArgs>, so it can be subscribed with +=.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.Rw.Wpf.Core.Utils
{
    public class ThrottledHandler<TArgs> where TArgs : EventArgs
    {
        private readonly EventHandler<TArgs> _throttlingHandler;
        private readonly EventHandler<TArgs> _targetEventHandler;
        private readonly long _delayInTicks;
        private long _lastTicks;
        private volatile int _callCount;

        public ThrottledHandler(EventHandler<TArgs> eventHandler)
            : this(eventHandler, TimeSpan.FromMilliseconds(100))
        {
        }

        public ThrottledHandler(EventHandler<TArgs> eventHandler, TimeSpan delay)
        {
            const long maxValue = TimeSpan.TicksPerSecond;

            // The delay must be above zero and at most one second; the default is 100 ms.
            if (delay.Ticks <= 0 || delay.Ticks > maxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(delay));
            }

            _throttlingHandler = HandleFastPacedEvent;
            _delayInTicks = delay.Ticks;
            _targetEventHandler = eventHandler ?? throw new ArgumentNullException(nameof(eventHandler));
        }

        public static implicit operator EventHandler<TArgs>(ThrottledHandler<TArgs> instance)
        {
            return instance._throttlingHandler;
        }

        private async void HandleFastPacedEvent(object sender, TArgs args)
        {
            // Increment *before* this test to ensure a unique _int result indentifying the pending event
            var thisPendingEventSentry = Interlocked.Increment(ref _callCount);

            var ticksNow = DateTime.UtcNow.Ticks;

            // Example with 100 ms: events arrive at 0, 30 and 60 ms. The first fires at once. The
            // second waits and is dropped because the third raised the counter. The third fires at
            // about 160 ms with its own arguments.
            if (ticksNow - Interlocked.Read(ref _lastTicks) >= _delayInTicks)
            {
                FireEvent(sender, args, ticksNow);
            }
            else
            {
                await Task.Delay(new TimeSpan(_delayInTicks));

                // Only the thread with the last sentry value actually fires the target event.
                if (thisPendingEventSentry == _callCount)
                {
                    FireEvent(sender, args, DateTime.UtcNow.Ticks);
                }
            }
        }

        private void FireEvent(object sender, TArgs args, long ticks)
        {
            Interlocked.Exchange(ref _lastTicks, ticks);
            _targetEventHandler(sender, args);
        }
    }
}
