using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// A news item for all players. ShowMode decides whether it opens at sign-in.
    /// </summary>
    public class GlobalMessage
    {
        [Json("i")]
        public int Id;

        [Json("h")]
        public string Header;

        [Json("t")]
        public string Text;

        [Json("p")]
        public string PathToImage;

        [Json("pp")]
        public string PathToPreviewImage;

        [Json("m")]
        public ShowOnLoginMode ShowMode;

        /// <summary>
        /// What the news' button does; null when it has none.
        /// </summary>
        [Json("a")]
        public ClientAction ActionOnRead;

        [Json("d")]
        public GlobalMessageDiscussion Discussion;

        /// <summary>
        /// The kind of news; the news tab lists the kinds in this order.
        /// </summary>
        [Json("k")]
        public int Type;
    }
}
