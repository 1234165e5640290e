namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// A news item with its position in the user's list of news.
    /// </summary>
    public class MessagePair
    {
        public int Index;

        public GlobalMessage Message;
    }
}
