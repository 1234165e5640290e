/*
 * Loads the conversation list once. ResultCached reads the flag that RealCmd sets on a successful
 * response, so repeat calls finish at once without a request. The request carries no input.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Messages.Commands
{
    public class GetConversationsCmd : BaseMessageWrapperCmd<Void>
    {
        public GetConversationsCmd() : base("Messages.GetConversations")
        {
        }

        protected override System.Boolean ResultCached()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return user.Messages.Repository.IsConversationsRequested();
            }
        }

        protected override MessageCmd<Void> CreateCommand()
        {
            return new RealCmd();
        }

        private class RealCmd : MessageCmd
        {
            public RealCmd()
            {
                Init("Messages.GetConversations");
            }

            /// <summary>
            /// Only success sets the flag, so after a failure the next Execute sends the request
            /// again.
            /// </summary>
            protected override void OnOk(UserEditGuard user, System.Collections.Generic.List<Message> result)
            {
                user.Messages.Repository.SetConversationsRequested();
            }
        }
    }
}
