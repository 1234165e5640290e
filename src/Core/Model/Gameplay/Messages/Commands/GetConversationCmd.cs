/*
 * Loads the messages of the conversation with one user, at most once per user. RealCmd marks the
 * conversation as requested on success, and ResultCached checks that mark so later calls finish
 * without a request. The user id is sent in Input under key u.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Messages.Commands
{
    public class GetConversationCmd : BaseMessageWrapperCmd<GetConversationCmd.Input>
    {
        private readonly System.Int64 _userId;

        public GetConversationCmd(System.Int64 userId) : base("Messages.GetConversation")
        {
            _userId = userId;
        }

        protected override System.Boolean ResultCached()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return user.Messages.Repository.IsConversationRequested(_userId);
            }
        }

        protected override MessageCmd<Input> CreateCommand()
        {
            return new RealCmd(_userId);
        }

        public class Input
        {
            [Json.Json("u")] public System.Int64 UserId;
        }

        private class RealCmd : MessageCmd<Input>
        {
            private readonly System.Int64 _userId;

            public RealCmd(System.Int64 userId)
            {
                _userId = userId;
                Init("Messages.GetConversation", new Input { UserId = userId });
            }

            /// <summary>
            /// This override only sets the requested mark and does not read result. A failed
            /// request leaves the mark unset, so the next call asks again.
            /// </summary>
            protected override void OnOk(UserEditGuard user, System.Collections.Generic.List<Message> result)
            {
                user.Messages.Repository.SetConversationRequested(_userId);
            }
        }
    }
}
