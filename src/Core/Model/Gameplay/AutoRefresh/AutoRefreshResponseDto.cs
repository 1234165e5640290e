using Assets.Core.Model.Gameplay.Chat.Data;
using Assets.Core.Model.Gameplay.Journal;
using Assets.Core.Model.Gameplay.Map.Tracked;
using Json;

namespace Assets.Core.Model.Gameplay.AutoRefresh
{
    /// <summary>
    /// The parts of a periodic refresh besides the user; a part the request did not ask for is
    /// null.
    /// </summary>
    public class AutoRefreshResponseDto
    {
        [Json("c")]
        public ChatRefreshResponse ChatRefresh;

        [Json("j")]
        public JournalRefreshOutput JournalRefresh;

        [Json("m")]
        public MapRefreshOutput MapRefresh;
    }
}
