using System;
using System.Threading;

namespace Assets.Core.Model.Common
{
    /// <summary>
    /// The game server's clock, kept as an offset from the device clock. Until the first update the
    /// device clock is used as it is.
    /// </summary>
    public class ServerTimeManager
    {
        private long _offsetTicks;

        public DateTime UtcNow
        {
            get { return DateTime.UtcNow.AddTicks(Interlocked.Read(ref _offsetTicks)); }
        }

        /// <summary>
        /// Takes the server time of a reply; DateTime.MinValue marks a reply without one and is
        /// ignored.
        /// </summary>
        public void Update(DateTime serverUtcNow)
        {
            if (serverUtcNow == DateTime.MinValue)
                return;

            Interlocked.Exchange(ref _offsetTicks, (serverUtcNow - DateTime.UtcNow).Ticks);
        }
    }
}
