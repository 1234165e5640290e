using Assets.Core.Model.Gameplay.Chat.Data;
using Assets.Core.Model.Gameplay.Journal;
using Assets.Core.Model.Gameplay.Map.Tracked;
using Assets.Core.Model.Network.HttpServer.Failover;
using Json;

namespace Assets.Core.Model.Gameplay.AutoRefresh
{
    /// <summary>
    /// What one periodic refresh asks for besides the user. Each manager fills its own part in
    /// AutorefreshStarting; a part left null is not asked for.
    /// </summary>
    public class AutoRefreshRequestDto
    {
        [Json("c")]
        public ChatRefreshRequest ChatRefresh = new ChatRefreshRequest();

        [Json("j")]
        public JournalRefreshInput JournalRefresh;

        [Json("m")]
        public MapRefreshInput MapRefresh;

        [Json("f")]
        public FailoverStatisticsDto FailoverStatistics;
    }
}
