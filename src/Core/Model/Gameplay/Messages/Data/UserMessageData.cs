using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// The user's stored messages and blocked players. NextMesssageId numbers the messages the
    /// client adds itself.
    /// </summary>
    public class UserMessageData : IUpdatable<UserMessageData>
    {
        [Json("m")]
        public List<Message> Messages = new List<Message>();

        [Json("b")]
        public List<long> BlackList = new List<long>();

        [Json("n")]
        public long NextMesssageId;

        /// <summary>
        /// Messages the client already holds keep their objects, so dialogs that list them stay
        /// valid.
        /// </summary>
        public void Update(UserEditGuard user, UserMessageData other)
        {
            NextMesssageId = other.NextMesssageId;
            BlackList = other.BlackList ?? new List<long>();
            UpdatableUtils.UpdateAll(user, ref Messages, other.Messages, (t, o) => t.Header.Id == o.Header.Id);
            user.Messages.OnMessagesChanged.Enqueue();
        }

        public int CalcHash()
        {
            var result = NextMesssageId.GetHashCode();
            result = result * 397 ^ UpdatableUtils.CalcHash(Messages, m => m.Header.Id.GetHashCode() * 397 ^ m.Header.IsRead.GetHashCode());
            result = result * 397 ^ UpdatableUtils.CalcHash(BlackList, null);
            return result;
        }
    }
}
