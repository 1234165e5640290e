using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// How many messages of one group (an AdviserTypeId) the server holds, and how many of them
    /// are unread.
    /// </summary>
    public class GroupCounter
    {
        [Json("g")]
        public int GroupId;

        [Json("c")]
        public int Count;

        [Json("u")]
        public int UnreadCount;
    }
}
