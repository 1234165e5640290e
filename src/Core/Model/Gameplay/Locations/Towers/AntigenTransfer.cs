using System;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    /// <summary>
    /// Antigen one user sent from the source tower to the target tower.
    /// </summary>
    public class AntigenTransfer
    {
        [Json("u")]
        public long UserId;

        [Json("d")]
        public DateTime Date;

        [Json("a")]
        public double AntigenSent;

        [Json("s")]
        public long SourceTowerId;

        [Json("t")]
        public long TargetTowerId;
    }
}
