using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// A message or report: the header is the client's bookkeeping (id, read state), the body
    /// what happened.
    /// </summary>
    public class Message
    {
        [Json("h")]
        public MessageHeader Header;

        [Json("b")]
        public MessageBody Body;

        [JsonSkip]
        public bool HasBattleResultData
        {
            get { return Body != null && Body.TypeId == MessageTypeId.BattleResult && Body.BattleResult != null; }
        }
    }
}
