/*
 * Holds the ids of the unread news items and takes over a server copy through Update, raising the
 * messages-changed event.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// The news items the user has not read yet.
    /// </summary>
    public class UserGlobalMessageData : IUpdatable<UserGlobalMessageData>
    {
        [Json("u")]
        public List<int> UnreadMessageIds = new List<int>();

        public void Update(UserEditGuard user, UserGlobalMessageData other)
        {
            // A missing list in the copy becomes empty, so readers never see null.
            UnreadMessageIds = other.UnreadMessageIds ?? new List<int>();
            user.Messages.OnMessagesChanged.Enqueue();
        }

        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(UnreadMessageIds, null);
        }
    }
}
