/*
 * Starts the model on a user signed in through a StandInServer, the same way the login's
 * StartModel step does, and then checks a dragon rename that the server either accepts or refuses.
 * The constructor puts English strings in place, signs in, and sets static data, settings and
 * server time before AppModel.Start. Dispose stops the model and restores the localizer and static
 * data that the field initializers saved. Rename holds the edit guard while the command is sent,
 * so the name read inside the guard is the local change and the one read afterwards reflects the
 * server's answer.
 */
using System;
using System.Globalization;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Dragon.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Views.Base.Common;
using Xunit;

namespace Game.Tests.Network
{
    /// <summary>
    /// A user command on a signed-in user, as the login's StartModel step leaves the model, with
    /// the English strings that AppView loads at its start (the error dialog reads them).
    /// </summary>
    public class UserEditCmdTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the strings and
        /// static data from before this test replaces them.
        /// </summary>
        private readonly StandInServer _server = new StandInServer();
        private readonly ILocalizator _localizer = Localizer.Instance;
        private readonly StaticData _staticData = StaticData.Current;

        public UserEditCmdTests()
        {
            MainLoop.Run(() =>
            {
                var strings = new LocalizerWrapper { CurrentCulture = CultureInfo.GetCultureInfo("en") };
                strings.Init("en");
                Localizer.Init(strings);
            });
            _server.AuthenticateDevice();
            bool ok;
            var signIn = GameCmdTests.SignIn(out ok).Response.Dto;
            StaticData.SetCurrent(signIn.StaticData);
            AppModel.Settings.Update(signIn.SignInResult);
            // This is set after Settings.Update has read the sign-in answer, so this value is the
            // one that stands; no refresh request then runs between the test's steps.
            AppModel.Settings.GameServer.AutoRefreshEnabled = false;
            AppModel.ServerTime.Update(signIn.SignInResult.ServerTime);
            // Start comes last, once static data, settings and server time are in place.
            AppModel.Start(signIn.SignInResult.User, signIn.SignInResult.UserFriendIds);
        }

        public void Dispose()
        {
            // The model stops before the strings and static data it may read are swapped back, and
            // the server is disposed last.
            AppModel.Stop();
            Localizer.Init(_localizer);
            StaticData.SetCurrent(_staticData);
            _server.Dispose();
        }

        /// <summary>
        /// Renames the dragon and gives the name the user had at once (the user is held until
        /// then, so the answer can't come first) and after the server's answer.
        /// </summary>
        private string[] Rename(string name)
        {
            string atOnce = null;
            MainLoop.RunUntil(done =>
            {
                // While this guard is open, the answer's handler cannot take the user, so atOnce
                // sees only the local change.
                using (var user = AppModel.EditUser())
                {
                    new DragonRenameCmd(name).IfFinished(() => done.Set()).Execute();
                    atOnce = user.Dragon.Name;
                }
            });
            // RunUntil has returned by now, so this read sees the user after the answer was
            // applied.
            using (var user = AppModel.ReadUser())
                return new[] { atOnce, user.Dragon.Name };
        }

        [Fact]
        public void RenameDragon_AppliesAtOnce_AndTakesTheRevisionTheServerAnswers()
        {
            var names = Rename("Smaug");

            Assert.Equal(new[] { "Smaug", "Smaug" }, names);
            Assert.Contains(_server.Requests, r => r.Method == "RenameDragon" && r.Body.Contains("\"Smaug\""));
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(_server.State.Revision, user.Revision);
                // One accepted rename gives a count of 1.
                Assert.Equal(1, user.Dragon.RenameCount);
            }
        }

        [Fact]
        public void RenameDragon_RefusedByTheServer_IsUndone_AndTheErrorIsShown()
        {
            // Only the RenameDragon reply becomes a fault; every other method passes unchanged.
            _server.Rewrite = (method, reply) => method == "RenameDragon" ? global::GameServer.Reply.Fault("Name taken") : reply;
            GlobalEventGameCmdError shown = null;
            Action<GlobalEventGameCmdError> show = e => shown = e;
            StaticEvent.SubscribeSync("test", show);
            string[] names;
            try
            {
                names = Rename("Smaug");
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from outliving this test even when
                // Rename throws.
                StaticEvent.Unsubscribe(show);
            }

            Assert.Equal("Smaug", names[0]);
            // The refusal undoes the local change, bringing back the user's earlier name, which is
            // empty here.
            Assert.True(string.IsNullOrEmpty(names[1]), names[1]);
            using (var user = AppModel.ReadUser())
                Assert.Equal(0, user.Dragon.RenameCount);
            // The error event is tagged with the method of the command that failed.
            Assert.Equal("RenameDragon", shown.Tag);
            Assert.Equal("Name taken", shown.FaultDto.Message);
        }
    }
}
