// Device build of Xamarin.Essentials for the stand-in Android phone: its one UI thread. Every
// main-thread call, Essentials' and (through the host) Xamarin.Forms', is posted to this loop, and
// async code started on it comes back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Xamarin.Essentials posts to the platform's UI thread, but here the main thread is a
    /// background thread started on first use, which runs queued actions one at a time. An
    /// exception thrown by an action is printed as a crash line and the loop goes on, where it
    /// would end a real app.
    /// </summary>
    public static class MainThread
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static readonly Thread thread;

        static MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                queue.Add(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            return InvokeOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            return InvokeOnMainThreadAsync(() => Task.FromResult(func()));
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return InvokeOnMainThreadAsync<bool>(async () =>
            {
                await funcTask();
                return true;
            });
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (IsMainThread)
            {
                return funcTask();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            queue.Add(async () =>
            {
                try
                {
                    done.TrySetResult(await funcTask());
                }
                catch (Exception e)
                {
                    done.TrySetException(e);
                }
            });
            return done.Task;
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Platform.Show("[crash] " + e);
                }
            }
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Add(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                InvokeOnMainThreadAsync(() => d(state)).Wait();
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
