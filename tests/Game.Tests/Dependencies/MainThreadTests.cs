/*
 * Tests AppModel.MainThread, using MainLoop.Run to execute code on the thread that MainLoop.Id
 * names. An action passed to DispatchOrEnqueue from another thread waits in a queue until
 * TryDispatchEventQueuesOnMainThread runs on that thread. An action passed on that thread runs
 * before DispatchOrEnqueue returns. An action that throws is logged, and the actions queued after
 * it still run.
 */
using System;
using System.Threading;
using Assets.Core.Model;
using Xunit;

namespace Game.Tests.Dependencies
{
    /// <summary>
    /// Work that another thread (a request's callback, the user thread) hands to the main thread is
    /// queued and runs there when the frame dispatches the queues (AppView's Update).
    /// </summary>
    public class MainThreadTests
    {
        [Fact]
        public void WorkFromAnotherThread_RunsOnTheMainThread()
        {
            var mainThreadId = MainLoop.Id;
            int? ranOn = null;
            var worker = new Thread(() => AppModel.MainThread.DispatchOrEnqueue("test", () => ranOn = Environment.CurrentManagedThreadId));
            worker.Start();
            // Join ensures the action is queued before the dispatch below. If the action never
            // runs, ranOn stays null, and the assert fails in that case too.
            worker.Join();

            MainLoop.Run(() => AppModel.MainThread.TryDispatchEventQueuesOnMainThread());

            Assert.Equal(mainThreadId, ranOn);
        }

        [Fact]
        public void WorkOnTheMainThread_RunsAtOnce()
        {
            var ran = false;

            MainLoop.Run(() =>
            {
                AppModel.MainThread.DispatchOrEnqueue("test", () => ran = true);
                Assert.True(ran);
            });
        }

        [Fact]
        public void FailingWork_IsLoggedAndTheRestOfTheQueueStillRuns()
        {
            var ran = false;
            // The test must not run on MainLoop's thread; otherwise both actions would run inside
            // DispatchOrEnqueue instead of being queued for the dispatch below.
            Assert.NotEqual(MainLoop.Id, Environment.CurrentManagedThreadId);

            var lines = LoggingTests.Capture(() =>
            {
                AppModel.MainThread.DispatchOrEnqueue("failing", () => throw new InvalidOperationException("boom"));
                AppModel.MainThread.DispatchOrEnqueue("next", () => ran = true);
                MainLoop.Run(() => AppModel.MainThread.TryDispatchEventQueuesOnMainThread());
            });

            Assert.True(ran);
            Assert.Contains(lines, l => l.Contains("failing: action thrown exception - boom"));
        }
    }
}
