using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// Link to the forum thread of a news item, offered from MinUserLevel on.
    /// </summary>
    public class GlobalMessageDiscussion
    {
        [Json("e")]
        public bool Enabled;

        [Json("l")]
        public int MinUserLevel;

        [Json("u")]
        public string DiscussionLink;
    }
}
