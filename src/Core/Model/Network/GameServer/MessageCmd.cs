using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Message command without input.
    /// </summary>
    public abstract class MessageCmd : MessageCmd<Void>
    {
        protected MessageRequest<Void> Init(string method)
        {
            return Init(method, Void.Instance);
        }
    }

    /// <summary>
    /// Fetches messages kept on the server. The messages that come back are stored in the user's
    /// repository before OnOk sees them, under the same edit guard. A failed request gives the
    /// removed and read ids it carried back to the user, so they are sent again.
    /// </summary>
    public abstract class MessageCmd<TIn> : BaseGameCmd<MessageRequest<TIn>, GameResponse<List<Message>>>
    {
        protected MessageRequest<TIn> Init(string method, TIn data)
        {
            var request = new MessageRequest<TIn>(method, data);
            Request = request;
            return request;
        }

        protected abstract void OnOk(UserEditGuard user, List<Message> result);

        protected sealed override void OnOk()
        {
            var messages = Response.Dto ?? new List<Message>();
            using (var user = AppModel.EditUser())
            {
                user.Messages.Repository.Set(messages);
                OnOk(user, messages);
                user.Messages.OnMessagesChanged.Enqueue();
            }
        }

        protected override void OnError(FaultDto faultDto)
        {
            var dto = Request.Dto;
            if (dto != null)
            {
                using (var user = AppModel.EditUser())
                {
                    if (dto.MessagesRemoveIds != null)
                        user.Messages.UndoPurgeRemovedMessages(dto.MessagesRemoveIds);
                    if (dto.MessagesMarkAsReadIds != null)
                        user.Messages.UndoPurgeReadMessages(dto.MessagesMarkAsReadIds);
                }
            }
            base.OnError(faultDto);
        }
    }
}
