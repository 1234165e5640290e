using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Network = Game.Tests.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The program started as the host starts it (host/Program.cs), against the game server
    /// stand-in answering in this process (Network.StandInServer, which keeps each request), and
    /// run until the login has opened the Main scene. Call it inside Isolated.Run: the test's body
    /// runs between the engine's frames, on its main thread, and the program quits after it.
    /// </summary>
    public sealed class LoggedIn
    {
        public readonly Network.StandInServer Server;

        /// <summary>
        /// What the program logged as an error or an exception (its own log and the engine's).
        /// </summary>
        public readonly List<string> Errors = new List<string>();

        private LoggedIn(Network.StandInServer server)
        {
            Server = server;
        }

        /// <summary>
        /// prepare, when given, changes the stand-in's state before the program starts (another
        /// user's data than the data files give).
        /// </summary>
        public static void Run(Action<LoggedIn> test, Action<global::GameServer.State> prepare = null)
        {
            Run(prepare == null ? null : (Action<Network.StandInServer>)(server =>
            {
                lock (server.State.Sync)
                    prepare(server.State);
            }), test);
        }

        /// <summary>
        /// As Run, with before run on the stand-in server first, ahead of the login (its state,
        /// Rewrite): for what the program reads at its start, such as an auto-opened screen.
        /// </summary>
        public static void Run(Action<Network.StandInServer> before, Action<LoggedIn> test)
        {
            var folder = Directory.CreateTempSubdirectory("game-client-test").FullName;
            Application.persistentDataPath = Path.Combine(folder, "persistent");
            Application.temporaryCachePath = Path.Combine(folder, "cache");
            using (var server = new Network.StandInServer())
            {
                var session = new LoggedIn(server);
                var loggedIn = false;
                UnityLogger.LogAdded += line =>
                {
                    loggedIn |= line.Contains("Logged in");
                    // A failed command's line says ERROR or FATAL; a caught exception's carries it.
                    if (line.Contains("ERROR") || line.Contains("FATAL") || line.Contains("Exception: "))
                        session.Errors.Add(line);
                };
                Application.logMessageReceived += (text, stack, type) =>
                {
                    if (type == LogType.Exception || type == LogType.Error)
                        session.Errors.Add(text);
                };
                if (before != null)
                    before(server);
                try
                {
                    Assert.NotNull(Program.BuildStartupScene(int.Parse(server.Address.Split(':')[1])));
                    session.Until(() => loggedIn && SceneManager.GetActiveScene().name == "Main");
                    session.Frames(5);
                    test(session);
                }
                finally
                {
                    EngineLoop.Quit();
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// Runs the engine's frames, 30 a second.
        /// </summary>
        public void Frames(int count)
        {
            Program.RunFrames(count, null, 30);
        }

        /// <summary>
        /// Runs frames until done (10 s at most); fails when it never is.
        /// </summary>
        public void Until(Func<bool> done)
        {
            for (var frame = 0; frame < 300 && !done(); frame++)
                Frames(1);
            Assert.True(done(), "not reached in 300 frames");
        }

        /// <summary>
        /// Opens the form as its opener does (AppViewModel.Forms.Open), runs the frames that the
        /// open takes, and gives its view's context.
        /// </summary>
        public TContext OpenForm<TContext>(FormType type, object state = null) where TContext : class
        {
            AppViewModel.Forms.Open(type, state);
            Frames(3);
            return Context<TContext>(Opened<IFormState>(f => f.Type == type && f.IsOpened));
        }

        /// <summary>
        /// Opens the popup through its manager (AppViewModel.Popups, Alerts or ErrorAlerts), runs
        /// the frames that the open takes, and gives its view's context.
        /// </summary>
        public TContext OpenPopup<TContext>(PopupType type, object state = null, PopupManager manager = null) where TContext : class
        {
            (manager ?? AppViewModel.Popups).Open(type, state);
            Frames(3);
            return Context<TContext>(Opened<IPopupState>(p => p.Type == type && p.IsOpened));
        }

        /// <summary>
        /// The live view that is so.
        /// </summary>
        public static TView Opened<TView>(Func<TView, bool> which) where TView : class
        {
            return Resources.FindObjectsOfTypeAll<MonoBehaviour>().OfType<TView>().FirstOrDefault(which);
        }

        private static TContext Context<TContext>(object view) where TContext : class
        {
            Assert.True(view != null, "no view opened");
            var context = view.GetType().GetProperties().Where(p => p.Name == "Context")
                .Select(p => p.GetValue(view)).OfType<TContext>().FirstOrDefault();
            Assert.NotNull(context);
            return context;
        }
    }
}
