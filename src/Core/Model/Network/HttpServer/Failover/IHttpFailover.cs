/*
 * Retry policy for HTTP requests. It supplies a retry count, a timeout array and request ids, and
 * it receives callbacks for sent retries, timeouts, extended read timeouts, and request results
 * that are not found or are restored.
 */
namespace Assets.Core.Model.Network.HttpServer.Failover
{
    public interface IHttpFailover
    {
        bool ReadTimeoutExtending { get; }

        int Retries { get; }

        int[] Timeouts { get; }

        string GetNextRequestId();

        void OnRetrySent();

        void OnTimeout();

        void OnTimeoutOnRead();

        void OnExtendedTimeoutReadDone();

        void OnRequestResultNotFound();

        void OnRequestResultRestored();
    }
}
