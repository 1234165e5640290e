using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// An action the client carries out for a news item; the arguments' meaning depends on Type
    /// (building or quest id, map coordinates, a URL).
    /// </summary>
    public class ClientAction
    {
        [Json("t")]
        public ClientActionType Type;

        [Json("i")]
        public int? ArgInt;

        [Json("j")]
        public int? ArgInt2;

        [Json("s")]
        public string ArgStr;
    }
}
