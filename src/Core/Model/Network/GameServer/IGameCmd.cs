using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Adds Execute and Abort from IHttpCmd to ICmd's Tag; Session is the only settable member.
    /// </summary>
    public interface IGameCmd : ICmd, IHttpCmd
    {
        GameRequest Request { get; }

        GameResponse Response { get; }

        /// <summary>
        /// Set by GameCmdCoordinator when the command is added; replies are handled only while it
        /// matches the current session.
        /// </summary>
        int Session { get; set; }

        bool IgnoreSession { get; }

        EventCategory Category { get; }
    }
}
