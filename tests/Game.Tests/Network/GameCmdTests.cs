/*
 * Signs in through the main loop against a StandInServer and checks both sides of it: the headers
 * the server recorded and the reply the command read back, then four ways a sign-in fails. SignIn
 * executes the command inside MainLoop.RunUntil and records success through IfOk, while IfFinished
 * releases the wait. A test therefore resumes only after the command has ended, whether it
 * succeeded or failed. The header checks compare against server.State, which AuthenticateDevice
 * sets up before each sign-in.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Assets.Core.Model;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.GameServer;
using Xunit;

namespace Game.Tests.Network
{
    public class GameCmdTests
    {
        /// <summary>
        /// Sends the sign-in as the login does, on the main thread, and waits for it to finish.
        /// </summary>
        internal static SignInCmd SignIn(out bool ok, int timeoutMs = 3000)
        {
            // Both are assigned inside the main-loop callback and read only after RunUntil
            // returns, which happens once IfFinished sets done.
            SignInCmd cmd = null;
            var okSeen = false;
            MainLoop.RunUntil(done =>
            {
                cmd = new SignInCmd(null, default(SocialInvitationNetworkId), new string[0]);
                cmd.Timeout = timeoutMs;
                // IfOk fires only on success, while IfFinished fires on any ending, so a failed
                // command still releases the wait and leaves okSeen false.
                cmd.IfOk(() => okSeen = true).IfFinished(() => done.Set());
                cmd.Execute();
            });
            ok = okSeen;
            return cmd;
        }

        [Fact]
        public void SignIn_GoesOutWithTheSessionCredentials_AndItsSignedReplyIsRead()
        {
            using (var server = new StandInServer())
            {
                server.AuthenticateDevice();

                bool ok;
                var cmd = SignIn(out ok);

                // Single also fails if SignIn2 was sent twice or not at all.
                var sent = server.Requests.Single(r => r.Method == "SignIn2").Headers;
                Assert.Equal(server.State.SocialId, sent["signin-userId"]);
                Assert.Equal(server.State.GameAuthKey, sent["signin-authKey"]);
                Assert.Equal(server.State.GameAuthSeed, sent["signin-authSeed"]);
                // The assertion message carries the fault, so a failed sign-in shows why; the
                // empty-string concatenation copes with a null FaultDto.
                Assert.True(ok, "" + cmd.Response.FaultDto);
                var result = cmd.Response.Dto;
                Assert.Equal(server.State.UserId, result.SignInResult.User.Id);
                Assert.Equal(server.State.SessionId, result.SignInResult.SessionId);
                Assert.NotNull(result.StaticData);
            }
        }

        [Theory]
        [InlineData("tampered reply", typeof(ClientLogicException), "Invalid response signature", false)]
        [InlineData("server fault", null, "Not authenticated", false)]
        [InlineData("no server", typeof(WebException), null, true)]
        [InlineData("slow server", typeof(WebException), null, true)]
        public void SignIn_ThatCannotBeTrusted_EndsInTheFaultTheCodeRaises(string kind, Type exception, string message, bool countedTowardRelogin)
        {
            using (var server = new StandInServer())
            {
                server.AuthenticateDevice();
                var gameServer = AppModel.Settings.GameServer;
                // Each case changes one thing: a stale auth key, a port nothing listens on, a
                // reply altered after signing, or a 1500 ms delay against a 500 ms timeout.
                if (kind == "server fault")
                    gameServer.Credentials.AuthKey = "stale";
                if (kind == "no server")
                    gameServer.Segments = new ServerSegmentSettings(new[] { "127.0.0.1:" + StandInServer.FreePort() }, 0, false);
                if (kind == "tampered reply")
                    server.Rewrite = (method, reply) => reply.Replace("Commander", "Intruder");
                if (kind == "slow server")
                    server.Rewrite = (method, reply) => { Thread.Sleep(1500); return reply; };
                // This is read before the call, so the network cases can expect exactly one more;
                // for example, 2 before means 3 after.
                var errorsBefore = GameServerConnectionStatus.ErrorsInRaw;

                bool ok;
                var cmd = SignIn(out ok, kind == "slow server" ? 500 : 3000);

                Assert.False(ok);
                Assert.Null(cmd.Response.Dto);
                var fault = cmd.Response.FaultDto;
                // A server fault carries only its message, so its row expects no exception type.
                Assert.Equal(exception, fault.Exception == null ? null : fault.Exception.GetType());
                if (message != null)
                    Assert.Equal(message, fault.Message);
                // Where the server did answer (tampered reply, server fault), the counter is
                // expected at 0, not at its earlier value.
                Assert.Equal(countedTowardRelogin ? errorsBefore + 1 : 0, GameServerConnectionStatus.ErrorsInRaw);
            }
        }
    }
}
