using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls;
using Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.ViewModel
{
    /// <summary>
    /// Screen contexts that read the signed-in user follow it: the resources header shows the
    /// account's resources and refreshes as the user thread normalizes them over time.
    /// </summary>
    public class ContextRefreshTests
    {
        /// <summary>
        /// Starts the model as LoginManager.StartModel does, with a sign-in answer that carries
        /// the user and the static data that the game server stand-in serves (no server
        /// addresses, no auto refresh).
        /// </summary>
        internal static void StartModel()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "GameServer", "user.json")))
                dir = dir.Parent;
            var server = Path.Combine(dir.FullName, "stubs", "GameServer");
            var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            var user = JObject.Parse(File.ReadAllText(Path.Combine(server, "user.json")));
            user["g"]["t"] = now;
            user["g"]["cd"]["r"] = user["g"]["cd"]["v"] = user["g"]["cd"]["e"] = now;
            var signIn = new JObject { ["a"] = new JArray("127.0.0.1:1"), ["k"] = "session", ["c"] = "en", ["t"] = now, ["auto"] = false, ["u"] = user, ["f"] = new JArray(), ["o"] = new JArray() };
            foreach (var list in new[] { "z", "lm", "l", "y", "q", "asd", "usd", "up", "j", "ctl", "trp", "uge" })
                signIn[list] = new JArray();
            signIn["rp"] = new JObject();
            var dto = new JObject { ["l"] = signIn, ["s"] = JObject.Parse(File.ReadAllText(Path.Combine(server, "static.json"))) }
                .ToString().FromJsonStr<SignInResultDto2>();

            StaticData.SetCurrent(dto.StaticData);
            AppModel.Settings.GameServer = new GameServerSettings("1", "en");
            AppModel.Settings.Update(dto.SignInResult);
            AppModel.ServerTime.Update(dto.SignInResult.ServerTime);
            AppModel.Start(dto.SignInResult.User, dto.SignInResult.UserFriendIds);
        }

        /// <summary>
        /// Runs the refresh queue on the main thread, as each frame does, until the value reads
        /// as expected (3 s at most); the user thread may hold the user for a moment.
        /// </summary>
        private static string RefreshUntil(string expected, Func<string> read)
        {
            string value = null;
            for (var i = 0; i < 300 && value != expected; i++)
            {
                Thread.Sleep(10);
                MainLoop.Run(() => { AppViewModel.RefreshQueue.TryRefresh(); value = read(); });
            }
            return value;
        }

        [Fact]
        public void ResourcesHeader_ShowsTheUsersResources_AndFollowsTheirChange()
        {
            var header = new HeaderResourcesContext();
            try
            {
                MainLoop.Run(() => { StartModel(); header.Enable(); });
                Assert.Equal("5000", RefreshUntil("5000", () => header.Resources.Money.Value.Value));

                using (var user = AppModel.EditUser())
                    user.Resources.Add(new Resources { Money = 2500 });

                Assert.Equal("7500", RefreshUntil("7500", () => header.Resources.Money.Value.Value));
            }
            finally
            {
                MainLoop.Run(() => { header.Disable(); AppModel.Stop(); });
            }
        }
    }
}
