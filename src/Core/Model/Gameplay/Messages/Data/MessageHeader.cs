using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public class MessageHeader
    {
        [Json("i")]
        public long Id;

        /// <summary>
        /// The other player the message is about, if any.
        /// </summary>
        [Json("u")]
        public long? RefUserId;

        [Json("r")]
        public bool IsRead;

        /// <summary>
        /// The user revision the message was added at.
        /// </summary>
        [Json("v")]
        public long Revision;
    }
}
