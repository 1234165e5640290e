/*
 * Minimal HTTP command contract, with Execute to run and Abort to cancel.
 */
namespace Assets.Core.Model.Network.HttpServer
{
    public interface IHttpCmd
    {
        void Execute();

        void Abort();
    }
}
