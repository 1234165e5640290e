/*
 * Counters for request totals, failures and response length, held in public static fields shared
 * across the whole process.
 */
namespace Assets.Core.Model.Network.HttpServer
{
    public static class HttpCmdStats
    {
        public static long RequestTotal;
        public static long RequestFailed;
        public static long ResponseLength;
    }
}
