using Json;

namespace Assets.Core.Model.Gameplay.Map.Commands
{
    /// <summary>
    /// The server's answer to a sector teleportation: the position the sector moves to, which for
    /// a random teleportation is the server's pick. Null leaves the position unknown until the
    /// result message arrives.
    /// </summary>
    public class TeleportOutput
    {
        [Json("p")]
        public MapPos MapPos;
    }
}
