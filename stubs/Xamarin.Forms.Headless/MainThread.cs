// Part of the Xamarin.Forms platform for this machine (what the Android head's renderer does):
// the app's main thread, a dedicated thread running queued work under its own SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Headless
{
    /// <summary>
    /// Runs queued actions one at a time on its own background thread, which it also makes the
    /// SynchronizationContext so awaits in that work resume there. Invoke waits and rethrows; other
    /// work's exceptions go to Error. WaitIdle depends on the loop pulsing whenever it goes idle.
    /// </summary>
    internal class MainThread : SynchronizationContext
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly Thread _thread;
        private bool _busy;

        public MainThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "Main thread" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public event Action<Exception> Error;

        public void Enqueue(Action work)
        {
            lock (_queue)
            {
                _queue.Enqueue(work);
                Monitor.PulseAll(_queue);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
                d(state);
            else
                Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Invoke(Action work)
        {
            if (IsCurrent)
            {
                work();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { work(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        // True once the queue is empty and no work is running.
        public bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (_queue)
            {
                while (_busy || _queue.Count > 0)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(_queue, left);
                }
            }
            return true;
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work;
                lock (_queue)
                {
                    _busy = false;
                    Monitor.PulseAll(_queue);
                    while (_queue.Count == 0)
                        Monitor.Wait(_queue);
                    work = _queue.Dequeue();
                    _busy = true;
                }
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Error?.Invoke(e);
                }
            }
        }
    }
}
