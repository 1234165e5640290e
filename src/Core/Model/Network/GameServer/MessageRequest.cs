using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Request of a message command: the value travels under "o" of a MessagesDto with the known
    /// revision and the messages removed or read locally since the last request.
    /// </summary>
    public class MessageRequest<TValue> : GameRequest<MessagesDto>
    {
        public MessageRequest(string method, TValue value) : base(method)
        {
            Value = value;
        }

        public TValue Value { get; private set; }

        protected override void OnSending()
        {
            var dto = typeof(TValue) == typeof(Void)
                ? new MessagesDto()
                : new MessagesDto<TValue> { Value = Value };

            using (var user = AppModel.EditUser())
            {
                dto.KnownUserRevision = user.Revision;
                dto.MessagesRemoveIds = user.Messages.PurgeRemovedMessages();
                dto.MessagesMarkAsReadIds = user.Messages.PurgeReadMessages();
            }

            Dto = dto;
            Json = JsonMain.ToJsonStr(dto);
        }
    }
}
