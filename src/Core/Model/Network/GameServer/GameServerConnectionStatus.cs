using System.Threading;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Counts consecutive failed game-server requests. At 3 in a row relogin is required, and any
    /// successful reply resets the count to 0.
    /// </summary>
    public static class GameServerConnectionStatus
    {
        public const int MaxErrorsInRow = 3;

        private static int _errorsInRow;

        public static int ErrorsInRaw { get { return _errorsInRow; } }

        public static bool IsReloginRequired()
        {
            return (_errorsInRow >= MaxErrorsInRow);
        }

        public static void OnHttpOk()
        {
            Interlocked.Exchange(ref _errorsInRow, 0);
        }

        public static void OnHttpError()
        {
            Interlocked.Increment(ref _errorsInRow);
        }
    }
}
