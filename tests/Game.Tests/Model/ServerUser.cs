using System;
using System.Globalization;
using System.IO;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Views.Base.Common;
using Json;

namespace Game.Tests.Model
{
    /// <summary>
    /// The user and static data that the game server stand-in serves (stubs/GameServer: its
    /// State), read through JsonMain and stamped with the times the server stamps at its start; the model
    /// started on them as the login does, its user thread suspended so that a test alone moves it.
    /// </summary>
    public static class ServerUser
    {
        /// <summary>
        /// What the login's StartModel does with the server's sign-in answer: the static data, the
        /// settings and server time of the answer, then AppModel.Start on its user. The lists the
        /// server sends empty come empty; auto-refresh stays off (no server runs).
        /// </summary>
        internal static void Start()
        {
            var server = global::GameServer.State.Load(AppContext.BaseDirectory, "127.0.0.1:9");
            StaticData.SetCurrent(server.StaticDataJson.FromJsonStr<StaticData>());
            var signIn = ("{\"a\": [\"127.0.0.1:9\"], \"k\": \"test\", \"auto\": false, \"u\": " + server.User.ToJsonString() + ", \"f\": [], \"o\": [], \"rp\": {}, "
                + "\"z\": [], \"lm\": [], \"l\": [], \"y\": [], \"q\": [], \"asd\": [], \"usd\": [], \"up\": [], \"j\": [], \"ctl\": [], \"trp\": [], \"uge\": []}")
                .FromJsonStr<SignInResultDto>();
            var now = DateTime.UtcNow;
            signIn.ServerTime = now;
            var data = signIn.User.GameData;
            data.NormalizationTime = data.CommonData.RegistrationTime = data.CommonData.LastSignInTime = data.CommonData.LastActivityTime = now;
            if (AppModel.Settings.GameServer == null)
                AppModel.Settings.GameServer = new GameServerSettings("1", "en");
            AppModel.Settings.Update(signIn);
            AppModel.ServerTime.Update(signIn.ServerTime);
            AppModel.Start(signIn.User, signIn.UserFriendIds);
        }

        /// <summary>
        /// Starts the model on the server's user, with the English strings in place as AppView
        /// loads them before the login, runs the test, then stops the model and puts the strings
        /// back.
        /// </summary>
        public static void Started(Action test)
        {
            var strings = Localizer.Instance;
            MainLoop.Run(() =>
            {
                var english = new LocalizerWrapper { CurrentCulture = CultureInfo.GetCultureInfo("en") };
                english.Init("en");
                Localizer.Init(english);
            });
            Start();
            AppModel.Suspend();
            try
            {
                test();
            }
            finally
            {
                AppModel.Stop();
                Localizer.Init(strings);
            }
        }
    }
}
