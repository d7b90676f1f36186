/*
 * One-shot timer built on Task.Delay: after dueTime milliseconds the callback runs once with its
 * state on a pool thread. Dispose cancels the token, and a cancelled delay never reaches the
 * callback because the continuation runs only on completion.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SynoTix.Core.Services
{
    sealed class Timer : CancellationTokenSource, IDisposable
    {
        internal Timer(TimerCallback callback, object state, int dueTime, int period)
        {
            Task.Delay(dueTime, Token).ContinueWith(
                (t, s) =>
                {
                    var tuple = (Tuple<TimerCallback, object>)s;
                    tuple.Item1(tuple.Item2);
                },
                Tuple.Create(callback, state),
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default);
        }

        public new void Dispose()
        {
            Cancel();
        }
    }
}
