using System;
using System.Threading;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Game.Tests.Dependencies;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// The user is edited and read only through guards (AppModel.EditUser/ReadUser) that hold its
    /// lock: one thread edits while the others wait; a nested guard on the same thread joins the
    /// outer one.
    /// </summary>
    public class UserGuardTests
    {
        [Fact]
        public void EditUser_WithNoUserLoaded_IsRefused()
        {
            AppModel.Stop();

            var e = Assert.Throws<InvalidOperationException>(() => AppModel.EditUser());

            Assert.Equal("User is not initialized", e.Message);
            Assert.Null(AppModel.TryReadUser());
        }

        [Fact]
        public void AnEdit_KeepsOtherThreadsOut_UntilItsOutermostGuardCloses()
        {
            ServerUser.Started(() =>
            {
                var readDuringEdit = true;
                UserEditGuard current = null;
                var lines = LoggingTests.Capture(() =>
                {
                    using (var edit = AppModel.EditUser())
                    {
                        using (AppModel.EditUserOrUseCurrent())
                        using (AppModel.ReadUser())
                            current = UserEditGuard.Current;
                        Assert.Same(edit, current);
                        readDuringEdit = OnOtherThread(() => AppModel.TryReadUser());
                    }
                });

                Assert.False(readDuringEdit);
                Assert.True(OnOtherThread(() => AppModel.ReadUser()));
                Assert.Null(UserEditGuard.Current);
                Assert.Single(lines, l => l.Contains("UserReadGuard opened inside UserEditGuard"));
            });
        }

        /// <summary>
        /// Opens the guard on another thread; true when it got the user.
        /// </summary>
        private static bool OnOtherThread(Func<UserReadGuard> open)
        {
            var opened = false;
            var thread = new Thread(() =>
            {
                using (var guard = open())
                    opened = guard != null && guard.Id == 1001;
            });
            thread.Start();
            thread.Join();
            return opened;
        }
    }
}
