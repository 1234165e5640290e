using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// A message or report: the header is the client's bookkeeping (id, read state), the body
    /// what happened. A refreshed copy of a message is taken over in place, so references to it
    /// (UserRef&lt;Message&gt;) stay valid.
    /// </summary>
    public class Message : IUpdatable<Message>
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

        public void Update(UserEditGuard user, Message other)
        {
            Header = other.Header;
            Body = other.Body;
        }

        /// <summary>
        /// The body never changes once sent, so the header and the body's identity decide.
        /// </summary>
        public int CalcHash()
        {
            if (Header == null)
                return 0;

            int hash = Header.Id.GetHashCode();
            hash = hash * 397 ^ Header.IsRead.GetHashCode();
            hash = hash * 397 ^ Header.Revision.GetHashCode();
            hash = hash * 397 ^ (Body == null ? 0 : Body.GetHashCode());
            return hash;
        }
    }
}
