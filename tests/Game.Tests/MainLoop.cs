using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Assets.Core.Model;

namespace Game.Tests
{
    /// <summary>
    /// The program's main thread in tests: one thread, registered with AppModel.MainThread as
    /// AppView.Awake does (once a process), that runs what a test hands it and otherwise dispatches
    /// the main-thread event queues as AppView.Update does each frame (commands answer through them).
    /// xunit runs tests on pool threads.
    /// </summary>
    public static class MainLoop
    {
        private static readonly BlockingCollection<Action> Work = Start();

        /// <summary>
        /// The main thread's managed id; reading it makes sure the main thread is registered.
        /// </summary>
        public static int Id { get; private set; }

        /// <summary>
        /// The thread takes the queue as a local and touches nothing of this type's statics but Id:
        /// it must not wait for this type's initialization, which waits for it.
        /// </summary>
        private static BlockingCollection<Action> Start()
        {
            var work = new BlockingCollection<Action>();
            var registered = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try { AppModel.MainThread.InitOnMainThread(); }
                finally { registered.Set(); }
                while (true)
                {
                    Action action;
                    if (work.TryTake(out action, 5))
                        action();
                    AppModel.MainThread.TryDispatchEventQueuesOnMainThread();
                }
            }) { IsBackground = true, Name = "Main" };
            thread.Start();
            registered.Wait();
            Id = thread.ManagedThreadId;
            return work;
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is thrown here.
        /// </summary>
        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// Starts on the main thread and waits (10 s at most) until finished is set, as a
        /// command's finished handler does.
        /// </summary>
        public static void RunUntil(Action<ManualResetEventSlim> start)
        {
            var finished = new ManualResetEventSlim();
            Run(() => start(finished));
            if (!finished.Wait(TimeSpan.FromSeconds(10)))
                throw new TimeoutException("Not finished in 10 s");
            Run(() => { });
        }
    }
}
