// Stand-in for Xamarin.Forms (not the real library): the hooks between the framework and the platform/host:
// the main thread (a single-threaded SynchronizationContext), platform values and pending alerts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    public static class PlatformServices
    {
        public static string RuntimePlatform { get; set; }
        public static Action<Uri> OpenUriAction { get; set; }
    }

    public sealed class MainThread : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly object gate = new object();
        readonly Thread thread = Thread.CurrentThread;
        int outstanding;

        MainThread()
        {
        }

        public static new MainThread Current { get; private set; }

        // Makes the calling thread the main thread
        public static MainThread Install()
        {
            MainThread main = new MainThread();
            SetSynchronizationContext(main);
            Current = main;
            return main;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// The base Send runs d on the calling thread. Here a call from another thread waits until
        /// the main thread has run d, then rethrows d's exception with its original stack.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// The base SynchronizationContext.CreateCopy returns a new plain context that posts to the
        /// thread pool. Returning this keeps every copy on this one queue.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        // Counted for async void methods by the C# builder
        public override void OperationStarted()
        {
            lock (gate)
            {
                outstanding++;
            }
        }

        public override void OperationCompleted()
        {
            lock (gate)
            {
                outstanding--;
                Monitor.PulseAll(gate);
            }
        }

        // Runs queued work until nothing is queued and every outstanding async void operation is one waiting
        // for an alert; false when the time-out passes first. An exception of the work goes to the caller.
        public bool RunUntilIdle(TimeSpan timeout)
        {
            if (Thread.CurrentThread != thread)
            {
                throw new InvalidOperationException("RunUntilIdle must be called on the main thread");
            }
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                (SendOrPostCallback callback, object state) item;
                lock (gate)
                {
                    while (queue.Count == 0)
                    {
                        if (outstanding <= AlertRequest.Count)
                        {
                            return true;
                        }
                        TimeSpan left = timeout - clock.Elapsed;
                        if (left <= TimeSpan.Zero)
                        {
                            return false;
                        }
                        Monitor.Wait(gate, left);
                    }
                    if (clock.Elapsed > timeout)
                    {
                        return false;
                    }
                    item = queue.Dequeue();
                }
                item.callback(item.state);
            }
        }
    }

    public sealed class AlertRequest
    {
        static readonly List<AlertRequest> pending = new List<AlertRequest>();
        readonly TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        AlertRequest()
        {
        }

        public Page Page { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Accept { get; private set; }
        public string Cancel { get; private set; }

        // Oldest first
        public static IReadOnlyList<AlertRequest> Pending
        {
            get
            {
                lock (pending)
                {
                    return pending.ToArray();
                }
            }
        }

        internal static int Count
        {
            get
            {
                lock (pending)
                {
                    return pending.Count;
                }
            }
        }

        internal static Task<bool> Add(Page page, string title, string message, string accept, string cancel)
        {
            AlertRequest request = new AlertRequest { Page = page, Title = title, Message = message, Accept = accept, Cancel = cancel };
            lock (pending)
            {
                pending.Add(request);
            }
            return request.answer.Task;
        }

        // The user's choice; the one-button form ignores the value
        public void Answer(bool accepted)
        {
            lock (pending)
            {
                if (!pending.Remove(this))
                {
                    throw new InvalidOperationException("This alert was answered already");
                }
            }
            answer.SetResult(Accept != null && accepted);
        }
    }
}
