using System;
using System.Collections.Generic;
using System.IO;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Controls.MainScene;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The start as the host does it (host/Program.cs: the startup scene, then the engine's frames),
    /// each run in a program of its own (Isolated) and quit as the engine quits it.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void LogsInAndOpensTheMainScene() => Isolated.Run(LogsIn);

        [Fact]
        public void RestartsTheLoginWhenTheAuthServerIsUnreachable() => Isolated.Run(RestartsLogin);

        private static void LogsIn()
        {
            var port = Network.StandInServer.FreePort();
            var state = GameServer.State.Load(AppContext.BaseDirectory, "127.0.0.1:" + port);
            var loggedIn = false;
            UnityLogger.LogAdded += line => loggedIn |= line.Contains("Logged in");
            var exceptions = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };

            using (GameServer.Program.Start(state, port))
            {
                Run(port, () => loggedIn, () =>
                {
                    Assert.True(loggedIn);
                    Assert.Empty(exceptions);
                    Assert.Equal("Main", SceneManager.GetActiveScene().name);
                    // The main scene's view made its context, and the user of stubs/GameServer/user.json is in.
                    Assert.IsType<MilitaryMainSceneContext>(AppViewModel<MainSceneManager>.Impl.Context);
                    using (var user = AppModel.ReadUser())
                        Assert.Equal(1001, user.Id);
                    Assert.Equal(state.SessionId, AppModel.Settings.GameServer.Credentials.SessionId);
                });
            }
        }

        private static void RestartsLogin()
        {
            var restarted = false;
            AppViewModel.OnRestarting += () => restarted = true;

            Run(Network.StandInServer.FreePort(), () => restarted, () =>
            {
                Assert.True(restarted);
                Assert.Equal("Loading", SceneManager.GetActiveScene().name);
                Assert.False(AppModel.IsActive);
            });
        }

        /// <summary>
        /// Starts the program against the auth server on this machine's port, with blank folders,
        /// runs its frames until done (10 s at most), checks, and quits.
        /// </summary>
        private static void Run(int port, Func<bool> done, Action check)
        {
            var folder = Directory.CreateTempSubdirectory("game-client-test").FullName;
            Application.persistentDataPath = Path.Combine(folder, "persistent");
            Application.temporaryCachePath = Path.Combine(folder, "cache");
            try
            {
                Assert.NotNull(Program.BuildStartupScene(port));
                for (var frame = 0; frame < 300 && !done(); frame++)
                    Program.RunFrames(1, null, 30);
                check();
            }
            finally
            {
                EngineLoop.Quit();
                Directory.Delete(folder, true);
            }
        }
    }
}
