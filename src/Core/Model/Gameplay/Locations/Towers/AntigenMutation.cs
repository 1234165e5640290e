using System;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    /// <summary>
    /// One user's antigen spending at a given date, under short JSON keys.
    /// </summary>
    public class AntigenMutation
    {
        [Json("u")]
        public long UserId;

        [Json("d")]
        public DateTime Date;

        [Json("a")]
        public double AntigenSpent;
    }
}
