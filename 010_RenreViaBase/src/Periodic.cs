/*
 * Throttles an action: RunAction invokes it only when more than the interval has passed since the
 * last completed run. The time is recorded after the action, so a throwing action runs again on
 * the next call.
 */
using System;

namespace RenreVia.Base
{
    public class Periodic
    {
        private readonly Action _action;
        private readonly TimeSpan _interval;
        private DateTime _lastTime = DateTime.MinValue;

        public Periodic(Action action, TimeSpan interval)
        {
            _action = action;
            _interval = interval;

        }

        public void RunAction()
        {
            if (DateTime.UtcNow - _lastTime > _interval)
            {
                _action.Invoke();
                _lastTime = DateTime.UtcNow;
            }
        }
    }
}
