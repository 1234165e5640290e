/*
 * Tests what LogManager loggers send to subscribers of the static UnityLogger.LogAdded event.
 * Capture hooks a list onto that event for one action, and each test keeps only lines bearing its
 * own logger's name, so other loggers' output cannot change the counts. Info lines carry no call
 * stack. Warn and Error lines carry one that includes the calling test method. A disabled logger
 * name yields no line.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Xunit;

namespace Game.Tests.Dependencies
{
    /// <summary>
    /// Each logged line is wrapped (time, thread, logger name) and handed on through LogAdded, where
    /// the support desk keeps the recent log for tickets.
    /// </summary>
    public class LoggingTests
    {
        /// <summary>
        /// The lines that LogAdded gives while the action runs.
        /// </summary>
        internal static List<string> Capture(Action log)
        {
            var lines = new List<string>();
            Action<string> onLog = lines.Add;
            UnityLogger.LogAdded += onLog;
            // Removing the handler in finally means an action that throws leaves no subscriber
            // behind to collect lines during later tests.
            try { log(); }
            finally { UnityLogger.LogAdded -= onLog; }
            return lines;
        }

        [Fact]
        public void Info_RaisesLogAddedWithTheWrappedLine()
        {
            var lines = Capture(() => LogManager.GetLogger("LoggingTests").Info("Barracks upgraded"));

            var line = Assert.Single(lines, l => l.Contains("[LoggingTests]"));
            // The line starts with the time as hh:mm:ss.fff, then the thread id in parentheses,
            // then the bracketed logger name.
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3} \(\d+.*\) - \[LoggingTests\]", line);
            Assert.Contains("Barracks upgraded", line);
            Assert.DoesNotContain("Logged", line);
        }

        [Fact]
        public void WarnAndError_CarryTheCallStackFromTheCaller()
        {
            var log = LogManager.GetLogger("LoggingTests");

            var lines = Capture(() => { log.Warn("low on uranium"); log.Error("no reply", new TimeoutException("late")); });

            lines.RemoveAll(l => !l.Contains("[LoggingTests]"));
            Assert.Equal(2, lines.Count);
            Assert.All(lines, l => Assert.Contains("Logged", l));
            Assert.All(lines, l => Assert.Contains(nameof(WarnAndError_CarryTheCallStackFromTheCaller), l));
            Assert.DoesNotContain("WrapMessage", lines[0]);
            Assert.Contains("System.TimeoutException: late", lines[1]);
        }

        [Fact]
        public void DisabledLogger_LeavesNoLine()
        {
            // Disabling is shared state, so Enable runs in finally; a separate logger name keeps
            // the other tests' logger enabled throughout.
            LogManager.Disable("LoggingTestsOff");
            try
            {
                var lines = Capture(() => LogManager.GetLogger("LoggingTestsOff").Error("not shown"));

                Assert.Empty(lines);
            }
            finally
            {
                LogManager.Enable("LoggingTestsOff");
            }
        }
    }
}
