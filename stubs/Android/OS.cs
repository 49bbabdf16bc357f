// Stand-in for Android.OS: the Bundle and the main thread's Looper (the phone runs Loop on the thread it makes the main thread).
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public ICollection<string> KeySet() => values.Keys;

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public sealed class Looper
    {
        readonly Queue<Action> queue = new Queue<Action>();
        Thread thread;
        bool running;
        int holds;

        Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>Nothing queued, nothing running and no animation ticking.</summary>
        public bool IsIdle
        {
            get
            {
                lock (queue)
                    return queue.Count == 0 && !running && holds == 0;
            }
        }

        public void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.Pulse(queue);
            }
        }

        internal void Hold(bool hold)
        {
            lock (queue)
                holds += hold ? 1 : -1;
        }

        /// <summary>Makes the calling thread the main thread and runs the queue until cancelled. An action that
        /// throws would end the app on Android; here it is written to PhoneScreen as "crash: ..." and the loop goes on.</summary>
        public void Loop(CancellationToken cancellationToken)
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            using (cancellationToken.Register(() => { lock (queue) Monitor.PulseAll(queue); }))
            {
                while (true)
                {
                    Action action;
                    lock (queue)
                    {
                        while (queue.Count == 0 && !cancellationToken.IsCancellationRequested)
                            Monitor.Wait(queue);
                        if (cancellationToken.IsCancellationRequested)
                            return;
                        action = queue.Dequeue();
                        running = true;
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        PhoneScreen.Write("crash: " + ex);
                    }
                    finally
                    {
                        lock (queue)
                            running = false;
                    }
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
