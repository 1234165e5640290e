namespace Assets.Core.Model.Network.GameServer
{
    public interface IGameCmd : Utils.ICmd, Core.Model.Network.HttpServer.IHttpCmd
    {
        GameRequest Request { get; }
        GameResponse Response { get; }

        /// <summary>
        /// Set by GameCmdCoordinator when the command is added; replies are handled only while it
        /// matches the current session.
        /// </summary>
        int Session { get; set; }
        bool IgnoreSession { get; }
    }
}
