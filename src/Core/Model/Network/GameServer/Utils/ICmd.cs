/*
 * Base command contract, exposing only a string tag.
 */
namespace Assets.Core.Model.Network.GameServer.Utils
{
    public interface ICmd
    {
        string Tag { get; }
    }
}
